namespace GameServices
{
}
