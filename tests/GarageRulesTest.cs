using DB.Meta;
using DI;
using DynamicModels;
using DynamicModels.Details;
using SaveData;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The garage's rules through the game's own services, with the start run in this process (the car owned at the start: id 1).
    public class GarageRulesTest : EngineTest
    {
        private const int StarterCar = 1;

        private static UpgradeService StartInGarage()
        {
            Example.Launch.StartGame();
            Engine.RunFrames(30);
            States.Change<GarageGUIState>();
            Engine.RunFrames(30);
            return DependencyInjector.Resolve<UpgradeService>();
        }

        [Fact]
        public void UpgradeGoesFromLockedToInstalledWithAMechanicAndRaisesTheRating()
        {
            try
            {
                UpgradeService upgrades = StartInGarage();
                var timeTracker = DependencyInjector.Resolve<TimeTracker>();
                var selection = DynamicModelManager.Get<CarSelection>();
                var specs = new CarSpecs();
                Assert.True(selection.GetCurrentCarSpecs(ref specs));
                float powerBefore = specs.horsePower;
                int ratingBefore = upgrades.GetOveralCarRating(StarterCar);

                Assert.Equal(CarUpgradeState.Unlocked, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
                Assert.Equal(CarUpgradeState.Locked, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 2));

                upgrades.GetMechanicsUsageInfo(out int freeBefore, out _);
                Assert.True(upgrades.SetUpgradeState(StarterCar, UpgradeName.Turbo, 1, CarUpgradeState.InProcess, 60f));
                Assert.Equal(CarUpgradeState.InProcess, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
                upgrades.GetMechanicsUsageInfo(out int freeDuring, out _);
                Assert.Equal(freeBefore - 1, freeDuring);
                string timer = "C1_U" + (int)UpgradeName.Turbo + "_L1_Upgr";
                Assert.InRange(timeTracker.GetTimeLeft(timer), 59, 60);

                // its setup time passes (the tracker counts real time): back in the garage it is done, then installed
                timeTracker.ShiftTimerStart(timer, -60);
                upgrades.Link(States.State<GarageGUIState>().contextOwner);
                Assert.Equal(CarUpgradeState.Processed, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
                Assert.True(upgrades.SetUpgradeState(StarterCar, UpgradeName.Turbo, 1, CarUpgradeState.Installed));

                Assert.Equal(CarUpgradeState.Installed, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 1));
                Assert.Equal(CarUpgradeState.Unlocked, upgrades.GetUpgradeState(StarterCar, UpgradeName.Turbo, 2));
                Assert.Equal(ratingBefore + 3, upgrades.GetOveralCarRating(StarterCar));
                Assert.True(selection.GetCurrentCarSpecs(ref specs));
                Assert.True(specs.horsePower > powerBefore);
            }
            finally
            {
                GameServer.Server.Stop();
            }
        }

        [Fact]
        public void UpgradeCostFollowsTheLevelAndTheCarsMultiplier()
        {
            try
            {
                UpgradeService upgrades = StartInGarage();

                Assert.Equal(1500, upgrades.GetUpgradeCost(UpgradeName.Turbo, 1, StarterCar));
                Assert.Equal(4000, upgrades.GetUpgradeCost(UpgradeName.Turbo, 2, StarterCar));
                Assert.Equal(2250, upgrades.GetUpgradeCost(UpgradeName.Turbo, 1, 2));
                Assert.Equal(0, upgrades.GetUpgradeCost(UpgradeName.None, 1, StarterCar));
            }
            finally
            {
                GameServer.Server.Stop();
            }
        }

        [Fact]
        public void CarLeftDeliveringIsDeliveredWhenDeliveryStarts()
        {
            try
            {
                StartInGarage();
                var timeTracker = DependencyInjector.Resolve<TimeTracker>();
                var cars = DependencyInjector.Resolve<SaveDataProxy>().Get<PlayerCarsSaveData>();
                timeTracker.SetupTimer("2CarDeliv", 600);
                var delivery = new CarDelivery();

                Assert.False(delivery.IsCarDelivering(2));
                Assert.Equal(-1f, delivery.GetDeliveryTimer(2));
                Assert.True(cars.IsCarPurchased(2));
                Assert.Equal(2, delivery.GetLastPendingDeliveryNotification());
            }
            finally
            {
                GameServer.Server.Stop();
            }
        }
    }
}
