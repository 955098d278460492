namespace Source.Popups
{
}
