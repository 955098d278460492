namespace GeneralExtension
{
}
