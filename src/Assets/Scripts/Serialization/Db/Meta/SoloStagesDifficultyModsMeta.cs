/*
 * Applies rating-based difficulty mods to solo stages as extra race time and as traffic density
 * changes. Both paths find the SoloStagesDifficultyModsMeta for the stage type and get a rating
 * delta from RatingUtility. A positive delta selects the bonus step and any other delta the
 * penalty step. The step is multiplied by the delta's absolute value and capped by limits in the
 * global rating params. Traffic is changed on deep copies of the sectors, so the stage meta keeps
 * its configured densities.
 */
using System.Collections.Generic;
using System.Linq;
using DB.Globals;
using DB.Meta.Extensions;
using DB.Meta.SmallSerializables;
using UnityEngine;


namespace DB.Meta
{
	public static class SoloStagesDifficultyModsMetaExt
	{
		/// <summary>
		/// Reads GlobalParams.instance anew on each access.
		/// </summary>
		private static GlobalParams.RatingParams ratingParams => GlobalParams.instance.rating;

        /// <summary>
        /// These names are passed to GetModifiedValue and WarnNoModsFound as labels and do not
        /// affect any computed value.
        /// </summary>
        private const string MOD_NAME_TIME = "time";
        private const string MOD_NAME_TRAFFIC_ANY = "traffic";
        private const string MOD_NAME_TRAFFIC_FORWARD = "forward traffic";
        private const string MOD_NAME_TRAFFIC_OPPOSITE = "opposite traffic";

        public static float ChooseTimeModStep(this SoloStagesDifficultyModsMeta mod, float ratingDelta)
		{
            // A delta of exactly zero selects the penalty step.
            return ratingDelta > 0f ? mod.bonusTimeModStep : mod.penaltyTimeModStep;
		}

        public static float ChooseTrafficModStep(this SoloStagesDifficultyModsMeta mod, float ratingDelta)
		{
			return ratingDelta > 0f ? mod.bonusTrafficModStep : mod.penaltyTrafficModStep;
		}

		public static List<TrafficGenSector> GetModifiedTrafficSectors(RaceGameCtx ctx)
		{
            // Null when the stage has no traffic sectors, in which case nothing is modified.
            var sectors = ctx.stageMeta.trafficSectors?.Map(s => s.DeepCopy());

			if (sectors == null)
				return null;
            
            BaseModel model = DI.DependencyInjector.Resolve<BaseModel>();

            StageType type = ctx.stageMeta.stageType;
            
            // Uses the first meta whose stage type matches. If none matches, the copied sectors
            // come back unmodified.
            var mods = model.QueryAll<SoloStagesDifficultyModsMeta>().Find(meta => meta.stageType == type);
			
			if (mods == null)
			{
                WarnNoModsFound(MOD_NAME_TRAFFIC_ANY, type);
				return sectors;
			}
            
            int ratingDelta = RatingUtility.CalcRatingDelta(ctx.stageMeta, ctx.playerCarId, RaceContextData.lastRaceType);
            
            float modStep = ChooseTrafficModStep(mods, ratingDelta);

            float minDensity = GlobalParams.instance.trafficSpawnParams.limitMinDensity;

            foreach (TrafficGenSector sector in sectors)
			{
				// Flagged sectors keep their densities but stay in the returned list.
				if (sector.skipAndUseLegacy)
					continue;
                
                sector.forwardSide.trafficDensity = GetModifiedValue(ratingDelta, sector.forwardSide.trafficDensity, modStep, ratingParams.maxTrafficDensityMod,
                    type, MOD_NAME_TRAFFIC_FORWARD);

				sector.oppositeSide.trafficDensity = GetModifiedValue(ratingDelta, sector.oppositeSide.trafficDensity, modStep, ratingParams.maxTrafficDensityMod,
                    type, MOD_NAME_TRAFFIC_OPPOSITE);

                // The minimum is applied after the mod, so a large negative step cannot push
                // density below the global floor.
                sector.forwardSide.trafficDensity = Mathf.Max(sector.forwardSide.trafficDensity, minDensity);
                sector.oppositeSide.trafficDensity = Mathf.Max(sector.oppositeSide.trafficDensity, minDensity);
            }

			return sectors;
		}
		
		public static float GetStageExtraTime(RaceGameCtx ctx, BaseModel model)
		{
			return GetStageExtraTime(ctx.stageMeta, ctx.playerCarId, model);
		}

        public static float GetStageExtraTime(StageMetaMivatro stageMeta, int carId, BaseModel model)
        {
            int ratingDelta = RatingUtility.CalcRatingDelta(stageMeta, carId, RaceContextData.lastRaceType);
			
			StageType type = stageMeta.stageType;
			
			var mods = model.QueryAll<SoloStagesDifficultyModsMeta>().Find(meta => meta.stageType == type);
			
			if (mods == null)
			{
                WarnNoModsFound(MOD_NAME_TIME, type);
				// With no mods for the stage type, no extra time is granted.
				return 0;
			}

            float modStep = ChooseTimeModStep(mods, ratingDelta);

            // The base is 0, so the extra time is the capped mod alone.
            float extraTime = GetModifiedValue(ratingDelta, 0, modStep, ratingParams.maxTimeMod, type, MOD_NAME_TIME);

			return extraTime;
		}

        private static float GetModifiedValue(int ratingDelta, float baseValue, float modStepValue, float maxModValueAbs, StageType stageType, string modName)
        {
            // The sign comes only from the step, because the delta's absolute value is used. For
            // example, step -0.5 with delta -6 gives -3; with a cap of 2 that becomes -2, and a
            // base of 10 yields 8.
            float modValue = modStepValue * Mathf.Abs(ratingDelta);

            if (Mathf.Abs(modValue) > maxModValueAbs)
            {
                modValue = Mathf.Sign(modValue) * maxModValueAbs;
            }

            return baseValue + modValue;
        }

        private static void WarnNoModsFound(string modName, StageType stageType)
        {
        }
	}
}
