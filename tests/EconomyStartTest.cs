using System.Linq;
using Xunit;

namespace Tests
{
    // The economy's jobs from the start: the shop opened from the top row's gold button, a tab chosen, a card's buy pressed.
    public class EconomyStartTest : GameTest
    {
        /// <summary>
        /// Prefixes of the printed text lines of the world map's shop, top row and modal window. An
        /// assertion finds a widget by one of these prefixes and checks its printed value at the
        /// end of the line.
        /// </summary>
        private const string Shop = "> text KEEP ALIVE/States/WorldMap/WorldMap UI/UIShopContext/";
        private const string TopRow = "> text KEEP ALIVE/States/WorldMap/WorldMap UI/UITopGarageRowContext/";
        private const string Modal = "> text KEEP ALIVE/States/WorldMap/WorldMap UI/UIModalWindowContext/";

        /// <summary>
        /// Opens the shop from the top row's gold button, picks the tab and presses buy on the
        /// first card of that type. A few frames pass between clicks so each window is up before
        /// the next click. The output ends with a single `screen`, so LastScreen shows the state
        /// after the buy.
        /// </summary>
        private string BuyOnTab(string tab, string card)
        {
            return PlayAfterIntro("frames 30", "click UITopGarageRowContext.OnGoldButton", "frames 5", "click UIShopContext.SelectContent " + tab,
                "frames 2", "click " + card + ".OnBuy", "frames 10", "screen");
        }

        [Fact]
        public void ShopOpensOnEachTabWithPrices()
        {
            string output = PlayAfterIntro("frames 30", "click UITopGarageRowContext.OnGoldButton", "frames 5", "screen",
                "click UIShopContext.SelectContent Soft", "frames 2", "screen");

            Assert.Contains("category=Shop action=Shop_Enter", output);
            // This checks the whole output, including the first `screen` taken before any tab is
            // chosen, so it sees the Hard tab's real-money prices. Raw output lines keep their
            // '\r', unlike LastScreen's, so it is trimmed here.
            Assert.Contains(output.Split('\n'), l => l.StartsWith(Shop + "HardContent/content/itemsContentainer/") && l.TrimEnd('\r').EndsWith("/realCostText: $0.99"));
            string[] screen = LastScreen(output);
            Assert.Contains(screen, l => l.StartsWith("> screen UIShopContext "));
            Assert.Contains(screen, l => l.StartsWith(Shop + "SoftContent/content/itemsContentainer/") && l.EndsWith("/goldCostText: 10"));
            // After switching tabs, the Hard tab's content is no longer printed.
            Assert.DoesNotContain(screen, l => l.StartsWith(Shop + "HardContent/content/"));
        }

        [Fact]
        public void GoldPurchaseWithTooLittleGoldIsRefused()
        {
            // A new player has 5 gold and the Soft card costs 10, so the buy is refused and
            // neither gold nor coins change.
            string[] screen = LastScreen(BuyOnTab("Soft", "ShopItemCard"));

            Assert.Contains(Modal + "messageLabel: Not enough money", screen);
            Assert.Contains(TopRow + "currentGoldText: 5", screen);
            Assert.Contains(TopRow + "currentCoinsText: 5,600", screen);
        }

        [Fact]
        public void RealMoneyPurchaseIsDeclinedByTheStore()
        {
            string output = BuyOnTab("Hard", "ShopItemCard");

            Assert.Contains("[Billing] com.racing.gold_pack_1: payment declined", output);
            // Only text from the last modal message onward is searched, so an earlier message
            // cannot match. With no modal message at all, LastIndexOf gives -1 and Substring
            // throws, which fails the test.
            Assert.Contains("Purchase failed: PaymentDeclined", output.Substring(output.LastIndexOf(Modal + "messageLabel")));
            Assert.Contains(TopRow + "currentGoldText: 5", LastScreen(output));
        }

        [Fact]
        public void RewardedAdGrantsFuel()
        {
            string output = BuyOnTab("Fuel", "ShopItemFuelCard");

            Assert.Contains("[Unity Ads] showing rewardedVideo", output);
            string[] screen = LastScreen(output);
            // Fuel shows above the tank's maximum of 10 because the ad's bonus is added beyond it.
            Assert.Contains(TopRow + "currentFuelText: 12/10", screen);
            Assert.Contains(Modal + "titleLabel: Done title", screen);
        }
    
