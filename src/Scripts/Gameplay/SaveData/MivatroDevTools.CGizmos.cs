namespace MivatroDevTools.CGizmos
{
}
