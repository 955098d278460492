namespace UI.Race
{
}
