/*
 * Provides StageMetaMivatro helpers for the traffic car-group mask, the stage's position in its
 * race chain, extra and gold race time, and finish ranks from time or drift points. Extra time is
 * the sum of the rating mod from SoloStagesDifficultyModsMetaExt, an active MoreTime booster and
 * the difficulty compensator, floored to whole units. The overloads without services resolve them
 * from the dependency injector first.
 */
using DB.Anticheat;
using DB.Globals;
using DB.Meta.SmallSerializables;
using UnityEngine;

namespace DB.Meta
{
    public static class StageMetaExt
    {
        public static int GetRivalsCount(this StageMetaMivatro s)
        {
            return s.rivals.Count;
        }

        public static TrafficData.CarGroup GetCarGroupMask(this StageMetaMivatro s)
        {
            // Each enabled flag ORs in its bit; with every flag off the mask stays None.
            var result = TrafficData.CarGroup.None;

            if (s.smallCars)
            {
                result |= TrafficData.CarGroup.SmallCars;
            }

            if (s.fastCars)
            {
                result |= TrafficData.CarGroup.FastCars;
            }

            if (s.lightTrucks)
            {
                result |= TrafficData.CarGroup.LightTrucks;
            }

            if (s.heavyTrucks)
            {
                result |= TrafficData.CarGroup.HeavyTrucks;
            }

            if (s.policeCars)
            {
                result |= TrafficData.CarGroup.PoliceCars;
            }

            return result;
        }

        public static bool IsLastStageInRaceChain(this StageMetaMivatro stage)
        {
            BaseModel model = DI.DependencyInjector.Resolve<BaseModel>();

            // The list includes the stage itself, so a stage is last when no other stage in its
            // chain has a greater order; a tie in order still counts as last.
            var stageMetaInChain = model.QueryAll<StageMetaMivatro>().FindAll(x => x.raceChainId == stage.raceChainId);

            for (int i = 0; i < stageMetaInChain.Count; ++i)
            {
                if (stageMetaInChain[i].order > stage.order)
                    return false;
            }

            return true;
        }
        
        public static int GetStageExtraTime(this StageMetaMivatro stageMeta, int carId, RaceType raceType)
        {
	        BaseModel model = DI.DependencyInjector.Resolve<BaseModel>();
	        BoostersManager boostersMgr = DI.DependencyInjector.Resolve<BoostersManager>();
	        DifficultyCompensatorProxy compensator = DI.DependencyInjector.Resolve<DifficultyCompensatorProxy>();
	        return GetStageExtraTime(stageMeta, carId, raceType, model, compensator, boostersMgr);
        }
        
        public static int GetStageExtraTime(this StageMetaMivatro stageMeta, int carId, RaceType raceType, BaseModel model, DifficultyCompensatorProxy compensator, BoostersManager boostersMgr)
        {
            float extraTime = SoloStagesDifficultyModsMetaExt.GetStageExtraTime(stageMeta, carId, model);

            // Only an active MoreTime booster adds its value.
            var booster = boostersMgr.GetActiveBoosterIfAny(Enums.BoosterType.MoreTime);

            if (booster != null)
            {
                extraTime += booster.value;
            }

            extraTime += compensator.CompensateRaceTime(raceType, stageMeta);

            // Floors the sum: 2.5 plus 3 minus 1.2 is 4.3, giving 4, while a total of -0.5 gives
            // -1.
            return Mathf.FloorToInt(extraTime);
        }

        public static int GetGoldTime(this StageMetaMivatro stageMeta)
        {
            return stageMeta.raceTimeSetup.goldTime;
        }
        
        public static int GetGoldTimeWithExtra(this StageMetaMivatro stageMeta, int carId, RaceType raceType)
        {
            int goldTime = stageMeta.GetGoldTime();

            int extraGoldTime = stageMeta.GetStageExtraTime(carId, raceType);

            // The extra part can be negative, so the result can fall below the base gold time.
            return goldTime + extraGoldTime;
        }

        public static int GetValidRequiredRating(this StageMetaMivatro stage, RaceType raceType)
        {
            return RatingUtility.GetStageValidRequiredRating(stage, raceType);
        }

        /// <summary>
        /// Produces only rank 1 or -1, and it compares against the setup's goldTimeWithExtraTime,
        /// not GetGoldTimeWithExtra. A finish exactly at the limit still gets rank 1.
        /// </summary>
        public static int GetFinishRankForTime(this StageMetaMivatro stageMeta, float finishTime)
        {
            SoloRaceTimeSetup timeSetup = stageMeta.raceTimeSetup;

            if (finishTime > timeSetup.goldTimeWithExtraTime)
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// With bronze 100, silver 200 and gold 300, a score of 99 gives -1, 150 gives 3, 250 gives
        /// 2, and 300 or more gives 1.
        /// </summary>
        public static int GetFinishRankForDriftPoints(this StageMetaMivatro stageMeta, float driftPoints)
        {
            DriftRaceScoresSetup scoreSetup = stageMeta.driftScoreSetup;

            if (driftPoints < scoreSetup.bronzeScore)
                return -1;

            if (driftPoints >= scoreSetup.bronzeScore && driftPoints < scoreSetup.silverScore)
                return 3;

            if (driftPoints >= scoreSetup.silverScore && driftPoints < scoreSetup.goldScore)
                return 2;

            return 1;
        }
    }
}
