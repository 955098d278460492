namespace GlobalServices
{
}
