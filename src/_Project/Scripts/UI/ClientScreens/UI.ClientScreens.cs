namespace UI.ClientScreens
{
}
