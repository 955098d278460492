namespace UI.CarSelection
{
}
