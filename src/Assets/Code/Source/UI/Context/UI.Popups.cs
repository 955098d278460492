namespace UI.Popups
{
}
