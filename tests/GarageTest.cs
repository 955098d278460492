using System.Linq;
using Xunit;

namespace Tests
{
    // The garage from the start: opened from the world map, the current car with its specs, the next car, buying.
    public class GarageTest : GameTest
    {
        // The garage opens on the car that the buy-car tutorial chose (the next one, for sale); the player's own car is the one before it.
        private static readonly string[] OpenGarage = { "frames 30", "click UIMapContext.OnGarageButton", "frames 30", "click UISelectCarContext.SelectPrevCar", "frames 10" };

        // The tile view slides in with a tile per car; a tapped tile (the first: the player's own car) chooses its car and leaves
        // the view, the back key leaves it too; the garage shows the car and its specs.
        [Fact]
        public void TileViewChoosesTheCarShownWithItsSpecs()
        {
            // The first "screen" is taken while the tile view is open. The tile click closes it;
            // the view is then reopened and left with escape before the last "screen".
            string output = PlayAfterIntro("frames 30", "click UIMapContext.OnGarageButton", "frames 30", "click btnCarTiles", "frames 30", "screen",
                "click UI.Templates.CarTileCard.OnClick", "frames 30", "click btnCarTiles", "frames 30", "key escape", "frames 30", "screen");

            // This is checked against the whole output, because the tile view appears only in the
            // first screen dump.
            Assert.Contains("/UIGarageCarTilesContext/scrollViewContents/carChoiceTemplate(Clone)/carInfo/carNameText: Muscle V8", output);
            string[] screen = LastScreen(output);
            Assert.DoesNotContain(screen, l => l.StartsWith("> screen UIGarageCarTilesContext "));
            Assert.Contains(screen, l => l.StartsWith("> screen UISelectCarContext "));
            Assert.Contains(screen, l => l.EndsWith("/carInfoSetter/carNameText: Hatch GT"));
            // 40, 151 mph and 190 horsepower are the starter car's values in this data.
            Assert.Contains(screen, l => l.EndsWith("/carInfoSetter/ratingText: 40"));
            Assert.Contains(screen, l => l.EndsWith("/UICarSpecsPanelContext/maxSpeedText: 151 Set speed unit mph"));
            Assert.Contains(screen, l => l.EndsWith("/UICarSpecsPanelContext/powerText: 190 Horsepower"));
        }

        [Fact]
        public void NextCarIsBoughtForCoins()
        {
            // One SelectNextCar from the player's own car goes back to the car for sale. The first
            // "screen" shows the buy panel and the second shows the garage after the confirmation.
            string output = PlayAfterIntro(OpenGarage.Concat(new[] { "click UISelectCarContext.SelectNextCar", "click UIBottomGarageRowContext.OnBuyCarButton",
                "frames 5", "screen", "click UIDeliveryPanelContext.OnConfirmButton", "frames 10", "screen" }).ToArray());

            // The cost shows on the buy panel's dump, so it is looked for in the whole output.
            Assert.Contains("/UIDeliveryPanelContext/modalBuyCost: 3,000", output);
            string[] screen = LastScreen(output);
            Assert.Contains(screen, l => l.EndsWith("/carInfoSetter/carNameText: Coupe RS"));
            // 2,600 is what is left of 5,600 coins after paying 3,000.
            Assert.Contains(screen, l => l.EndsWith("/currentCoinsText: 2,600"));
            // Confirming closes the delivery panel.
            Assert.DoesNotContain(screen, l => l.StartsWith("> screen UIDeliveryPanelContext "));
        }

        [Fact]
        public void BuyingWithTooLittleGoldIsRefused()
        {
            // Two SelectNextCar steps go past the car for sale to one that costs 150 gold. With 5
            // gold the confirmation sends the player to the shop and the gold stays at 5.
            string output = PlayAfterIntro(OpenGarage.Concat(new[] { "click UISelectCarContext.SelectNextCar", "click UISelectCarContext.SelectNextCar",
                "click UIBottomGarageRowContext.OnBuyCarButton", "frames 5", "click UIDeliveryPanelContext.OnConfirmButton", "frames 10", "screen" }).ToArray());

            string[] screen = LastScreen(output);
            Assert.Contains(screen, l => l.EndsWith("/carInfoSetter/carNameText: Muscle V8"));
            Assert.Contains(screen, l => l.EndsWith("/currentGoldText: 5"));
            Assert.Contains(screen, l => l.EndsWith("/deliveryButton/costPanel/costText: 150"));
            Assert.Contains(screen, l => l.StartsWith("> screen UIShopContext "));
        }

