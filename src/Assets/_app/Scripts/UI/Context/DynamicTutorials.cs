namespace DynamicTutorials
{
}
