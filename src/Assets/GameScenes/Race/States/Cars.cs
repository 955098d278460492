namespace Cars
{
}
