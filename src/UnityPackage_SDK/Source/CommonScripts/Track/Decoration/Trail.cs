namespace Trail
{
}
