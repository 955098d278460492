using DB.Meta;
using DI;
using DynamicModels;
using DynamicModels.Details;
using SaveData;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The garage's rules through the game's own services, on the persistent core that the Start scene holds (no screens);
    // the car owned at the start is id 1.
    public class GarageRulesTest : CoreTest
    {
        private const int StarterCar = 1;

        /// <summary>
        /// The order is kept: the core starts, the garage-loaded event goes out, the starter car is
        /// made current, and only then is the player's data applied. The service is resolved after
        /// two frames, once the raised events have had frames to be handled.
        /// </summary>
        private static UpgradeService StartGarage()
        {
            StartCore();
            GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.GarageLoadedEvent>.Raise(default(Utils.CustomEvents.GarageLoadedEvent));
            DynamicModelManager.Get<CarSelection>().SetCurrentCar(StarterCar);
            // the player's data is applied (as after a sync): the service takes in the cars owned
            GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.Raise(default(Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent));
            Engine.RunFrames(2);
            return DependencyInjector.Resolve<UpgradeService>();
        }

        [Fact]
        public void UpgradeGoesFromLockedToInstalledWithTheMechanicAndRaisesTheRating()
        {
            UpgradeService upgrades = StartGarage();
            var timeTracker = DependencyInjector.Resolve<TimeTracker>();
            var selection = DynamicModelManager.Get<CarSelection>();
            var specs = new CarSpecs();
            Assert.True(selection.GetCurrentCarSpecs(ref specs));
            float powerBefore = specs.horsePower;
            int ratingBefore = upgrades.GetOveralCarRating(StarterCar);

            // Level 1 of an upgrade can be bought at once. Level 2 stays locked until level 1 is
            // installed, as the check after the install shows.
            Assert.Equal(CarUpgradeState.Unlocked, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
            Assert.Equal(CarUpgradeState.Locked, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 2));

            Assert.True(upgrades.SetUpgradeState(StarterCar, UpgradeName.Turbo, 1, CarUpgradeState.InProcess, 60f));
            Assert.Equal(CarUpgradeState.InProcess, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
            // -1 stands for no mechanic, so a started upgrade holds one.
            Assert.NotEqual(-1, upgrades.GetUpgradeMechanicId(StarterCar, UpgradeName.Turbo, 1));
            // the only mechanic is busy: a second upgrade can't start
            Assert.False(upgrades.SetUpgradeState(StarterCar, UpgradeName.Ecu, 1, CarUpgradeState.InProcess, 60f));
            Assert.Equal(CarUpgradeState.Unlocked, upgrades.GetUpgradeState(StarterCar, UpgradeName.Ecu, 1));
            // The timer key is built from the car id, the upgrade's enum number and the level. For
            // car 1 at level 1 it reads "C1_U", then the turbo's number, then "_L1_Upgr".
            string timer = "C1_U" + (int)UpgradeName.Turbo + "_L1_Upgr";
            // 59 to 60 rather than exactly 60, since real time passes between the start and the
            // read.
            Assert.InRange(timeTracker.GetTimeLeft(timer), 59, 60);

            // its setup time passes (the tracker counts real time): back in the garage it is done, then installed
            timeTracker.ShiftTimerStart(timer, -60);
            upgrades.Link(null);
            Assert.Equal(CarUpgradeState.Processed, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
            Assert.True(upgrades.SetUpgradeState(StarterCar, UpgradeName.Turbo, 1, CarUpgradeState.Installed));

            Assert.Equal(CarUpgradeState.Installed, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
            Assert.Equal(CarUpgradeState.Unlocked, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 2));
            // Installing turbo level 1 on the starter car adds 3 to its rating in this data.
            Assert.Equal(ratingBefore + 3, upgrades.GetOveralCarRating(StarterCar));
            Assert.True(selection.GetCurrentCarSpecs(ref specs));
            Assert.True(specs.horsePower > powerBefore);
        }

        // A started upgrade keeps its setup time: skipping it for gold makes it done at once.
        [Fact]
        public void UpgradeSkippedForGoldIsDoneAtOnce()
        {
            UpgradeService upgrades = StartGarage();

            Assert.True(upgrades.SetUpgradeState(StarterCar, UpgradeName.Turbo, 1, CarUpgradeState.InProcess, 60f));
            // The setup time given at the start is kept on the upgrade in process.
            Assert.Equal(60f, upgrades.GetUpgradeInProcess(StarterCar, UpgradeName.Turbo, 1).setupTime);
            upgrades.SkipAllTimeForUpgradeInProcess(StarterCar, UpgradeName.Turbo, 1);

            Assert.Equal(CarUpgradeState.Processed, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
        }

        // VIP bought for scores shortens an upgrade's delivery: the one in process by the level's factor, a new one's setup time too.
        [Fact]
        public void VipBoughtForScoresShortensAnUpgradeInProcess()
        {
            UpgradeService upgrades = StartGarage();
            VIPService vip = DependencyInjector.Resolve<VIPService>();
            VIPLevelsMetaMivatro level = VIPService.GetVIPLevelFromDB(1);
            VIPDeliveryMetaMivatro delivery = VIPService.GetVIPDeliveryFromDB(level.delivery30scoreId);
            Assert.True(upgrades.SetUpgradeState(StarterCar, UpgradeName.Turbo, 1, CarUpgradeState.InProcess, 300f));
            // With no VIP level the setup time is unchanged: 300 stays 300.
            Assert.Equal(300, UpgradeService.GetActualSetupTime(300));

            // The level costs these 100 scores: after the purchase the score is 0.
            vip.vipScore = 100;
            Assert.True(vip.BuyVIPLevelForScore(level, delivery));

            Assert.Equal(0, vip.vipScore);
            // The bought level takes a tenth off a setup time: 300 becomes 270.
            Assert.Equal(270, UpgradeService.GetActualSetupTime(300));
            // The upgrade already running is shortened too. It reads 268 to 270 because of the
            // seconds that passed since it started.
            Assert.InRange(upgrades.GetSetupTimer(StarterCar, UpgradeName.Turbo, 1), 268f, 270f);
        }

        [Fact]
        public void UpgradeCostFollowsTheLevelAndTheCarsMultiplier()
        {
            UpgradeService upgrades = StartGarage();

            // Level 1 costs 1500 and level 2 costs 4000 for the starter car. Car 2's multiplier
            // makes level 1 cost 1.5 times as much: 1500 × 1.5 = 2250. UpgradeName.None costs
            // nothing.
            Assert.Equal(1500, upgrades.GetUpgradeCost(UpgradeName.Turbo, 1, StarterCar));
            Assert.Equal(4000, upgrades.GetUpgradeCost(UpgradeName.Turbo, 2, StarterCar));
            Assert.Equal(2250, upgrades.GetUpgradeCost(UpgradeName.Turbo, 1, 2));
            Assert.Equal(0, upgrades.GetUpgradeCost(UpgradeName.None, 1, StarterCar));
        }

        [Fact]
        public void CarLeftDeliveringIsDeliveredWhenDeliveryStarts()
        {
            StartCore();
            var timeTracker = DependencyInjector.Resolve<TimeTracker>();
            var cars = DependencyInjector.Resolve<SaveDataProxy>().Get<PlayerCarsSaveData>();
            // A delivery timer for car 2 is left running with 600 seconds. The key is the car id
            // followed by "CarDeliv".
            timeTracker.SetupTimer("2CarDeliv", 600);
            var delivery = new CarDelivery();

            Assert.False(delivery.IsCarDelivering(2));
            // -1 means car 2 has no delivery timer. A new CarDelivery has finished the delivery at
            // once: the car is bought and its notification is pending.
            Assert.Equal(-1f, delivery.GetDeliveryTimer(2));
            Assert.True(cars.IsCarPurchased(2));
            Assert.Equal(2, delivery.GetLastPendingDeliveryNotification());
        }
    }
}
