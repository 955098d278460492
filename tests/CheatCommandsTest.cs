/*
 * Runs cheat commands against the core that CoreTest builds and checks the save data, money and
 * player state they change. Each test calls StartGarage, resolves the services it reads through
 * DependencyInjector, records balances, runs a command and compares the balances after.
 */
using Command;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;
using SaveData;
using Xunit;

namespace Tests
{
    // The cheat panel's commands through the persistent core: each does what its name says.
    public class CheatCommandsTest : CoreTest
    {
        /// <summary>
        /// Id of the starter car: it is skipped when picking a car to buy, and it is the car that
        /// gets upgraded.
        /// </summary>
        private const int StarterCar = 1;

        private static void StartGarage()
        {
            StartCore();
            // Raises the server-data-applied event with a default value so its listeners run, then
            // gives them two frames before a test reads any state.
            GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.Raise(default(Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent));
            UnityEngine.Engine.RunFrames(2);
        }

        [Fact]
        public void BuyAndDeliverCarGivesTheCarSelectsItAndChargesItsPriceUnlessFree()
        {
            StartGarage();
            var saves = DependencyInjector.Resolve<SaveDataProxy>();
            var money = DependencyInjector.Resolve<MoneyManager>();
            var cars = DependencyInjector.Resolve<DB.BaseModel>().QueryAll<PlayerCarMetaMivatro>();
            // Picks the first car that is neither the starter nor already bought. The test needs
            // at least one such car to exist.
            PlayerCarMetaMivatro paid = cars.Find(c => c.id != StarterCar && !saves.Get<PlayerCarsSaveData>().IsCarPurchased(c.id));
            // Adds exactly the car's price. before is read after this, so the later check
            // subtracts the price just once.
            money.AddMoney(paid.creditsCost);
            int before = money.totalMoney;

            // false means the price is charged; the run below passes true for a free delivery.
            BuyAndDeliverCarCheatCommand.Execute(paid.id, false);

            Assert.True(saves.Get<PlayerCarsSaveData>().IsCarPurchased(paid.id));
            Assert.Equal(paid.id, saves.Get<CarSelectionSaveData>().lastCarSelectedId);
            Assert.Equal(before - paid.creditsCost, money.totalMoney);

            // This search runs after the paid car is bought, so it finds a different car that is
            // still not owned.
            PlayerCarMetaMivatro free = cars.Find(c => !saves.Get<PlayerCarsSaveData>().IsCarPurchased(c.id));
            BuyAndDeliverCarCheatCommand.Execute(free.id, true);
            Assert.True(saves.Get<PlayerCarsSaveData>().IsCarPurchased(free.id));
            // The balance is unchanged since the paid purchase, so the free delivery charged
            // nothing.
            Assert.Equal(before - paid.creditsCost, money.totalMoney);
        }

        [Fact]
        public void GrantGameStoryGivesCoinsGoldAndExperienceOnlyForAnEssentialReward()
        {
            StartGarage();
            var money = DependencyInjector.Resolve<MoneyManager>();
            var player = DependencyInjector.Resolve<PlayerManager>();
            int coins = money.totalMoney, gold = money.totalGold, experience = player.GetCurrentExperience();

            // A reward with no amounts set leaves coins and gold as they were.
            GrantGameStoryCommand.Execute(new GameStoryReward { hiddenUnlockCarId = -1 });
            Assert.Equal(coins, money.totalMoney);
            Assert.Equal(gold, money.totalGold);

            // soft, hard and experience add to coins, gold and experience: +100, +5 and +10.
            GrantGameStoryCommand.Execute(new GameStoryReward { soft = 100, hard = 5, experience = 10, hiddenUnlockCarId = -1 });
            Assert.Equal(coins + 100, money.totalMoney);
            Assert.Equal(gold + 5, money.totalGold);
            Assert.Equal(experience + 10, player.GetCurrentExperience());
        }

        [Fact]
        public void InstallUpgradeInstallsItAtOnceAndChargesItsCostAndSkipUnlessFree()
        {
            StartGarage();
            var upgrades = DependencyInjector.Resolve<UpgradeService>();
            var money = DependencyInjector.Resolve<MoneyManager>();
            // Funds both upgrades up front. The totals are read afterwards, so each check measures
            // only the command's own charge.
            money.AddMoney(100000);
            money.AddGold(1000);
            int coins = money.totalMoney, gold = money.totalGold;

            // With true, the upgrade is installed and no coins or gold are spent.
            InstallUpgradeCheatCommand.Execute(StarterCar, UpgradeName.Turbo, 1, true);
            Assert.Equal(CarUpgradeState.Installed, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
            Assert.Equal(coins, money.totalMoney);
            Assert.Equal(gold, money.totalGold);

            InstallUpgradeCheatCommand.Execute(StarterCar, UpgradeName.Ecu, 1, false);
            Assert.Equal(CarUpgradeState.Installed, upgrades.GetUpgradeState(StarterCar, UpgradeName.Ecu, 1));
            Assert.Equal(coins - upgrades.GetUpgradeCost(UpgradeName.Ecu, 1, StarterCar), money.totalMoney);
            // Gold is only checked to have fallen, not by how much.
            Assert.True(money.totalGold < gold);
        }
    }
}
