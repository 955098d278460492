namespace Periodic
{
}
