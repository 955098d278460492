namespace UI.GUI.Menu.CarSettings
{
}
