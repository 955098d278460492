/*
 * Decides whether a campaign is unlocked. X, mono, random and survival campaigns each read an
 * unlock stage id from the global parameters. Story, free race and unmatched ids have no lock
 * stage and are always enabled, as is every campaign when GlobalParams.instance is null.
 */
using DB.Globals;
using SaveData;

public static class CampaignsUtils
{
    public static int GetCampaignLockStageId(int campaignId)
    {
        GlobalParams globalParams = GlobalParams.instance;
        if (globalParams == null)
        {
            return 0;
        }

        if (CampaignsIds.IsValidXId(campaignId))
        {
            return globalParams.general.xRaceUnlockStageId;
        }
        if (CampaignsIds.IsValidMonoId(campaignId))
        {
            return globalParams.general.monoRaceUnlockStageId;
        }
        if (CampaignsIds.IsRandomCampaign(campaignId))
        {
            return globalParams.general.randomRaceUnlockStageId;
        }
        if (CampaignsIds.IsSurvivalCampaign(campaignId))
        {
            return globalParams.general.survivalRaceUnlockStageId;
        }
        return 0;
    }

    public static bool IsEnabled(int campaignId)
    {
        int lockStageId = GetCampaignLockStageId(campaignId);
        // Zero or a negative stage id means no lock.
        if (lockStageId <= 0)
        {
            return true;
        }

        StageStatisticsSaveData statistics = SaveDataProxy.GetSaveData<StageStatisticsSaveData>();
        // Without saved statistics the campaign counts as locked; otherwise one successful try of
        // the lock stage unlocks it.
        return statistics != null && statistics.GetNumberOfSuccessfullTries(lockStageId) > 0;
    }
}
