namespace UI.Garage
{
}
