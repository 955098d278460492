/*
 * Story hint places; GameStoryHintMeta treats None as not passive.
 */
namespace DB.Enums
{
    public enum GameStoryHintAppearPlace
    {
        None,
        InPlace,
        WorldMap,
        WorldMapWithContext,
        Garage,
        GarageWithContext,
        ChapterScreen,
        RaceResults
    }
}
