namespace Levels
{
}
