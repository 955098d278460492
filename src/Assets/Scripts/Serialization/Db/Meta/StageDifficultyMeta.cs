/*
 * Looks up stage difficulty records in BaseModel: the localized name, the Normal entry, and the
 * entry whose rating-delta range fits car rating minus stage rating.
 */
using System.Collections.Generic;
using DB.Enums;

namespace DB.Meta
{
    public static class StageDifficultyMetaExt
    {
        public static string GetLocDifficulty(this StageDifficultyMeta difficulty)
        {
            return LocDB.Get(difficulty.difficultyLocKey);
        }

        public static StageDifficultyMeta GetNormalDifficulty()
        {
	        BaseModel model = DI.DependencyInjector.Resolve<BaseModel>();
	        
	        // Returns null when no entry has the Normal unified difficulty.
	        return model.QueryAll<StageDifficultyMeta>().Find(d => d.unifiedDifficulty == UnifiedDifficulty.Normal);
        }
        
        public static StageDifficultyMeta GetDifficulty(int carRating, int stageRating)
        {
	        return GetDifficulty(DI.DependencyInjector.Resolve<BaseModel>(), carRating, stageRating);
        }
        
        public static StageDifficultyMeta GetDifficulty(BaseModel model, int carRating, int stageRating)
        {
            // A car rated 520 on a stage rated 500 gives a delta of 20.
            int ratingDelta = carRating - stageRating;

            List<StageDifficultyMeta> diffs = model.QueryAll<StageDifficultyMeta>();
            
            if (diffs.Count == 0)
            {
              return null;
            }

            StageDifficultyMeta bigger = diffs[0];
            StageDifficultyMeta smaller = bigger;

            for (int i = 0; i < diffs.Count; ++i)
            {
                StageDifficultyMeta diff = diffs[i];

                // Both range ends are inclusive. When ranges overlap, the first matching entry in
                // list order wins.
                if (diff.ratingDeltaMin <= ratingDelta && diff.ratingDeltaMax >= ratingDelta)
                {
                  return diff;
                }

                // These trackers keep the entry with the largest minimum and the one with the
                // smallest maximum for the fallback below.
                if (bigger.ratingDeltaMin < diff.ratingDeltaMin)
                {
                  bigger = diff;
                }

                if (smaller.ratingDeltaMax > diff.ratingDeltaMax)
                {
                  smaller = diff;
                }
            }

            // Used when no range contains the delta. With ranges [-10,10] and [11,30], a delta of
            // 40 gives the second entry and -50 gives the first. A delta in a gap between ranges
            // also gets the smallest one, because it is below bigger's maximum.
            return ratingDelta >= bigger.ratingDeltaMax ? bigger : smaller;
        }
    }
}
