namespace Services
{
}
