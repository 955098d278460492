namespace Payment
{
}