        // An upgrade card shows its price and setup time. The first upgrade is started with the mechanic; while it is busy a
        // second opens the no-free-mechanics panel, which lists the busy one; the first is set up in its time (real seconds
        // pass) and installed, raising the rating; a second (the next type's) is skipped for gold at once, a third by an ad.
        // Left with the first tab selected, the upgrades reopen on their list.
        [Fact]
        public void UpgradesAreSetUpInTheirTimeOrSkippedForGoldOrAnAd()
        {
            // "wait 6" lets real seconds pass beyond the 5-second setup time, and the frames after
            // it let the garage see that the time is up.
            string output = PlayAfterIntro(OpenGarage.Concat(new[] { "click UIBottomGarageRowContext.OnUpgradesButton", "frames 10", "screen",
                "click UpgradeStatePanel.OnBuyClick", "frames 10", "screen", "click UICarUpgradeTypeListPanel.Select 1", "frames 10",
                "click UpgradeStatePanel.OnBuyClick", "frames 10", "screen", "key escape", "frames 10", "click UICarUpgradeTypeListPanel.Select 0",
                "wait 6", "frames 60", "click UpgradeStatePanel.OnInstallClick", "frames 10",
                "click UICarUpgradeTypeListPanel.Select 1", "frames 10", "click UpgradeStatePanel.OnBuyClick", "frames 10",
                "click UpgradeSkipPanel.OnSkipWithGoldButton", "frames 30", "click UpgradeStatePanel.OnInstallClick", "frames 10",
                "click UICarUpgradeTypeListPanel.Select 2", "frames 10", "click UpgradeStatePanel.OnBuyClick", "frames 10",
                "click UpgradeSkipPanel.OnSkipWithADButton", "frames 30", "click UpgradeStatePanel.OnInstallClick", "frames 10",
                "click UICarUpgradeTypeListPanel.Select 0", "frames 10", "key escape", "frames 30", "screen",
                "click UIBottomGarageRowContext.OnUpgradesButton", "frames 10", "screen" }).ToArray());

            Assert.Contains("/upgradeStatePanel/stateBuy/costText: 1,500", output);
            Assert.Contains("/upgradeStatePanel/stateBuy/setupTimeText: 00:00:05", output);
            // Only "00:00:0" is matched, since the exact second left depends on timing.
            Assert.Contains("/upgradeStatePanel/stateInProcess/timer: 00:00:0", output);
            Assert.Contains("/UINoFreeMechanicsPanelContext/itemsPanel/upgradeItem/categoryText: #car_part_turbo_name", output);
            // Each installed upgrade logs the car's levels, so these three lines follow the three
            // installs.
            Assert.Contains("Turbo_Level=1/5 ECU_Level=0/5", output);
            Assert.Contains("Turbo_Level=1/5 ECU_Level=1/5 Piston_Level=0/5", output);
            Assert.Contains("Turbo_Level=1/5 ECU_Level=1/5 Piston_Level=1/5", output);
            // This is the last screen before the upgrades are reopened, so it shows the garage
            // just after they were left.
            string[] garage = LastScreen(output.Substring(0, output.LastIndexOf("> called UIBottomGarageRowContext.OnUpgradesButton")));
            // 40 at the start, 9 more after the three installs.
            Assert.Contains(garage, l => l.EndsWith("/carInfoSetter/ratingText: 49"));
            Assert.Contains(garage, l => l.EndsWith("/currentCoinsText: 1,100"));
            // 5 gold at the start; one was spent on the gold skip.
            Assert.Contains(garage, l => l.EndsWith("/currentGoldText: 4"));
            string[] upgrades = LastScreen(output);
            // Because the first tab was selected on leaving, the upgrades reopen on the turbo's
            // details.
            Assert.Contains(upgrades, l => l.StartsWith("> screen UICarUpgradeDetailsPanel "));
            Assert.Contains(upgrades, l => l.EndsWith("/UICarUpgradeDetailsPanel/categoryLocText: #car_part_turbo_name"));
        }

