/*
 * Keeps static facts about the most recently remembered race: its type, campaign id, stage and
 * wrapper, for code that runs after the race scene has changed. Each RememberRace also loads that
 * stage's reward into RewardManager, so the two stay in step.
 */
using DB.Meta;
using UI.Helpers.Wrappers;

public static class RaceContextData
{
    private static RaceType s_lastRaceType;
    /// <summary>
    /// Starting value before any race is remembered.
    /// </summary>
    private static int s_lastCampaignId = 5000;

    public static IRaceMetaWrapper raceMetaWrapper;

    public static bool IsLastRaceSpecial()
    {
        return SpecialRaces.RaceTypeTraits.IsRaceSpecial(s_lastRaceType);
    }

    public static bool IsLastRaceCarHardcoded()
    {
        return SpecialRaces.RaceTypeTraits.IsRaceCarHardcoded(s_lastRaceType);
    }

    public static bool IsLastRaceBoundToLinearCampaign()
    {
        return SpecialRaces.RaceTypeTraits.IsRaceBoundToLinearCampaign(s_lastRaceType);
    }

    public static RaceType lastRaceType
    {
        get { return s_lastRaceType; }
    }

    public static StageMetaMivatro lastStage
    {
        get; set;
    }

    public static FreeRaceInfo freeRaceInfo
    {
        get; set;
    }
    
    public static int lastStageId
    {
        get { return lastStage != null ? lastStage.id : -1; }
    }

    public static int lastCampaignId
    {
        get { return s_lastCampaignId; }
    }

    public static StageType lastStageType
    {
        get { return lastStage != null ? lastStage.stageType : StageType.None; }
    }

    public static void RememberRace(IRaceMetaWrapper raceWrapper, int campaignId)
    {
        raceMetaWrapper = raceWrapper;
        // The wrapper's meta and race type feed the main overload.
        RememberRace(raceMetaWrapper.GetMeta(), campaignId, raceMetaWrapper.raceType);
    }

    /// <summary>
    /// stage must be non-null, since its id is read for the reward; this overload leaves
    /// raceMetaWrapper as it was.
    /// </summary>
    public static void RememberRace(StageMetaMivatro stage, int campaignId, RaceType raceType = RaceType.Race)
    {
        s_lastRaceType = raceType;
        s_lastCampaignId = campaignId;
        lastStage = stage;

        RewardManager.SetRaceReward(stage.id);
    }
    
    public static void RememberFreeRace(FreeRaceInfo raceInfo)
    {
        freeRaceInfo = raceInfo;
        // Free races are stored with campaign id 9000 and the default Race type; IsFreeRace later
        // asks CampaignsIds about this id.
        RememberRace(freeRaceInfo.GetStageMeta(), 9000);
    }

    public static bool IsFreeRace()
    {
        return CampaignsIds.IsFreeRace(lastCampaignId);
    }
}
