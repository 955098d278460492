namespace DB.Data.RaceTrack
{
}
