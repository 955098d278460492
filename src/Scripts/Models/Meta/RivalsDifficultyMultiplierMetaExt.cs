/*
 * Turns a rating difference into a rivals modifier by summing over every
 * RivalsDifficultyMultiplierMeta row. A row counts as positive when its ratingDeltaMin is at least
 * 0, and it only adds to deltas of the same sign. Its share is the number of points the delta
 * reaches into the row's band, capped at the band width, times multiplierPerPoint. The sum is then
 * divided by 100.
 */
using System;

namespace DB.Meta
{
    public static class RivalsDifficultyMultiplierMetaExt
    {
        public static float CalculateRivalsWeaknessModifier(BaseModel model, int carRating, int stageRating)
        {
            // The delta is car rating minus stage rating, so a car rated above the stage gives a
            // positive value.
            return CalculateRivalsWeaknessModifier(model, carRating - stageRating);
        }

        /// <summary>
        /// For negative signs the bounds swap and flip: min -10 and max -5 give AbsMax 10 and
        /// AbsMin 5.
        /// </summary>
        public static int AbsMax(this RivalsDifficultyMultiplierMeta meta, int deltaSign)
        {
            return deltaSign >= 0 ? meta.ratingDeltaMax : -meta.ratingDeltaMin;
        }
        public static int AbsMin(this RivalsDifficultyMultiplierMeta meta, int deltaSign)
        {
            return deltaSign >= 0 ? meta.ratingDeltaMin : -meta.ratingDeltaMax;
        }
        
        /// <summary>
        /// True when the row lies wholly on the other side of zero from the delta's sign.
        /// </summary>
        private static bool Skip(this RivalsDifficultyMultiplierMeta meta, int deltaSign)
        {
            return deltaSign < 0 ? meta.ratingDeltaMin >= 0 : meta.ratingDeltaMax <= 0;
        }

        public static float CalculateRivalsWeaknessModifier(BaseModel model, int ratingDelta)
        {
            // A zero delta returns 0 without querying the model.
            if (ratingDelta == 0)
            {
                return 0f;
            }

            var data = model.QueryAll<RivalsDifficultyMultiplierMeta>();

            var multiplier = 0f;
            for (int i = 0; i < data.Count; i++)
            {
                var oneMeta = data[i];
                multiplier += CalcFactorFromRatingMeta(oneMeta, ratingDelta);
            }

            return multiplier / 100f;
        }

        private static float CalcFactorFromRatingMeta(RivalsDifficultyMultiplierMeta oneMeta, int ratingDelta)
        {
            var deltaSign = ratingDelta >= 0;
            var metaSign = oneMeta.ratingDeltaMin >= 0;
            if (deltaSign != metaSign)
            {
                return 0;
            }
            var range = oneMeta.ratingDeltaMax - oneMeta.ratingDeltaMin + 1;
            if (deltaSign)
            {
                // Counts points from the band's start. With band 5..10 (range 6), delta 7 becomes
                // 3, covering points 5 to 7. Delta 3 becomes -1 and adds nothing, and delta 15 is
                // capped at 6.
                ratingDelta -= oneMeta.ratingDeltaMin - 1;
            }
            else
            {
                // Mirrors the positive case, counting down from the top of the band: with band
                // -10..-5, delta -7 becomes 7 - 5 + 1 = 3.
                ratingDelta = -ratingDelta + oneMeta.ratingDeltaMax + 1;
            }

            var steps = Math.Min(ratingDelta, range);
            if (steps > 0)
            {
                return steps * oneMeta.multiplierPerPoint;
            }
            return 0.0f;
        }
    }
}
