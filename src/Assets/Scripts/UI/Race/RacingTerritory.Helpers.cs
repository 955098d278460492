namespace RacingTerritory.Helpers
{
}
