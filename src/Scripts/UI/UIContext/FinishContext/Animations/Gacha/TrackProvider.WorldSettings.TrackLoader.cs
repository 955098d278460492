namespace TrackProvider.WorldSettings.TrackLoader
{
}
