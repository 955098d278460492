/*
 * Answers whether a player car is available. A car counts as available if its experience level is
 * reached, its required stage is completed, or it has been bought. A positive stageId marks a car
 * as stage-restricted, which takes it off the level path and puts it on the stage path. Purchase
 * state comes from save data resolved through the dependency injector.
 */
using SaveData;
using DI;
using UI.Helpers;

namespace DB.Meta
{
    public static class PlayerCarMetaExt
    {
        public static bool IsStageRestricted(this PlayerCarMetaMivatro carMeta)
        {
            return carMeta.stageId > 0;
        }

        public static bool IsAvailable(this PlayerCarMetaMivatro carMeta, int level, BaseModel model)
        {
            // The checks short-circuit left to right, so the save lookup in IsPurchased only runs
            // when both other checks fail.
            return IsAvailableByExpLevel(carMeta, level) || IsAvailableByStage(carMeta, model) || IsPurchased(carMeta);
        }

        public static bool IsPurchased(this PlayerCarMetaMivatro carMeta)
        {
            var carSave = DependencyInjector.Resolve<SaveDataProxy>().Get<PlayerCarsSaveData>();
            return carSave.IsCarPurchased(carMeta.id);
        }

        public static bool IsAvailableByStage(this PlayerCarMetaMivatro carMeta, BaseModel model)
        {
            if (!carMeta.isVisible)
            {
                return false;
            }

            if (!IsStageRestricted(carMeta))
            {
                return false;
            }

            var stage = model.GetById<StageMetaMivatro>(carMeta.stageId);
            // A stage id with no matching stage gives false rather than an exception.
            return stage != null && StagesAvailability.IsCompleted(stage);
        }

        public static bool IsAvailableByExpLevel(this PlayerCarMetaMivatro carMeta, int level)
        {
            return carMeta.isVisible && carMeta.level <= level && !IsStageRestricted(carMeta);
        }

        public static bool IsAvailableByExpLevelExactly(this PlayerCarMetaMivatro carMeta, int exactLevel)
        {
            return carMeta.isVisible && carMeta.level == exactLevel && !IsStageRestricted(carMeta);
        }

        public static bool IsHardCashOnly(this PlayerCarMetaMivatro carMeta)
        {
            // For example, creditsCost 0 with goldCost 50 makes GetHardOrSoftCost return 50. Any
            // non-zero creditsCost makes it return creditsCost instead.
            return carMeta.creditsCost == 0 && carMeta.goldCost != 0;
        }

        public static int GetHardOrSoftCost(this PlayerCarMetaMivatro carMeta)
        {
            return carMeta.IsHardCashOnly() ? carMeta.goldCost : carMeta.creditsCost;
        }
    }
}
