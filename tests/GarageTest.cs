using System.Linq;
using Xunit;

namespace Tests
{
    // The garage from the start: opened from the world map, the current car with its specs, the next car, buying.
    public class GarageTest : GameTest
    {
        private static readonly string[] OpenGarage = { "frames 30", "click UIMapContext.OnGarageButton", "frames 30" };

        [Fact]
        public void OpensWithTheCurrentCarAndItsSpecs()
        {
            string[] screen = LastScreen(PlayAfterIntro(OpenGarage.Concat(new[] { "screen" }).ToArray()));

            Assert.Contains(screen, l => l.StartsWith("> screen UISelectCarContext "));
            Assert.Contains(screen, l => l.EndsWith("/carInfoSetter/carNameText: Hatch GT"));
            Assert.Contains(screen, l => l.EndsWith("/carInfoSetter/ratingText: 40"));
            Assert.Contains(screen, l => l.Contains("/UICarSpecsPanelContext/maxSpeedText: 1"));
        }

        [Fact]
        public void NextCarIsBoughtForCoins()
        {
            string output = PlayAfterIntro(OpenGarage.Concat(new[] { "click UISelectCarContext.SelectNextCar", "click UIBottomGarageRowContext.OnBuyCarButton",
                "frames 5", "screen", "click UIDeliveryPanelContext.OnConfirmButton", "frames 10", "screen" }).ToArray());

            Assert.Contains("/UIDeliveryPanelContext/modalBuyCost: 3,000", output);
            string[] screen = LastScreen(output);
            Assert.Contains(screen, l => l.EndsWith("/carInfoSetter/carNameText: Coupe RS"));
            Assert.Contains(screen, l => l.EndsWith("/currentCoinsText: 2,600"));
            Assert.DoesNotContain(screen, l => l.StartsWith("> screen UIDeliveryPanelContext "));
        }

        [Fact]
        public void BuyingWithTooLittleGoldIsRefused()
        {
            string output = PlayAfterIntro(OpenGarage.Concat(new[] { "click UISelectCarContext.SelectNextCar", "click UISelectCarContext.SelectNextCar",
                "click UIBottomGarageRowContext.OnBuyCarButton", "frames 5", "click UIDeliveryPanelContext.OnConfirmButton", "frames 10", "screen" }).ToArray());

            string[] screen = LastScreen(output);
            Assert.Contains(screen, l => l.EndsWith("/carInfoSetter/carNameText: Muscle V8"));
            Assert.Contains(screen, l => l.EndsWith("/currentGoldText: 5"));
            Assert.Contains(screen, l => l.EndsWith("/deliveryButton/costPanel/costText: 150"));
            Assert.Contains(screen, l => l.StartsWith("> screen UIShopContext "));
        }
    }
}
