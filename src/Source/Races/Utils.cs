/*
 * Fills the race summary from the player's finish time: the time spent, the rank the stage gives
 * that time, and success when that rank is valid and within the global success limit.
 */
using DB;
using DB.Globals;
using DB.Meta;
using Periodic;

using DynamicModels;

namespace Races
{
    public class GameplayUtils
    {
        public static void FillScoresBasedOnTimePerformance(bool successCheck, RacerCarRaceInfo playerCarRaceInfo, RaceScores raceScores)
        {
            if (successCheck && playerCarRaceInfo.finishTime != null)
            {
                float playerFinishTime = playerCarRaceInfo.finishTime.Value;

                raceScores.raceSummary.timeSpent = playerFinishTime;
                int finishRank = RaceContextData.lastStage.GetFinishRankForTime(playerFinishTime);
                raceScores.raceSummary.finishRank = finishRank;
                // A rank of -1 means the time earned no rank. Example: rank 2 with a maximum
                // success position of 3 succeeds.
                raceScores.raceSummary.isCompletionSuccessful =
                    (finishRank != -1 && finishRank <= GlobalParams.instance.general.raceMaxSuccessPosition);
            }
            else
            {
                // Failure, or a missing finish time, leaves timeSpent as it was.
                raceScores.raceSummary.isCompletionSuccessful = false;
                raceScores.raceSummary.finishRank = -1;
            }
        }
    }
}
