namespace EnumExtensions
{
}
