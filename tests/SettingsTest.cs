using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The settings and cheat buttons on the garage row, driven by the game's commands after the
    /// intro; each "frames 5" gives a click's screen time to open before the next click or screen
    /// dump.
    /// </summary>
    public class SettingsTest : GameTest
    {
        [Fact]
        public void SettingsButtonOpensTheMenuAndItsPagesAndTheControlsLayoutEditor()
        {
            // Escape leaves the sound and display page for the menu, so the controls click that
            // follows finds the menu's button.
            string output = PlayAfterIntro("frames 5", "click UITopGarageRowContext.OnSettingsButton", "frames 5", "screen",
                "click UISettingsMenuContext.OnSoundAndDisplayClick", "frames 5", "screen", "key escape", "frames 5",
                "click UISettingsMenuContext.OnControlsClick", "frames 5", "click UISettingsMenuControlsContext.OnEditLayoutClick", "frames 5", "screen");

            Assert.Contains("> called UITopGarageRowContext.OnSettingsButton", output);
            Assert.Contains("/UISettingsMenuContext/versionText: 1.0.0", output);
            Assert.Contains("[QUALITY]", output);
            Assert.Contains("> screen UISettingsMenuSoundAndDisplayContext ", output);
            Assert.Contains(LastScreen(output), l => l.StartsWith("> screen UISettingsMenuFlexControlsContext "));
            // A line starting with "at UISettingsMenuFlexControlsContext" would come from a stack
            // trace, so the layout editor opened without throwing.
            Assert.DoesNotContain("at UISettingsMenuFlexControlsContext", output);
        }

        // Its stage-lock toggle opens the locked stages: the boss stage's point goes on to the car choice.
        [Fact]
        public void CheatButtonOpensTheCheatPanelWhoseStageLockToggleOpensALockedStage()
        {
            // The toggle is clicked before the panel closes; the campaign is then reached through
            // the garage and back, and the boss point is clicked there.
            string output = PlayAfterIntro("frames 5", "click UITopGarageRowContext.OnCheatPanel", "frames 5", "screen", "click ignoreStageLock", "key escape",
                "frames 5", "click UIMapContext.OnGarageButton", "frames 30", "click UITopGarageRowContext.OnBackButtonClick", "frames 10",
                "click UIMapContext.OnCampaignButton", "frames 10", "click UI.SmallComponents.UIRacePoint.OnClick m_bossPointTemplate(Clone)", "frames 10", "screen");

            // Screens(output)[0] is the first dump, taken while the cheat panel was open.
            Assert.Contains(Screens(output)[0], l => l.StartsWith("> screen UICheatPanelContext "));
            Assert.Contains(LastScreen(output), l => l.StartsWith("> screen UIRaceCarSelectionPanelContext "));
        }

        // The sync page syncs and signs in with Facebook; the server keeps the account's progress, so another device signing in to
        // the same account (its first launch) is offered it and, choosing it, takes it (with its Facebook sign-in).
        [Fact]
        public void TheSyncPageSyncsAndSignsInWithFacebookAndANewDeviceTakesTheServersProgress()
        {
            // The same steps open the sync page on both devices; the second run appends them once
            // more to dump the page after the choice.
            string[] syncPage = { "frames 5", "click UITopGarageRowContext.OnSettingsButton", "frames 5", "click UISettingsMenuContext.OnSyncClick", "frames 5", "screen" };
            const string FacebookName = "/UISettingsMenuSyncContext/fbPanel/fbName: Local Player";
            string output = PlayAfterIntro(syncPage.Concat(new[] { "click UISettingsMenuSyncContext.OnFacebookAuthClick", "frames 60", "screen",
                "click UIModalWindowContext.OnOkButton", "frames 5", "click UISettingsMenuSyncContext.OnSynchronizeClick", "frames 30" }).ToArray());

            Assert.Contains(Screens(output)[0], l => l.StartsWith("> screen UISettingsMenuSyncContext "));
            Assert.Contains("[GameServer] POST /authenticate/facebook -> 200", output);
            Assert.Contains(LastScreen(output), l => l.EndsWith(FacebookName));
            // Only the output after the synchronize call is searched, so a post from the launch's
            // own sync does not count. If the call is missing, IndexOf gives -1 and Substring
            // throws instead of failing the assertion.
            Assert.Contains("[GameServer] POST /userstate -> 200", output.Substring(output.IndexOf("> called UISettingsMenuSyncContext.OnSynchronizeClick")));

            NewDevice();
            output = PlayAfterIntro(syncPage.Concat(new[] { "click UISettingsMenuSyncContext.OnSynchronizeClick", "frames 30", "screen",
                "click UISyncSelectProgressModalPanel.OnSelectServerProfile", "frames 60", "click UIModalWindowContext.OnOkButton" }).Concat(syncPage).ToArray());

            // The dumps in order: the sync page before any sign-in, the choice modal, and the sync
            // page after taking the server's progress.
            string[][] screens = Screens(output);
            Assert.DoesNotContain(screens[0], l => l.EndsWith(FacebookName));
            Assert.Contains(screens[1], l => l.StartsWith("> screen UISyncSelectProgressModalPanel "));
            // The server's side shows the 25 XP kept from the first device.
            Assert.Contains(screens[1], l => l.EndsWith("/serverProgressPanel/xp: 25 XP"));
            Assert.Contains(screens[2], l => l.EndsWith(FacebookName));
        }

        /// <summary>
        /// Splits the output into screen dumps. Each dump starts at a "&gt; scene " line and runs
        /// while lines start with "&gt; ". The '\r' is trimmed so CRLF output matches too. With no
        /// dump the result is empty, and indexing it throws.
        /// </summary>
        private static string[][] Screens(string output)
        {
            string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            return lines.Select((l, i) => (l, i)).Where(x => x.l.StartsWith("> scene ")).Select(x => lines.Skip(x.i).TakeWhile(l => l.StartsWith("> ")).ToArray()).ToArray();
        }

        [Fact]
        public void ResetAllAsksFirstAndQuitsOnYes()
        {
            string output = PlayAfterIntro("frames 5", "click UITopGarageRowContext.OnSettingsButton", "frames 5",
                "click UISettingsMenuContext.OnResetClick", "frames 5", "screen", "click UIModalWindowContext.OnOkButton", "frames 5", "screen");

            // Whole lines are compared, so the trailing '\r' must go.
            string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            Assert.Contains("> text KEEP ALIVE/States/WorldMap/WorldMap UI/UIModalWindowContext/messageLabel: Really reset", lines);
            // IndexOf gives -1 when the call is absent, and the check rejects that.
            int ok = System.Array.IndexOf(lines, "> called UIModalWindowContext.OnOkButton");
            Assert.True(ok > 0);
            // The screen command after OK prints no "> scene " line, which is how the quit shows
            // here.
            Assert.DoesNotContain(lines.Skip(ok), l => l.StartsWith("> scene "));
        }
    }
}
