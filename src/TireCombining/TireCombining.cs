namespace TireCombining
{
}
