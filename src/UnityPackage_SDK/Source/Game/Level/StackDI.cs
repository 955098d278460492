namespace StackDI
{
}
