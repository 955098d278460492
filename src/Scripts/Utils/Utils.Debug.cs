namespace Utils.Debug
{
}
