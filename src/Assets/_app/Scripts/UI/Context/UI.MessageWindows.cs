namespace UI.MessageWindows
{
}
