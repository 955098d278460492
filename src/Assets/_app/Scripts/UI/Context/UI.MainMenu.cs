namespace UI.MainMenu
{
}
