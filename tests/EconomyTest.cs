using System;
using System.Collections.Generic;
using System.IO;
using DB;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    // The in-process launch that the economy's rules and the race modes share (a second launch in one process does not
    // work: the game's statics): its tests play one after another as one player, each from the state it finds.
    [CollectionDefinition("Launch")]
    public class LaunchCollection : ICollectionFixture<GameLaunch>
    {
    }

    /// <summary>
    /// All tests of the "Launch" collection share one GameLaunch and run in turn. State carries
    /// over between them, so each test reads current amounts instead of assuming a fresh player.
    /// </summary>
    [Collection("Launch")]
    public class EconomyTest
    {
        /// <summary>
        /// Returns the first meta with this store id, or null if there is none.
        /// </summary>
        private static StoreItemMetaMivatro Item(string storeItemId)
        {
            return DependencyInjector.Resolve<BaseModel>().QueryAll<StoreItemMetaMivatro>().Find(i => i.storeItemId == storeItemId);
        }

        // Whatever a test does, the store stops paying after it.
        private static void Run(Action test)
        {
            try
            {
                test();
            }
            finally
            {
                // Paying is switched off in finally, so a failed assertion cannot leave a paying
                // store behind for the next test in the shared launch.
                StandInStore.PayForTests(false);
            }
        }

        [Fact]
        public void MoneyIsSpentOnlyWhenThereIsEnough()
        {
            Run(() =>
            {
                MoneyManager money = MoneyManager.instance;
                int coins = money.totalMoney, gold = money.totalGold;

                // Asking for one more than is held fails and changes nothing.
                Assert.False(money.SubMoney(coins + 1));
                Assert.False(money.SubGold(gold + 1));
                Assert.False(money.Sub(CostType.Gold, gold + 1));
                Assert.Equal(coins, money.totalMoney);
                Assert.Equal(gold, money.totalGold);

                Assert.True(money.AddMoney(100));
                // Spending exactly everything held succeeds and leaves 0. For example, 5,600 coins
                // plus 100 gives 5,700, and spending 5,700 leaves 0.
                Assert.True(money.SubMoney(coins + 100));
                Assert.Equal(0, money.totalMoney);
                Assert.True(money.AddGold(7));
                Assert.True(money.Sub(CostType.Gold, gold + 7));
                Assert.Equal(0, money.totalGold);
            });
        }

        // A gold item with too little gold is refused and grants nothing; with enough, the gold is spent and the item granted.
        [Fact]
        public void GoldPurchaseGrantsItsItemOrIsRefused()
        {
            Run(() =>
            {
                MoneyManager money = MoneyManager.instance;
                StoreItemMetaMivatro softPack = Item("soft_pack_1");
                int coins = money.totalMoney;
                bool? bought = null;

                // Gold is emptied first so the exact amount is known, then set to one short of the
                // cost.
                money.SubGold(money.totalGold);
                money.AddGold(softPack.costValue - 1);
                // The refusal is reported before any frame runs.
                ShopManager.Buy(softPack, s => bought = true, s => bought = false, false);
                Assert.False(bought);
                Assert.Equal(softPack.costValue - 1, money.totalGold);
                Assert.Equal(coins, money.totalMoney);

                money.AddGold(1);
                ShopManager.Buy(softPack, s => bought = true, s => bought = false, false);
                Assert.True(bought);
                // Exactly the cost is enough and leaves 0 gold.
                Assert.Equal(0, money.totalGold);
                Assert.True(money.totalMoney > coins);
            });
        }

        // The store declines payment; when a test makes it pay, the server's verification refuses: the gold is never granted.
        [Fact]
        public void RealMoneyPurchaseIsDeclinedThenRefusedByVerification()
        {
            Run(() =>
            {
                MoneyManager money = MoneyManager.instance;
                StoreItemMetaMivatro goldPack = Item("com.racing.gold_pack_1");
                int gold = money.totalGold;
                bool? bought = null;

                ShopManager.Buy(goldPack, s => bought = true, s => bought = false, false);
                // The store answers over frames; 10 frames are enough for the decline.
                Engine.RunFrames(10);
                Assert.False(bought);
                Assert.Equal(IAPManager.ErrorCode.PurchaseFailed, IAPManager.lastErrorCode);

                StandInStore.PayForTests(true);
                bought = null;
                ShopManager.Buy(goldPack, s => bought = true, s => bought = false, false);
                // The paid purchase needs more frames for the server's verification to answer.
                Engine.RunFrames(30);
                Assert.False(bought);
                // lastErrorCode tells the store's decline apart from the verification's refusal.
                Assert.Equal(IAPManager.ErrorCode.VerificationFailed, IAPManager.lastErrorCode);
                Assert.Equal(gold, money.totalGold);
            });
        }

        // An item for a rewarded ad is granted once the ad has finished: here, its fuel bonus.
        [Fact]
        public void RewardedAdGrantsItsItem()
        {
            Run(() =>
            {
                FuelService fuel = DependencyInjector.Resolve<FuelService>();
                fuel.SetFuelFull();
                fuel.ChangeFuel(-3);
                Assert.Equal(fuel.maxFuel - 3, fuel.currentFuel);
                bool? bought = null;

                ShopManager.Buy(Item("fuel_ads"), s => bought = true, s => bought = false, false);
                Engine.RunFrames(10);
                Assert.True(bought);
                // The expected level is the tank 3 short plus the whole bonus, with no cap at the
                // maximum.
                Assert.Equal(fuel.maxFuel - 3 + Item("fuel_ads").fuelBonus, fuel.currentFuel);
            });
        }

        // Spent fuel comes back one unit per restore period (the timer's start moved back stands for the time passed).
        [Fact]
        public void FuelRegeneratesOneUnitPerPeriod()
        {
            Run(() =>
            {
                FuelService fuel = DependencyInjector.Resolve<FuelService>();
                int max = fuel.maxFuel;
                fuel.SetFuelFull();
                fuel.ChangeFuel(-3);
                // Just after spending, the countdown to the next unit is a full restore period.
                long period = fuel.remainingTimeToRestoreNextFuel;
                Assert.True(period > 0);
                // With the timer untouched, 2 s of play restores nothing.
                Engine.RunFor(2f);
                Assert.Equal(max - 3, fuel.currentFuel);
                // the top row shows the time to the next unit while the tank fills, and hides it once full
                FuelTimer timer = UnityEngine.Object.FindObjectOfType<FuelTimer>();
                Assert.True(timer.timerText.isActiveAndEnabled);

                // Moving the timer's start back one period makes exactly one unit due.
                TimeTracker.instance.ShiftTimerStart("FuelTimer", -period);
                Engine.RunFor(2f);
                Assert.Equal(max - 2, fuel.currentFuel);

                // Ten periods back is more than the 2 units missing. Fuel stops at the maximum and
                // the timer is removed.
                TimeTracker.instance.ShiftTimerStart("FuelTimer", -10 * period);
                Engine.RunFor(2f);
                Assert.Equal(max, fuel.currentFuel);
                Assert.False(TimeTracker.instance.DoesTimerExist("FuelTimer"));
                Assert.False(timer.timerText.isActiveAndEnabled);
            });
        }

        // VIP is sold for scores only to a player who has them; the level bought shortens the fuel restore and delivery times.
        [Fact]
        public void VipLevelIsBoughtForScoresAndShortensTimers()
        {
            Run(() =>
            {
                VIPService vip = DependencyInjector.Resolve<VIPService>();
                FuelService fuel = DependencyInjector.Resolve<FuelService>();
                VIPLevelsMetaMivatro level = VIPService.GetVIPLevelFromDB(1);
                var delivery = new VIPDeliveryMetaMivatro { level = 1, durationDays = 30, reason = DB.Enums.VIPReasonForAdding.Buy, price = 100 };
                fuel.SetFuelFull();
                fuel.ChangeFuel(-1);
                long period = fuel.remainingTimeToRestoreNextFuel;

                // 99 is one short of the price of 100, so the level stays 0 and the delivery
                // factor stays 1.
                vip.vipScore = 99;
                Assert.False(vip.BuyVIPLevelForScore(level, delivery));
                Assert.Equal(0, vip.currentVIPLevel);
                Assert.Equal(1f, VIPService.GetUpgradeDeliveryTimeDurationFactor(VIPService.GetCurrentVIPLevelFromDB()));

                vip.vipScore = 150;
                Assert.True(vip.BuyVIPLevelForScore(level, delivery));
                Assert.Equal(1, vip.currentVIPLevel);
                // 150 − 100 = 50.
                Assert.Equal(50, vip.vipScore);
                // 30 days in TimeTracker's units, allowing up to 5 for time passed since the buy.
                Assert.InRange(vip.remainingVIPTime, 30 * TimeTracker.TIME_DAY - 5, 30 * TimeTracker.TIME_DAY);
                Assert.Equal(0.9f, VIPService.GetUpgradeDeliveryTimeDurationFactor(VIPService.GetCurrentVIPLevelFromDB()), 3);
                // Refill and spend again to restart the timer under level 1. The period shrinks by
                // the 0.9 factor: 600 would become 540, give or take 2 for rounding.
                fuel.SetFuelFull();
                fuel.ChangeFuel(-1);
                Assert.InRange(fuel.remainingTimeToRestoreNextFuel, (long)(period * 0.9f) - 2, (long)(period * 0.9f) + 2);
            });
        }

        // A container's loot comes from its cells: each cell gives one item by its chances, an empty cell gives nothing.
        [Fact]
        public void ContainerLootComesFromItsCells()
        {
            Run(() =>
            {
                var container = new ContainerMetaMivatro
                {
                    stringId = "container_test",
                    cellGenerators = new List<GeneratorCell>
                    {
                        new GeneratorCell { items = new List<GenItem> { new GenItem { name = "fuel", count = 2, chance = 100 } } },
                        new GeneratorCell { items = new List<GenItem> { new GenItem { name = "", count = 0, chance = 100 } } },
                    },
                };

                // The second argument multiplies each count: 2 × 3 = 6. The empty cell adds no
                // item.
                List<InventoryItem> loot = ContainerUtils.Generate(container, 3).GetItems();
                Assert.Single(loot);
                Assert.Equal("fuel", loot[0].stringId);
                Assert.Equal(6, loot[0].count);

                container.cellGenerators.RemoveAt(0);
                // With only the empty cell, the result is the shared Fallback item, not an empty
                // list.
                loot = ContainerUtils.Generate(container).GetItems();
                Assert.Single(loot);
                Assert.Same(InventoryItem.Fallback, loot[0]);
            });
        }

        // Opening all containers without a screen spends each one and puts its loot in the inventory.
        [Fact]
        public void SilentOpenAllSpendsEveryContainer()
        {
            Run(() =>
            {
                Inventory inventory = Inventory.instance;
                // Containers the player already holds are opened first, so the count starts at the
                // 3 added.
                ContainerUtils.SilentOpenAllContainerToInventory(); // the containers the player already won
                inventory.Add(new InventoryItemContainer("container_test", 3));
                Assert.Equal(3, inventory.GetCount("container_test"));
                int coins = MoneyManager.instance.totalMoney;

                ContainerUtils.SilentOpenAllContainerToInventory();

                Assert.Equal(0, inventory.GetCount("container_test"));
                // Each of the 3 containers yields the Fallback item, and its count is credited as
                // coins.
                Assert.Equal(coins + 3 * InventoryItem.Fallback.count, MoneyManager.instance.totalMoney);
            });
        }
    }
}
