namespace Assets.Scripts.UI.Garage
{
}
