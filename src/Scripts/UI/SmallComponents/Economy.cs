namespace Economy
{
}
