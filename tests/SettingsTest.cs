using System.Linq;
using Xunit;

namespace Tests
{
    public class SettingsTest : GameTest
    {
        [Fact]
        public void SettingsButtonOpensTheMenuAndItsPagesAndTheControlsLayoutEditor()
        {
            string output = PlayAfterIntro("frames 5", "click UITopGarageRowContext.OnSettingsButton", "frames 5", "screen",
                "click UISettingsMenuContext.OnSoundAndDisplayClick", "frames 5", "screen", "key escape", "frames 5",
                "click UISettingsMenuContext.OnControlsClick", "frames 5", "click UISettingsMenuControlsContext.OnEditLayoutClick", "frames 5", "screen");

            Assert.Contains("> called UITopGarageRowContext.OnSettingsButton", output);
            Assert.Contains("/UISettingsMenuContext/versionText: 1.0.0", output);
            Assert.Contains("[QUALITY]", output);
            Assert.Contains("> screen UISettingsMenuSoundAndDisplayContext ", output);
            Assert.Contains(LastScreen(output), l => l.StartsWith("> screen UISettingsMenuFlexControlsContext "));
            Assert.DoesNotContain("at UISettingsMenuFlexControlsContext", output);
        }

        [Fact]
        public void CheatButtonOpensTheCheatPanel()
        {
            string output = PlayAfterIntro("frames 5", "click UITopGarageRowContext.OnCheatPanel", "frames 5", "screen");

            Assert.Contains(LastScreen(output), l => l.StartsWith("> screen UICheatPanelContext "));
        }

        [Fact]
        public void ResetAllAsksFirstAndQuitsOnYes()
        {
            string output = PlayAfterIntro("frames 5", "click UITopGarageRowContext.OnSettingsButton", "frames 5",
                "click UISettingsMenuContext.OnResetClick", "frames 5", "screen", "click UIModalWindowContext.OnOkButton", "frames 5", "screen");

            string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            Assert.Contains("> text KEEP ALIVE/States/WorldMap/WorldMap UI/UIModalWindowContext/messageLabel: Really reset", lines);
            int ok = System.Array.IndexOf(lines, "> called UIModalWindowContext.OnOkButton");
            Assert.True(ok > 0);
            Assert.DoesNotContain(lines.Skip(ok), l => l.StartsWith("> scene "));
        }
    }
}