        // The containers button of the world map lists the containers; one is bought for gold from its panel and opened: its
        // loot shows in the garage's inventory.
        [Fact]
        public void ContainersAreListedAndOneIsBoughtForGoldAndOpenedIntoTheInventory()
        {
            const string Panel = "> text KEEP ALIVE/States/WorldMap/WorldMap UI/UIContainersMenuContext/scroll/content/Panel container_1/";
            // Buys one container, opens it, and waits 300 frames for the opening. Two escapes lead
            // back to the map, then the garage's inventory is shown.
            string output = PlayAfterIntro("frames 30", "click UIMapContext.OnContainerButtonClick", "frames 5",
                "click UIContainerShortPanel.OnPressBuy 1", "frames 10", "screen", "click UIContainerShortPanel.OnOpenButton", "frames 10",
                "click UIContainerOpeningContext.BeginOpenButton", "frames 300", "key escape", "frames 30", "key escape", "frames 30",
                "click UIMapContext.OnGarageButton", "frames 30", "click UIBottomGarageRowContext.OnInventoryButton", "frames 30", "screen");

            Assert.Contains("> screen UIContainersMenuContext ", output);
            Assert.Contains(Panel + "containerName: #ui_container_1", output);
            Assert.Contains(Panel + "containerCount: x1", output);
            // This is checked in the whole output because the `screen` right after the buy is the
            // one that shows gold at 0.
            Assert.Contains(TopRow + "currentGoldText: 0", output);
            string[] screen = LastScreen(output);
            Assert.Contains(screen, l => l.StartsWith("> screen UIInventoryContext "));
            Assert.Contains(screen, l => l.EndsWith("/UIInventoryContext/itemsViewer/container/itemTemplate(Clone)/countBadge/countText: 1"));
        }
    
        // The VIP button shows the player's scores; a level's window shows its bonuses and score price, and without the
        // scores it is not sold.
        [Fact]
        public void VipLevelIsNotSoldWithoutScores()
        {
            const string Select = "> text KEEP ALIVE/States/WorldMap/WorldMap UI/UIVIPSelectWindowContext/";
            string[] screen = LastScreen(PlayAfterIntro("frames 30", "click UITopGarageRowContext.OnVIPButton", "frames 5",
                "click UIVIPInfoWindowContext.OnVIPCardClicked 0", "frames 5", "click UIVIPSelectWindowContext.TryBuyForScore", "frames 5", "screen"));

            // A new player has 0 scores against the price of 100, so the buy attempt never opens
            // the get window.
            Assert.Contains("> text KEEP ALIVE/States/WorldMap/WorldMap UI/UIVIPInfoWindowContext/vipScore: 0", screen);
            Assert.Contains(Select + "upgradeBonus: 10%", screen);
            Assert.Contains(Select + "vip30ScorePrice: 100", screen);
            Assert.DoesNotContain(screen, l => l.StartsWith("> screen UIVIPGetWindowContext "));
        }

        // The starter special offer opens for a new player: its banner shows on the world map (a second after it is reached)
        // with its car, time left and price; buying it is declined by the store.
        [Fact]
        public void SpecialOfferBannerShowsAndItsPurchaseIsDeclined()
        {
            const string Banner = "> text KEEP ALIVE/States/WorldMap/WorldMap UI/UISpecialOfferBannerContext/carCard/";
            string output = PlayAfterIntro("frames 30", "wait 2", "frames 30", "screen", "click UISpecialOfferBannerContext.OnClick", "frames 10");

            string[] screen = LastScreen(output);
            Assert.Contains(Banner + "carNameText: Muscle V8", screen);
            Assert.Contains(Banner + "realCostText: $2.99", screen);
            // Only the hours are checked because the minutes and seconds depend on how long the
            // run took.
            Assert.Contains(screen, l => l.StartsWith(Banner + "timerText: 23:"));
            Assert.Contains("[Billing] com.racing.special_car_3: payment declined", output);
        }

        // In the garage the seller offers a coins pack when an upgrade costs more coins than the player has (a second car, the one the garage opens on after the buy-car tutorial, and its paint bought).
        [Fact]
        public void SellerOffersCoinsWhenAnUpgradeCostsMore()
        {
            // Blue is the click target as the color card is printed. After the paint is bought,
            // the 2,000 coins left are fewer than the upgrade costs, so the seller offers 10,000
            // coins for 10 gold.
            const string Seller = "> text KEEP ALIVE/States/Garage/Garage UI/UISellerContext/softCard/", Blue = "colorCardTemplate [#1A4CE6]";
            string[] screen = LastScreen(PlayAfterIntro("frames 30", "click UIMapContext.OnGarageButton", "frames 30",
                "click UIBottomGarageRowContext.OnBuyCarButton", "frames 5", "click UIDeliveryPanelContext.OnConfirmButton", "frames 10",
                "click UIBottomGarageRowContext.OnCustomizationButton", "frames 10", "click UICarTunningPanelContext.OnButtonPaintClick", "frames 10",
                "click ColorCardTemplate.OnClick " + Blue, "frames 5", "click ColorCardTemplate.OnSetupAndBuyClick " + Blue, "frames 10",
                "click UIModalBuyForCashContext.OnOkButton", "frames 10", "key escape", "frames 10", "key escape", "frames 10",
                "click UIBottomGarageRowContext.OnUpgradesButton", "frames 60", "screen"));

            // The same top row is checked under the garage's UI instead of the world map's.
            Assert.Contains(TopRow.Replace("WorldMap/WorldMap", "Garage/Garage") + "currentCoinsText: 2,000", screen);
            Assert.Contains(Seller + "moneyText: 10,000", screen);
            Assert.Contains(Seller + "goldCostText: 10", screen);
        }
    }
}
