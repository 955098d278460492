/*
 * Grants one-time rewards for player level-ups and survival ranks, recording each in save data so
 * it is paid only once. Each method marks the level or rank as rewarded and credits coins and gold
 * through MoneyManager. It then adds generated inventory items and returns the DropReward, passing
 * the item list back through the out parameter. A level reward also refills fuel. Both methods
 * return null with no items when the reward was already given.
 */
using DB.Meta.SmallSerializables;
using System.Collections.Generic;


namespace Command
{
    public class PlayerUpRewardCommand
    {
        public static DropReward GrantLevelReward(int level, out List<InventoryItem> generatedItems)
        {
            generatedItems = null;
            var saveData = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>();
            var saveDataExp = saveData.Get<SaveData.ExperienceSaveData>();
            if (saveDataExp.IsLevelRewarded(level) == false)
            {
                // The level is marked before its meta is looked up, so a level with no meta row is
                // still recorded and later calls return null.
                saveDataExp.SetLevelRewarded(level);

                var baseModel = DI.DependencyInjector.Resolve<DB.BaseModel>();

                var states = baseModel.QueryAll<DB.Meta.PlayerLevelUpDropMetaMivatro>();
                var levelMeta = states.Find(target => target.id == level);
                if (levelMeta == null)
                {
                    return null;
                }

                if (levelMeta.dropReward != null)
                {
                    var reward = levelMeta.dropReward;
                    var manager = DI.DependencyInjector.Resolve<MoneyManager>();
                    manager.AddMoney(reward.actualCoins);
                    manager.AddGold(reward.actualGold);

                    // The list from GetInventoryItems(false) is what the caller receives. Items
                    // are added to the inventory only when that list is non-empty.
                    generatedItems = reward.GetInventoryItems(false);
                    if (generatedItems != null && generatedItems.Count > 0)
                    {
                        Inventory.instance.AddItems(generatedItems);
                    }
                }

                var fuel = DI.DependencyInjector.Resolve<FuelService>();
                // Fuel is refilled whenever the level meta exists, even when its dropReward is
                // null.
                fuel.RestoreFullFuel();

                return levelMeta.dropReward;
            }
            return null;
        }

        public static DropReward GrantRankReward(DB.Meta.RankSurvivalMetaMivatro rankMeta, out List<InventoryItem> generatedItems)
        {
            generatedItems = null;

            // A null rank returns null without touching save data.
            if (rankMeta == null)
            {
                return null;
            }

            var saveData = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>();
            var save = saveData.Get<SaveData.RankSaveData>();
            if (save.IsRankRewarded(rankMeta.id) == false)
            {
                save.SetRankRewarded(rankMeta.id);

                if (rankMeta.reward != null)
                {
                    var reward = rankMeta.reward;
                    var manager = DI.DependencyInjector.Resolve<MoneyManager>();
                    manager.AddMoney(reward.actualCoins);
                    manager.AddGold(reward.actualGold);

                    generatedItems = reward.GetInventoryItems(false);
                    if (generatedItems != null && generatedItems.Count > 0)
                    {
                        var inv = DI.DependencyInjector.Resolve<Inventory>();
                        inv.AddItems(generatedItems);
                    }
                }
                return rankMeta.reward;
            }
            return null;
        }
    }
}
