using Xunit;

namespace Tests
{
    public class EconomyStartTest : GameTest
    {
        // The gold button of the top row opens the shop on its hard-currency tab.
        [Fact]
        public void GoldButtonOpensTheShop()
        {
            string output = Play("frames 30", "click UITopGarageRowContext.OnGoldButton", "frames 5", "screen");

            Assert.Contains("category=Shop action=Shop_Enter", output);
            Assert.Contains(LastScreen(output), l => l.StartsWith("> screen UIShopContext "));
        }
    }
}
