namespace DB.Meta.Json
{
}
