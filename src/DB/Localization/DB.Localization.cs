namespace DB.Localization
{
}