        // A colour card (its name holds spaces) is chosen, bought for coins and painted on; at the next visit it is still on the
        // car: chosen again, it is not sold again.
        [Fact]
        public void ColourIsBoughtAndPaintedAndStaysOnTheCar()
        {
            // The click line is split on spaces, so the card's name reaches Click as several words
            // after the method.
            const string Blue = "colorCardTemplate [#1A4CE6]";
            string[] paint = { "click UIBottomGarageRowContext.OnCustomizationButton", "frames 10", "click UICarTunningPanelContext.OnButtonPaintClick", "frames 10",
                "click ColorCardTemplate.OnClick " + Blue, "frames 5" };
            // The three escapes leave the customization screens and the garage for the world map.
            // The garage is then opened again and the same colour card is chosen.
            string output = PlayAfterIntro(OpenGarage.Concat(paint).Concat(new[] { "click ColorCardTemplate.OnSetupAndBuyClick " + Blue, "frames 10", "screen",
                "click UIModalBuyForCashContext.OnOkButton", "frames 10", "screen", "key escape", "frames 10", "key escape", "frames 10", "key escape", "frames 30",
                "click UIMapContext.OnGarageButton", "frames 30" }).Concat(paint).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("/UIModalBuyForCashContext/costText: 500", output);
            Assert.Contains("/" + Blue + "/colorBuyPrice: 500", output);
            // 5,600 coins less the 500 paid.
            Assert.Contains("/currentCoinsText: 5,100", output);
            string[] screen = LastScreen(output);
            Assert.Contains(screen, l => l.EndsWith("/carInfoSetter/carNameText: Hatch GT"));
            // On the second visit the price is empty because the colour is owned.
            Assert.Contains(screen, l => l.EndsWith("/" + Blue + "/colorBuyPrice: "));
            // Choosing the colour again takes no coins.
            Assert.Contains(screen, l => l.EndsWith("/currentCoinsText: 5,100"));
        }

        // The mechanics workshop, opened from the world map while an upgrade is set up, shows the three mechanics and the busy
        // one's time; once the time has passed, go-to-install leads to the upgrade, which is installed. A second upgrade is
        // sped up from the workshop (skipped for gold) and installed the same way.
        [Fact]
        public void WorkshopCountsDownItsMechanicSpeedsUpAndLeadsToTheInstall()
        {
            // This buys the selected upgrade, leaves the upgrades and the garage with two escapes,
            // and opens the mechanics workshop from the top row.
            string[] toWorkshop = { "click UpgradeStatePanel.OnBuyClick", "frames 10", "key escape", "frames 10", "key escape", "frames 30",
                "click UITopGarageRowContext.OnMechanicsButton", "frames 10" };
            string[] install = { "click UIMechanicPanel.OnClickGotoInstall", "frames 30", "click UpgradeStatePanel.OnInstallClick", "frames 10" };
            // The second round selects the next upgrade type before buying, so the ECU is the one
            // that goes to the workshop.
            string output = PlayAfterIntro(OpenGarage.Concat(new[] { "click UIBottomGarageRowContext.OnUpgradesButton", "frames 10" }).Concat(toWorkshop)
                .Concat(new[] { "screen", "wait 6", "frames 60" }).Concat(install).Concat(new[] { "click UICarUpgradeTypeListPanel.Select 1", "frames 10" })
                .Concat(toWorkshop).Concat(new[] { "click UIMechanicPanel.OnClickSpeedupUpgrade", "frames 10", "screen", "click UpgradeSkipPanel.OnSkipWithGoldButton", "frames 30" })
                .Concat(install).ToArray());

            const string Workshop = "/UIMechanicsWorkshopContext/Mechanic_#mechanic_";
            // The busy mechanic's timer shows under 10 seconds; the exact second depends on
            // timing.
            Assert.Contains(Workshop + "1_1/timerText: 00:00:0", output);
            Assert.Contains(Workshop + "2_2/description: Mechanic vip description", output);
            Assert.Contains(Workshop + "3_3/description: Mechanic in app description", output);
            Assert.Contains("Turbo_Level=1/5 ECU_Level=0/5", output);
            Assert.Contains("/UIUpgradeSkipModal/upgradeSkipPanel/timer: 00:00:0", output);
            Assert.Contains("Turbo_Level=1/5 ECU_Level=1/5", output);
        }
    }
}
