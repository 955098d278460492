namespace Core
{
}
