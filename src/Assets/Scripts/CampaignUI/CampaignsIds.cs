/*
 * Maps campaign and race chain (chapter) ids to campaign kinds by fixed numeric ranges of one
 * thousand ids each: survival 0–999, X 1000–1999, mono 2000–2999, random 3000–3999, story
 * 5000–5999, free race 9000–9999. X and mono ids carry a car id as an offset from the start of
 * their range, and their chain id is the campaign id itself; other chain ids fold to the first id
 * of their range. ChapterIdToCampaignId asks the database model resolved through DI for the
 * chain's stored campaignId, and ChapterIdToOrderInCampaign can count sibling chains in a model;
 * both fall back to range arithmetic. GetName and GetTag run the same range checks to build
 * labels.
 */
using System.Collections.Generic;
using DB;
using DB.Meta;

public static class CampaignsIds
{
    public const int SURVIVAL_ID = 0;
    public const int SURVIVAL_ID_MAX = 999;

    public const int X_ID_MIN = 1000;
    public const int X_ID_MAX = 1999;

    public const int MONO_ID_MIN = 2000;
    public const int MONO_ID_MAX = 2999;

    public const int RANDOM_ID = 3000;
    public const int RANDOM_ID_MAX = 3999;

    public const int STORY_ID = 5000;
    public const int STORY_ID_MAX = 5999;

    public const int FREE_RACE_ID = 9000;
    public const int FREE_RACE_ID_MAX = 9999;

    /// <summary>
    /// Example: car 7 gives 1007; a car id of 1000 or more would land outside the X range, and
    /// IsValidXId would reject it.
    /// </summary>
    public static int X_ID(int carId)
    {
        return X_ID_MIN + carId;
    }

    public static int MONO_ID(int carId)
    {
        return MONO_ID_MIN + carId;
    }

    public static int CarIdFromXId(int xId)
    {
        return xId - X_ID_MIN;
    }

    public static int CarIdFromMonoId(int monoId)
    {
        return monoId - MONO_ID_MIN;
    }

    /// <summary>
    /// Extension on int, so it can be called as id.IsValidXId(); IsValidMonoId works the same way.
    /// </summary>
    public static bool IsValidXId(this int id)
    {
        return id >= X_ID_MIN && id <= X_ID_MAX;
    }

    public static bool IsValidMonoId(this int id)
    {
        return id >= MONO_ID_MIN && id <= MONO_ID_MAX;
    }

    public static bool IsSurvivalCampaign(int campaignId)
    {
        return campaignId >= SURVIVAL_ID && campaignId <= SURVIVAL_ID_MAX;
    }

    public static bool IsStoryCampaign(int campaignId)
    {
        return campaignId >= STORY_ID && campaignId <= STORY_ID_MAX;
    }

    public static bool IsRandomCampaign(int campaignId)
    {
        return campaignId >= RANDOM_ID && campaignId <= RANDOM_ID_MAX;
    }

    public static bool IsFreeRace(int campaignId)
    {
        return campaignId >= FREE_RACE_ID && campaignId <= FREE_RACE_ID_MAX;
    }

    // кампании с главами, наградами за главы и номерами гонок
    public static bool IsClassicCampaign(int campaignId)
    {
        return IsStoryCampaign(campaignId) || IsSurvivalCampaign(campaignId);
    }

    // у X и моно-кампаний своя цепочка на каждую машину, и id кампании совпадает с id цепочки
    public static bool IsCampaignIdAlwaysEqualsChainId(int campaignId)
    {
        return IsValidXId(campaignId) || IsValidMonoId(campaignId);
    }

    /// <summary>
    /// Uses only ranges, no database. Examples: 5003 gives 5000, 1007 stays 1007, 3042 gives 3000;
    /// anything unmatched, such as 4500 or a negative id, gives SURVIVAL_ID.
    /// </summary>
    public static int ChapterIdToCampaignIdFast(int chapterId)
    {
        if (IsCampaignIdAlwaysEqualsChainId(chapterId))
        {
            return chapterId;
        }
        if (IsStoryCampaign(chapterId))
        {
            return STORY_ID;
        }
        if (IsRandomCampaign(chapterId))
        {
            return RANDOM_ID;
        }
        if (IsFreeRace(chapterId))
        {
            return FREE_RACE_ID;
        }
        return SURVIVAL_ID;
    }

