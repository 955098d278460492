namespace UI.MetaPanels
{
}
