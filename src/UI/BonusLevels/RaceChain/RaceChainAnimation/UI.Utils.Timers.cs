namespace UI.Utils.Timers
{
}
