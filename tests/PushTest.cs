/*
 * Tests the local notifications scheduled when the application pauses and dropped when it resumes.
 * StartWithPushes starts the core with the fuel, notification, ads, purchase and push managers.
 * Each test pauses through Engine.ApplicationPause and reads the notification Manager's scheduled
 * list, looking notes up by id through Scheduled. One test drains fuel and starts an upgrade
 * before pausing; the other pauses with a full tank.
 */
using System.Linq;
using Ads;
using DI;
using UnityEngine;
using UTNotifications;
using Xunit;

namespace Tests
{
    // The local notes the game schedules when it goes to the background (PushNotificationsManager and its notes) and drops
    // when it comes back.
    public class PushTest : CoreTest
    {
        /// <summary>
        /// Registers the managers the push manager is started alongside; IAPManager also gets a
        /// PurchaseService added to its object. Returns the resolved instance, or the scene's
        /// instance when resolving gives null.
        /// </summary>
        private static PushNotificationsManager StartWithPushes()
        {
            StartCore(k =>
            {
                Example.Scenes.Add<FuelService>(k);
                Example.Scenes.Add<GameNotifyManager>(k);
                Example.Scenes.Add<AdsManager>(k);
                Example.Scenes.Add<IAPManager>(k, m => m.gameObject.AddComponent<PurchaseService>());
                Example.Scenes.Add<PushNotificationsManager>(k);
            });
            return DependencyInjector.Resolve<PushNotificationsManager>() ?? Object.FindObjectOfType<PushNotificationsManager>();
        }

        /// <summary>
        /// Gives null when no scheduled notification has the id, so tests can assert that a note is
        /// absent.
        /// </summary>
        private static Manager.Notification Scheduled(int id)
        {
            return Manager.Instance.scheduledNotifications.FirstOrDefault(n => n.id == id);
        }

        [Fact]
        public void PauseSchedulesRefuelWhenFuelIsFullAgainAndResumeDropsAll()
        {
            StartWithPushes();
            var fuel = DependencyInjector.Resolve<FuelService>();
            // Spending two units leaves the tank below full, which the refuel note needs.
            fuel.ChangeFuel(-2);
            Assert.False(fuel.isFuelFull);
            // the starter car's turbo upgrade is under way: its note names the upgrade, its level and the car
            Assert.True(DependencyInjector.Resolve<UpgradeService>().SetUpgradeState(1, DB.Meta.UpgradeName.Turbo, 1, CarUpgradeState.InProcess, 60f));

            Engine.ApplicationPause(true);

            Manager.Notification upgrade = Scheduled(PushNotificationIds.MakeCarUpgradeId(1, DB.Meta.UpgradeName.Turbo, 1));
            string car = DependencyInjector.Resolve<DB.BaseModel>().GetById<DB.Meta.PlayerCarMetaMivatro>(1).name;
            Assert.Equal("Upgrade message: " + UpgradeUtils.GetUpgradeName(DB.Meta.UpgradeName.Turbo) + " 1, " + car, upgrade.text);

            Manager.Notification refuel = Scheduled(PushNotificationIds.REFUEL);
            Assert.NotNull(refuel);
            // The refuel note fires when the fuel would be full again; the one-second slack covers
            // the cast to whole seconds.
            Assert.InRange(refuel.triggerInSeconds, (int)fuel.remainingTimeToRestoreFuelToMax - 1, (int)fuel.remainingTimeToRestoreFuelToMax + 1);
            Assert.True(refuel.triggerInSeconds > 0);
            Assert.Equal(PushNotificationContent.refuelMessage, refuel.text);
            Assert.Contains(Manager.Instance.scheduledNotifications, n => n.text == "#push_comeback_1d" && n.triggerInSeconds == 86400);

            // Resuming clears every scheduled note, the upgrade and comeback notes included.
            Engine.ApplicationPause(false);
            Assert.Empty(Manager.Instance.scheduledNotifications);
        }

        [Fact]
        public void FullFuelSchedulesNoRefuel()
        {
            StartWithPushes();
            Assert.True(DependencyInjector.Resolve<FuelService>().isFuelFull);

            Engine.ApplicationPause(true);

            Assert.Null(Scheduled(PushNotificationIds.REFUEL));
            Assert.NotEmpty(Manager.Instance.scheduledNotifications);
        }
    }
}
