using System.Linq;
using Xunit;

namespace Tests
{
    public class StartTest : GameTest
    {
        [Fact]
        public void StartPassesFromTheCdnToTheWorldMap()
        {
            string output = Play("frames 30", "screen");

            Assert.Contains("> ready: scene Start", output);
            Assert.Contains("GET /cdn/Common/meta.json -> 200", output);
        }
    }
}
