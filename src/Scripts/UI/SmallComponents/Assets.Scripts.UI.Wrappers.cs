namespace Assets.Scripts.UI.Wrappers
{
}
