/*
 * Helpers for campaign stage UI: they parse stage identifiers typed as text, map stage types to
 * localization tags and their localized caption, description and medal target strings, order stage
 * file names, and answer stage queries such as existence, unlock state and navigation captions.
 * Stage metadata comes from DB.BaseModel resolved through DI.DependencyInjector, chapter progress
 * comes from Custom.ChapterManager, and per-player progress comes from SaveData.SaveDataProxy.
 * Caption and description text is built in two steps: a tag method maps the stage type to a key,
 * and LocDB.Get turns that key into text. The methods keep no state of their own apart from the
 * shared compiled file-name regex.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UI.Helpers;
using ZKWUtils.Extensions;

/// <summary>
/// Every working member is static, and the empty constructor adds no behaviour.
/// </summary>
public class StageUtils
{
    public StageUtils()
    {
    }

    /// <summary>
    /// Accepts three formats, tried in this order. The first is "order_chain", where the first
    /// number is passed unchanged as the order. The second is "order:chain" with optional square
    /// brackets, where the first number is reduced by one. The third is a plain integer, which is
    /// taken as the stage id itself. Null, empty or unmatched input returns -1. Examples: "3_12"
    /// gives OrderAndRaceChainIdToStageId(12, 3), "[3:12]" gives (12, 2), and "[57]" gives 57.
    /// </summary>
    public static int ParseStageId(string str)
    {
        if (GeneralExtensions.IsNullOrEmtpy(str))
        {
            return -1;
        }

        int result;
        int order, raceChainId;

        // The underscore form is tested before any brackets are trimmed. "[3_12]" therefore fails
        // here, stays one piece after Split(':'), fails TryParse, and ends at -1.
        string[] stageNumbers = str.Split('_');
        if (stageNumbers.Length == 2 &&
            int.TryParse(stageNumbers[0], out order) &&
            int.TryParse(stageNumbers[1], out raceChainId))
        {
            // The chain id goes first and the order second, the reverse of the order they appear
            // in the text.
            result = DB.Meta.StageMetaMivatro.OrderAndRaceChainIdToStageId(raceChainId, order);
            return result;
        }

        // TrimStart and TrimEnd strip any run of leading '[' and trailing ']' characters, so
        // "3:12" and "[[3:12]]" parse the same as "[3:12]".
        str = str.TrimStart('[').TrimEnd(']');

        string[] nums = str.Split(':');
        if (nums.Length == 2 &&
            int.TryParse(nums[0], out order) &&
            int.TryParse(nums[1], out raceChainId))
        {
            result = DB.Meta.StageMetaMivatro.OrderAndRaceChainIdToStageId(raceChainId, order - 1);
            return result;
        }

        // The plain-integer form returns the number unchecked. No lookup confirms the stage
        // exists, and a negative value such as "-5" comes back as -5.
        if (int.TryParse(str, out result))
        {
            return result;
        }

        return -1;
    }

    /// <summary>
    /// Any infoType other than Caption, not only Description, selects the description text.
    /// </summary>
    public static string GetStageTypeInfo(DB.Meta.StageType stageType, DB.Meta.StageTypeInfo infoType)
    {
        return (infoType == DB.Meta.StageTypeInfo.Caption) ? StageUtils.GetStageCaption(stageType) : StageUtils.GetStageDescription(stageType);
    }

    public static string GetStageTypeInfoTag(DB.Meta.StageType stageType, DB.Meta.StageTypeInfo infoType)
    {
        return (infoType == DB.Meta.StageTypeInfo.Caption) ? StageUtils.GetStageCaptionTag(stageType) : StageUtils.GetStageDescriptionTag(stageType);
    }

    public static string GetStageCaption(DB.Meta.StageType stageType)
    {
        return LocDB.Get(StageUtils.GetStageCaptionTag(stageType));
    }

    /// <summary>
    /// The returned tags are keys for LocDB.Get. A stage type with no case here returns
    /// string.Empty.
    /// </summary>
    public static string GetStageCaptionTag(DB.Meta.StageType stageType)
    {
        switch (stageType)
        {
            case DB.Meta.StageType.Race:
                return "#ui_race_caption";
            case DB.Meta.StageType.Knockout:
                return "#ui_knockout_caption";
            case DB.Meta.StageType.SoloRace:
                return "#ui_solo_race_caption";
            case DB.Meta.StageType.Duel:
                return "#ui_duel_caption";
            case DB.Meta.StageType.CleanRide:
                return "#ui_clean_ride_caption";
            case DB.Meta.StageType.Drift:
                return "#ui_drift_caption";
            case DB.Meta.StageType.Points:
                return "#ui_points_race_caption";
            case DB.Meta.StageType.Police:
                return "#ui_police_race_caption";
            case DB.Meta.StageType.Drag:
                return "#ui_drag_race_caption";
            case DB.Meta.StageType.Free:
                return "#ui_free_race_caption";
        }

        return string.Empty;
    }

    public static string GetStageDescription(DB.Meta.StageType stageType)
    {
        return LocDB.Get(StageUtils.GetStageDescriptionTag(stageType));
    }

    /// <summary>
    /// Covers the same stage types as GetStageCaptionTag, each mapped to its own description key.
    /// Any other type returns string.Empty.
    /// </summary>
    public static string GetStageDescriptionTag(DB.Meta.StageType stageType)
    {
        switch (stageType)
        {
            case DB.Meta.StageType.Race:
                return "#ui_race_description";
            case DB.Meta.StageType.Knockout:
                return "#ui_knockout_description";
            case DB.Meta.StageType.SoloRace:
                return "#ui_solo_race_description";
            case DB.Meta.StageType.Duel:
                return "#ui_duel_description";
            case DB.Meta.StageType.CleanRide:
                return "#ui_clean_ride_description";
            case DB.Meta.StageType.Drift:
                return "#ui_drift_description";
            case DB.Meta.StageType.Points:
                return "#ui_points_race_description";
            case DB.Meta.StageType.Police:
                return "#ui_police_race_description";
            case DB.Meta.StageType.Drag:
                return "#ui_drag_race_description";
            case DB.Meta.StageType.Free:
                return "#ui_free_race_description";
        }

        return string.Empty;
    }

    /// <summary>
    /// Rank 0 and a null stage both mean there is no target to show, so the result is empty. Drift,
    /// Duel, Knockout and Race map ranks 1, 2 and 3 to their three keys. CleanRide, SoloRace and
    /// Points give text only for rank 1. Police, Drag and Free ignore rank and return the same text
    /// for any nonzero rank. Example: a Police stage with rank 3 still returns the
    /// "#ui_police_race_gold" text.
    /// </summary>
    public static string GetStageTargetInfo(DB.Meta.StageMetaMivatro stage, int rank, int carId, DB.Meta.RaceType raceType)
    {
        if (stage == null || rank == 0)
        {
            return string.Empty;
        }

        switch (stage.stageType)
        {
            case DB.Meta.StageType.Drift:
                return StageUtils.GetDriftTargetInfo(stage, rank);
            case DB.Meta.StageType.Duel:
                return StageUtils.GetDuelTargetInfo(stage, rank);
            case DB.Meta.StageType.Knockout:
                return StageUtils.GetKnockoutTargetInfo(stage, rank);
            case DB.Meta.StageType.Race:
                return StageUtils.GetRaceTargetInfo(stage, rank);
            case DB.Meta.StageType.CleanRide:
                return StageUtils.GetCleanRideTargetInfo(stage, rank, carId, raceType);
            case DB.Meta.StageType.SoloRace:
                return StageUtils.GetSoloRaceTargetInfo(stage, rank, carId, raceType);
            case DB.Meta.StageType.Points:
                return StageUtils.GetPointsRaceTargetInfo(stage, rank, carId, raceType);
            case DB.Meta.StageType.Police:
                return StageUtils.GetPoliceRaceTargetInfo();
            case DB.Meta.StageType.Drag:
                return StageUtils.GetDragRaceTargetInfo();
            case DB.Meta.StageType.Free:
                return StageUtils.GetFreeRaceTargetInfo();
        }

        return string.Empty;
    }

    /// <summary>
    /// The localized string is a format pattern, and its placeholder receives the gold time.
    /// StageMetaExt.GetGoldTimeWithExtra computes that time from the stage, the car and the race
    /// type, so the same stage can show different targets for different cars.
    /// </summary>
    private static string GetCleanRideTargetInfo(DB.Meta.StageMetaMivatro stage, int rank, int carId, DB.Meta.RaceType raceType)
    {
        if (rank == 1)
        {
			return string.Format(LocDB.Get("#ui_clean_ride_gold"), DB.Meta.StageMetaExt.GetGoldTimeWithExtra(stage, carId, raceType));
        }
        return string.Empty;
    }

    /// <summary>
    /// Each rank fills the placeholder with its own threshold from driftScoreSetup: gold, silver or
    /// bronze score. Any rank outside 1 to 3 returns empty.
    /// </summary>
    private static string GetDriftTargetInfo(DB.Meta.StageMetaMivatro stage, int rank)
    {
        switch (rank)
        {
            case 1:
                return string.Format(LocDB.Get("#ui_drift_gold"), stage.driftScoreSetup.goldScore);
            case 2:
                return string.Format(LocDB.Get("#ui_drift_silver"), stage.driftScoreSetup.silverScore);
            case 3:
                return string.Format(LocDB.Get("#ui_drift_bronze"), stage.driftScoreSetup.bronzeScore);
        }

        return string.Empty;
    }

    /// <summary>
    /// Duel text is a fixed localized line per rank and takes no values from the stage. The stage
    /// parameter is not read.
    /// </summary>
    private static string GetDuelTargetInfo(DB.Meta.StageMetaMivatro stage, int rank)
    {
        switch (rank)
        {
            case 1:
                return LocDB.Get("#ui_duel_gold");
            case 2:
                return LocDB.Get("#ui_duel_silver");
            case 3:
                return LocDB.Get("#ui_duel_bronzegold");
        }

        return string.Empty;
    }

    private static string GetKnockoutTargetInfo(DB.Meta.StageMetaMivatro stage, int rank)
    {
        switch (rank)
        {
            case 1:
                return LocDB.Get("#ui_knockout_gold");
            case 2:
                return LocDB.Get("#ui_knockout_silver");
            case 3:
                return LocDB.Get("#ui_knockout_bronze");
        }

        return string.Empty;
    }

    private static string GetRaceTargetInfo(DB.Meta.StageMetaMivatro stage, int rank)
    {
        switch (rank)
        {
            case 1:
                return LocDB.Get("#ui_race_gold");
            case 2:
                return LocDB.Get("#ui_race_silver");
            case 3:
                return LocDB.Get("#ui_race_bronze");
        }

        return string.Empty;
    }

    /// <summary>
    /// Reads the same gold-time value as the clean ride and solo race targets, but formats it into
    /// the points-race key.
    /// </summary>
    private static string GetPointsRaceTargetInfo(DB.Meta.StageMetaMivatro stage, int rank, int carId, DB.Meta.RaceType raceType)
    {
        if (rank == 1)
        {
			return string.Format(LocDB.Get("#ui_points_race_gold"), DB.Meta.StageMetaExt.GetGoldTimeWithExtra(stage, carId, raceType));
        }
        return string.Empty;
    }

    /// <summary>
    /// Takes no stage data, so Police text is the same for every stage and rank.
    /// </summary>
    private static string GetPoliceRaceTargetInfo()
    {
        return LocDB.Get("#ui_police_race_gold");
    }

    private static string GetDragRaceTargetInfo()
    {
        return LocDB.Get("#ui_drag_race_gold");
    }

    private static string GetFreeRaceTargetInfo()
    {
        return LocDB.Get("#ui_free_race_gold");
    }

    private static string GetSoloRaceTargetInfo(DB.Meta.StageMetaMivatro stage, int rank, int carId, DB.Meta.RaceType raceType)
    {
        if (rank == 1)
        {
			return string.Format(LocDB.Get("#ui_solo_race_gold"), DB.Meta.StageMetaExt.GetGoldTimeWithExtra(stage, carId, raceType));
        }
        return string.Empty;
    }

    /// <summary>
    /// Works as a Comparison&lt;string&gt;, where only the sign of the result counts. It compares
    /// the chain number first and then the stage order, both as integers. Example: "Stage 2-10"
    /// against "Stage 2-3" has equal chains, so it returns 10 - 3 = 7, and 2-10 sorts after 2-3,
    /// unlike a text sort. If either name fails the pattern, the result is -1, whichever argument
    /// failed.
    /// </summary>
    public static int CompareStageFileNames(string name1, string name2)
    {
        Match match1 = StageFileNameRegex.Match(name1);
        if (!match1.Success)
        {
            return -1;
        }

        Match match2 = StageFileNameRegex.Match(name2);
        if (!match2.Success)
        {
            return -1;
        }

        // The groups hold only digits, but a digit run too long for int makes int.Parse throw
        // OverflowException.
        int chain1 = int.Parse(match1.Groups[1].Value);
        int chain2 = int.Parse(match2.Groups[1].Value);

        if (chain1 != chain2)
        {
            return chain1 - chain2;
        }

        int stageOrder1 = int.Parse(match1.Groups[2].Value);
        int stageOrder2 = int.Parse(match2.Groups[2].Value);

        return stageOrder1 - stageOrder2;
    }

    /// <summary>
    /// Has the same search as IsStageTypeUnlocked, with the upper bound set by the campaign's last
    /// chapter instead of its last unlocked chapter.
    /// </summary>
    public static bool IsStageTypeExist(int campaignId, DB.Meta.StageType stageType)
    {
        DB.Meta.StageMetaMivatro stageMeta = GetFirstStage(campaignId, stageType);
        return stageMeta != null;
    }

    public static bool IsStageTypeUnlocked(int campaignId, DB.Meta.StageType stageType)
    {
        DB.Meta.StageMetaMivatro stageMeta = GetFirstStage(campaignId, stageType, true);
        return stageMeta != null;
    }

    /// <summary>
    /// The campaign only sets the highest chapter id searched. The scan always starts at race chain
    /// 0, and it returns the stage from the lowest chain id that has a stage of the requested type.
    /// Example: with a bound of 4, chains 0 to 4 are checked, five passes in all. A negative bound
    /// skips the loop and returns null. Within one chain, List.Find returns the first match in
    /// QueryAll order.
    /// </summary>
    public static DB.Meta.StageMetaMivatro GetFirstStage(int campaignId, DB.Meta.StageType stageType, bool onlyUnlocked = false)
    {
        Custom.ChapterManager chapterManager = DI.DependencyInjector.Resolve<Custom.ChapterManager>();
        int firstChapterId = onlyUnlocked ? chapterManager.GetLastUnlockedChapterId(campaignId) : chapterManager.GetLastChapterId(campaignId);

        DB.BaseModel baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
        List<DB.Meta.StageMetaMivatro> stages = baseModel.QueryAll<DB.Meta.StageMetaMivatro>();
        // The "+ 1" makes the bound inclusive, so the last chapter itself is searched.
        for (int i = 0; i < (firstChapterId + 1); ++i)
        {
            DB.Meta.StageMetaMivatro firstStage = stages.Find(stage => stage.raceChainId == i && stage.stageType == stageType);
            if (firstStage != null)
            {
                return firstStage;
            }
        }

        return null;
    }

    /// <summary>
    /// Compares the chapter id directly with raceChainId, so here a chapter id and a race chain id
    /// are the same number.
    /// </summary>
    public static bool DoesChapterHaveStage(int chapterId, DB.Meta.StageType stageType)
    {
        DB.BaseModel baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
        List<DB.Meta.StageMetaMivatro> stages = baseModel.QueryAll<DB.Meta.StageMetaMivatro>();
        DB.Meta.StageMetaMivatro foundStage = stages.Find(stage => stage.raceChainId == chapterId && stage.stageType == stageType);
        return foundStage != null;
    }

    public static bool DoesLastUnlockedChapterHaveStage(int campaignId, DB.Meta.StageType stageType)
    {
        Custom.ChapterManager chapterManager = DI.DependencyInjector.Resolve<Custom.ChapterManager>();
        int lastUnlockedChapterId = chapterManager.GetLastUnlockedChapterId(campaignId);
        return DoesChapterHaveStage(lastUnlockedChapterId, stageType);
    }

    /// <summary>
    /// Builds "&lt;chain name&gt; - &lt;stage name&gt;". The campaign is found from the race chain,
    /// and the stage is found by chain and order. By default the stage name is the caption of the
    /// stage type. Free races replace it with the free race's localized name, and X and mono
    /// campaigns replace it with the car's name when the car meta exists. Campaign kinds are tested
    /// in sequence and the first match wins. If none match, the chain name stays empty and the
    /// result starts with " - ".
    /// </summary>
    public static string GetStageCaptionForNavigation(int raceChainId, int order)
    {
        int campaignId = CampaignsIds.ChapterIdToCampaignIdFast(raceChainId);

        DB.BaseModel baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
        List<DB.Meta.StageMetaMivatro> stages = baseModel.QueryAll<DB.Meta.StageMetaMivatro>();
        DB.Meta.StageMetaMivatro stageMeta = stages.Find(stage => stage.raceChainId == raceChainId && stage.order == order);

        if (stageMeta == null)
        {
            UnityEngine.Debug.LogWarning("StageUtils -> GetStageCaptionForNavigation: stageMeta is null for raceChainId: " + raceChainId + ", order: " + order + ". Return empty string!");
            return string.Empty;
        }

        string raceChainName = string.Empty;
        string stageName = GetStageCaption(stageMeta.stageType);

        if (CampaignsIds.IsStoryCampaign(campaignId))
        {
            DB.Meta.RaceChainMetaMivatro raceChainMeta = baseModel.GetById<DB.Meta.RaceChainMetaMivatro>(raceChainId);
            raceChainName = LocDB.Get(raceChainMeta.name);
        }
        else if (CampaignsIds.IsSurvivalCampaign(campaignId))
        {
            raceChainName = LocDB.Get("#survival_race");
        }
        else if (CampaignsIds.IsFreeRace(campaignId))
        {
            raceChainName = LocDB.Get("#free_race");

            // For free-race chains the stage order is also the key into FreeRaceManager's race
            // info.
            FreeRaceInfo info = FreeRaceManager.GetFreeRaceInfo(order);
            if (info != null)
            {
                string raceStr = "#ui_free_race_name_" + info.raceMeta.stringId;
                stageName = LocDB.Get(raceStr);
            }
        }
        else if (CampaignsIds.IsValidXId(campaignId))
        {
            raceChainName = LocDB.Get("#xrace");
            int carId = CampaignsIds.CarIdFromXId(campaignId);
            DB.Meta.PlayerCarMetaMivatro carMeta = baseModel.GetById<DB.Meta.PlayerCarMetaMivatro>(carId);
            // The car name is used as stored, without passing through LocDB. If the car meta is
            // missing, the stage-type caption stays.
            stageName = (carMeta != null) ? carMeta.name : stageName;
        }
        else if (CampaignsIds.IsValidMonoId(campaignId))
        {
            raceChainName = LocDB.Get("#mono_race");
            int carId = CampaignsIds.CarIdFromMonoId(campaignId);
            DB.Meta.PlayerCarMetaMivatro carMeta = baseModel.GetById<DB.Meta.PlayerCarMetaMivatro>(carId);
            stageName = (carMeta != null) ? carMeta.name : stageName;
        }
        else if (CampaignsIds.IsRandomCampaign(campaignId))
        {
            raceChainName = LocDB.Get("#random_race");
        }

        return string.Format("{0} - {1}", raceChainName, stageName);
    }

    /// <summary>
    /// Runs a gate that depends on the campaign kind, then two checks shared by all kinds. The
    /// stage must have no successful tries, and StagesAvailability must not report it locked. Story
    /// campaigns have no gate of their own. Because a stage with any successful try returns false,
    /// true means the stage is open and not yet completed.
    /// </summary>
    public static bool IsStageUnlockedForRace(DB.Meta.StageDropMetaMivatro stageDropMeta)
    {
        int campaignId = CampaignsIds.ChapterIdToCampaignIdFast(stageDropMeta.raceChainId);
        if (CampaignsIds.IsStoryCampaign(campaignId))
        {
        }
        else if (CampaignsIds.IsSurvivalCampaign(campaignId))
        {
            if (!CampaignsUtils.IsEnabled(campaignId))
            {
                return false;
            }
        }
        else if (CampaignsIds.IsFreeRace(campaignId))
        {
            // A free race with no info entry is not blocked here. Only info that exists and
            // reports IsLocked stops it.
            FreeRaceInfo info = FreeRaceManager.GetFreeRaceInfo(stageDropMeta.order);

            if (info != null && info.IsLocked())
            {
                return false;
            }
        }
        else if (CampaignsIds.IsValidXId(campaignId))
        {
            if (!CampaignsUtils.IsEnabled(campaignId))
            {
                return false;
            }

            // Passes the campaign id as both arguments, for the campaign and for the chapter.
            if (!Custom.ChapterManager.instance.IsChapterUnlocked(campaignId, campaignId))
            {
                return false;
            }
        }
        else if (CampaignsIds.IsValidMonoId(campaignId))
        {
            if (!CampaignsUtils.IsEnabled(campaignId))
            {
                return false;
            }

            int carId = CampaignsIds.CarIdFromMonoId(campaignId);
            SaveData.PlayerCarsSaveData playerCarsSD = SaveData.SaveDataProxy.GetSaveData<SaveData.PlayerCarsSaveData>();
            // A mono campaign needs the player to own its car, on top of the campaign being
            // enabled.
            if (!playerCarsSD.IsCarPurchased(carId))
            {
                return false;
            }
        }
        else if (CampaignsIds.IsRandomCampaign(campaignId))
        {
            if (!CampaignsUtils.IsEnabled(campaignId))
            {
                return false;
            }

            // Random race specific
            RandomRace randomRaceHandler = DI.DependencyInjector.Resolve<RandomRace>();
            // A random-race stage counts only if it is in the current stage list of the resolved
            // RandomRace handler, matched by id.
            List<DB.Meta.StageMetaMivatro> randomRaceStages = randomRaceHandler.GetAllStages();
            DB.Meta.StageMetaMivatro stageNetaMivatro = randomRaceStages.Find(item => item.id == stageDropMeta.id);
            if (stageNetaMivatro == null)
            {
                return false;
            }
        }

        SaveData.StageStatisticsSaveData stageStatSD = SaveData.SaveDataProxy.GetSaveData<SaveData.StageStatisticsSaveData>();
        // Counts successful tries by the drop meta's id, which is also used to fetch the stage
        // meta below.
        if (stageStatSD.GetNumberOfSuccessfullTries(stageDropMeta.id) > 0)
        {
            return false;
        }

        DB.BaseModel baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();
        var stageMeta = baseModel.GetById<DB.Meta.StageMetaMivatro>(stageDropMeta.id);

        // Looks up the stage meta by the same id as the drop meta, so the two tables share stage
        // ids.
        return !StagesAvailability.IsLocked(stageMeta);
    }

    /// <summary>
    /// The pattern is "Stage", then whitespace, then two digit groups joined by a dash. It is not
    /// anchored, so "Stage 3-7_night" also matches, with chain 3 and order 7. The Regex is built
    /// once and shared by every comparison.
    /// </summary>
    private static readonly Regex StageFileNameRegex = new Regex(@"Stage\s+(\d+)-(\d+)");
}
