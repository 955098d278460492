/*
 * Computes race rewards from a reward cached for each stage. SetRaceReward loads the stage's drop
 * into a static slot. GetRewardByResult later clones that drop and scales it for win or loss,
 * first try and special race type, and AddReward then pays out the coins, gold and experience.
 * Free race rewards pass straight through to FreeRaceManager, and a lost free race yields an empty
 * reward.
 */
using DB;
using DB.Meta.SmallSerializables;
using UnityEngine;
using DB.Meta;
using DB.Globals;
using UI;

public class RewardManager
{
    /// <summary>
    /// Shared across calls; GetRewardByResult reads it, so SaveReward or SetRaceReward must run
    /// before a result is requested.
    /// </summary>
    private static DropReward s_current;

    public static void SaveReward(DropReward reward)
    {
        s_current = reward;
    }

    public static void SetRaceReward(int stageId)
    {
        var model = DI.DependencyInjector.Resolve<BaseModel>();
        var reward = model.GetById<StageDropMetaMivatro>(stageId);

        if (reward != null)
        {
            SaveReward(reward.reward);
        }
        else
        {
            // A stage without a drop entry stores an empty reward rather than null.
            SaveReward(new DropReward());
        }
    }

    public static ChapterRewardMeta GetChapterReward(int chapterId)
    {
        var randomRace = DI.DependencyInjector.Resolve<RandomRace>();

        // The RandomRace reward takes precedence; the model's entry for the chapter id is only a
        // fallback, and null is returned when neither has one.
        var chapterReward = randomRace.GetChapterReward(chapterId);

        if (chapterReward == null)
        {
            var model = DI.DependencyInjector.Resolve<BaseModel>();
            chapterReward = model.GetById<ChapterRewardMeta>(chapterId);
        }

        return chapterReward;
    }

    public static DropReward GetFreeRaceCheckPointReward(int order, int checkPointNumber)
    {
        return FreeRaceManager.GetCheckpointDropReward(order, checkPointNumber);
    }

    public static DropReward GetFreeRaceNextRewardOrNull(int order)
    {
        return FreeRaceManager.GetNextCheckPointDropRewardOrNull(order);
    }

    public static DropReward GetFreeRaceRewardByResult(bool isWin, bool isFirstSuccessfulTry, int order, int checkPointscount)
    {
        return FreeRaceManager.GetDropRewardSummary(order, checkPointscount, isWin);
    }

    public static DropReward GetRewardByResult(bool isWin, RaceType raceType, bool isFirstSuccessfulTry, int campaignId)
    {
        DropReward result = null;
        if (!isWin && CampaignsIds.IsFreeRace(campaignId))
        {
            result = new DropReward();
        }
        else 
        {
            // Working on a clone leaves the cached reward unchanged, so the scaling below does not
            // build up across repeated results.
            result = s_current.Clone();
            if (result != null)
            {
                bool isSpecialRace = SpecialRaces.RaceTypeTraits.IsRaceSpecial(raceType);
                if (isSpecialRace)
                {
                    result.SetExperience(0);
                    result.specialRaceVIPReward = VIPService.GetVIPScoreForSpecailStageWin(raceType);
                }

                GlobalParams.GeneralParams GeneralParams = GlobalParams.instance.general;
                result.SetFirstTry(isFirstSuccessfulTry);
                // A replay of a special race pays soft currency only, at replayRewardRatio,
                // multiplied again by stageLoseRewardRatio on a loss; for example, 0.5 and 0.3
                // give 0.15.
                if (!isFirstSuccessfulTry && isSpecialRace)
                {
                    float rewardRatio = GlobalParams.instance.specialRacesParams.replayRewardRatio;
                    if (!isWin)
                        rewardRatio *= GeneralParams.stageLoseRewardRatio;

                    result.SetSoftRewardOnly(rewardRatio);
                }
                else if (isWin)
                {
                    // A first-try win keeps the full reward (ratio 1), a repeated win uses the
                    // farming ratio, and a loss uses the lose ratio.
                    result.SetFarmingRatio(isFirstSuccessfulTry ? 1f : GeneralParams.farmingStageFinishRewardRatio);
                }
                else
                {
                    result.SetFarmingRatio(GeneralParams.stageLoseRewardRatio);
                }

                // Campaign id 0 with a first successful try also grants the VIP score for
                // completing a survival stage.
                if (campaignId == 0 && isFirstSuccessfulTry)
                {
                    result.vipScore = VIPService.GetVIPScoreForSurvivalStageComplete();
                }
            }
        } 
        if (result == null) 
        {
            result = new DropReward();
        }
        return result;
    }

    public static void AddReward(DropReward reward)
    {
        MoneyManager.instance.AddMoney(reward.actualCoins);
        MoneyManager.instance.AddGold(reward.actualGold);

        // Coins and gold are added even when they are zero; experience goes to PlayerManager only
        // when it is positive, and that can trigger a level-up.
        if(reward.actualExperience > 0)
        {
            var playerManager = DI.DependencyInjector.Resolve<PlayerManager>();
            playerManager.AddExperience(reward.actualExperience);
        }
    }
}
