/*
 * Decides whether one special-offer state condition currently holds. The parameterless overload
 * resolves PlayerManager and SaveDataProxy from the dependency injector and passes them to the
 * second overload. That overload switches on the condition type and reads the player level or the
 * saved statistics. Any type the switch does not handle counts as satisfied.
 */
using DB.Meta.SmallSerializables;
using SaveData;
using UnityEngine;

namespace DB.Meta.Extensions
{
    public static class SpecialOfferStateConditionExt
    {
        public static bool IsSatisfied(this SpecialOfferStateCondition cond)
        {
            PlayerManager playerManager = DI.DependencyInjector.Resolve<PlayerManager>();
            SaveDataProxy saveDataProxy = DI.DependencyInjector.Resolve<SaveDataProxy>();
            return IsSatisfied(cond, playerManager, saveDataProxy);
        }

        public static bool IsSatisfied(this SpecialOfferStateCondition cond, PlayerManager playerManager, SaveDataProxy saveDataProxy)
        {
            switch (cond.conditionType)
            {
                case Enums.SpecialOfferStateConditionType.ExpLevelReached:
                    // conditionValue is a float cast to int, so a value of 5 with the player at
                    // level 4 fails, and level 5 or higher passes.
                    if (playerManager.GetCurrentLevel() < (int) cond.conditionValue)
                        return false;
                    break;
                case Enums.SpecialOfferStateConditionType.NoSuccessfulPurchases:
                    StatisticsSaveData stats = saveDataProxy.Get<StatisticsSaveData>();
                    if (stats.HasSuccessfulPurchases())
                        return false;
                    break;
                case Enums.SpecialOfferStateConditionType.StagePassed:
                    StageStatisticsSaveData stageStats = saveDataProxy.Get<StageStatisticsSaveData>();
                    // Here conditionValue holds a stage id, not a level.
                    int stageId = (int) cond.conditionValue;
                    // The condition passes once the stage has at least one successful try.
                    if (stageStats.GetNumberOfSuccessfullTries(stageId) <= 0)
                        return false;
                    break;
            }

            return true;
        }
    }
}
