namespace DB.Anticheat
{
}
