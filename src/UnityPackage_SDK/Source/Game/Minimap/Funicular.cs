namespace Funicular
{
}
