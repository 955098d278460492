namespace Timeline
{
}
