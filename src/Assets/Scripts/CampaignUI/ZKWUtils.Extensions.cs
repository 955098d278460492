namespace ZKWUtils.Extensions
{
}
