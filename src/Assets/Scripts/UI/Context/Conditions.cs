namespace Conditions
{
}
