namespace MapBuilder
{
}
