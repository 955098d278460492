namespace LGUnityPlugins.Utils
{
}
