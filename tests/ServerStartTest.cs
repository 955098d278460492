using Xunit;

namespace Tests
{
    // What the start hands to the outside services at a launch: the analytics events and the local notes on leaving.
    public class ServerStartTest : GameTest
    {
        [Fact]
        public void LaunchLogsAnalyticsAndLeavingSchedulesComebackNotes()
        {
            string output = Play("frames 30");

            Assert.Contains("[Analytics] Game_Launch category=Game action=Launch", output);
            Assert.Contains("[Analytics] Game_ConfigServer category=Game action=ConfigServer", output);
            int quit = output.LastIndexOf("[UTNotifications] CancelAllNotifications");
            Assert.True(quit >= 0);
            Assert.Contains("ScheduleNotification #1 in 86400s", output.Substring(quit));
        }

        [Fact]
        public void ABugReportFromTheSettingsIsSentWithTheProgressAndThanked()
        {
            string output = PlayAfterIntro("click UITopGarageRowContext.OnSettingsButton", "frames 5", "click UISettingsMenuContext.OnBugreportClick",
                "frames 10", "type summary Map freezes", "type email player@example.com", "click UIBugReportContext.OnSubmit", "frames 5", "screen");

            Assert.Contains("[BugReporting] sent report: ", output);
            Assert.Contains("[BugReporting]   field ProgressEssence = Level:1", output);
            Assert.Contains("[BugReporting]   dimension ReportSource = Android.Common", output);
            Assert.Contains(LastScreen(output), l => l.EndsWith("/UIModalWindowContext/messageLabel: Vip thanks"));
        }
    }
}