    public static int ChapterIdToCampaignId(this int chapterId)
    {
        // The model may be absent, in which case range arithmetic decides.
        var model = DI.DependencyInjector.Resolve<BaseModel>();
        var chain = model != null ? model.FindById<RaceChainMetaMivatro>(chapterId) : null;
        // X and mono ids skip the stored value so they always map to themselves, even when a chain
        // row exists.
        if (chain != null && !IsCampaignIdAlwaysEqualsChainId(chapterId))
        {
            return chain.campaignId;
        }
        return ChapterIdToCampaignIdFast(chapterId);
    }

    public static bool IsRandomRaceChainId(this int chainId)
    {
        return IsRandomCampaign(chainId);
    }

    // номер цепочки внутри кампании, с нуля
    public static int GetRelativeChainId(this int chainId)
    {
        // Example: 5003 gives 3, while an X or mono id always gives 0 because it maps to itself.
        return chainId - ChapterIdToCampaignIdFast(chainId);
    }

    /// <summary>
    /// One-based version of the same offset: 5003 gives 4, and X or mono ids always give 1.
    /// </summary>
    public static int ChapterIdToOrderInCampaign(int chapterId)
    {
        return chapterId - ChapterIdToCampaignIdFast(chapterId) + 1;
    }

    /// <summary>
    /// Counts chains of the same campaign with a smaller id, so gaps in ids are ignored. Example:
    /// chains 5000, 5002 and 5007 make 5007 third, where the range version would say 8. If the
    /// chapter is not among the model's chains, or the list is null, the range version is used.
    /// </summary>
    public static int ChapterIdToOrderInCampaign(int chapterId, BaseModel model)
    {
        if (model == null || IsCampaignIdAlwaysEqualsChainId(chapterId))
        {
            return ChapterIdToOrderInCampaign(chapterId);
        }

        int campaignId = ChapterIdToCampaignIdFast(chapterId);
        List<RaceChainMetaMivatro> chains = model.QueryAll<RaceChainMetaMivatro>();
        if (chains == null)
        {
            return ChapterIdToOrderInCampaign(chapterId);
        }

        int order = 0;
        bool found = false;
        for (int i = 0; i < chains.Count; i++)
        {
            int id = chains[i].id;
            if (ChapterIdToCampaignIdFast(id) != campaignId)
            {
                continue;
            }
            if (id < chapterId)
            {
                order++;
            }
            else if (id == chapterId)
            {
                found = true;
            }
        }
        // order counts only lower sibling ids, so adding 1 makes the result one-based.
        return found ? order + 1 : ChapterIdToOrderInCampaign(chapterId);
    }

    /// <summary>
    /// Checks run in a fixed order. X and mono names include the car id, e.g. 2015 gives
    /// MonoRace_15.
    /// </summary>
    public static string GetName(int campaignId)
    {
        if (IsStoryCampaign(campaignId))
        {
            return "Story";
        }
        if (IsSurvivalCampaign(campaignId))
        {
            return "Survival";
        }
        if (IsRandomCampaign(campaignId))
        {
            return "RandomRace";
        }
        if (IsFreeRace(campaignId))
        {
            return "FreeRace";
        }
        if (IsValidXId(campaignId))
        {
            return "XRace_" + CarIdFromXId(campaignId);
        }
        if (IsValidMonoId(campaignId))
        {
            return "MonoRace_" + CarIdFromMonoId(campaignId);
        }
        // Ids outside every range, e.g. 4500, get a generic name with the raw id.
        return "Campaign_" + campaignId;
    }

    public static string GetTag(int campaignId)
    {
        if (IsStoryCampaign(campaignId))
        {
            return "#story_race";
        }
        if (IsSurvivalCampaign(campaignId))
        {
            return "#survival_race";
        }
        if (IsRandomCampaign(campaignId))
        {
            return "#random_race";
        }
        if (IsFreeRace(campaignId))
        {
            return "#free_race";
        }
        if (IsValidXId(campaignId))
        {
            return "#xrace";
        }
        if (IsValidMonoId(campaignId))
        {
            return "#mono_race";
        }
        // Unmatched ids get no tag at all, unlike GetName, which always returns text.
        return string.Empty;
    }
}
