/*
 * Trigger kinds for opening a story hint; FirstEnterToGarage is zero, so it is the default.
 */
namespace DB.Enums
{
    public enum GameStoryHintOpenConditionType
    {
        FirstEnterToGarage,
        StageSelected,
        CompaignRaceCompleted,
        FailsSequence,
        LowCarsRating,
        NewChapterOpened,
        NewUpgradeAvailable,
        UpgradeCompleted
    }
}
