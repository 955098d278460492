namespace General.Analytics
{
}
