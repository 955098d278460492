/*
 * Two test classes check what a game launch hands to outside services. The first drives the game
 * through scripted commands (`Play`, `PlayAfterIntro`) and searches the captured output text for
 * the analytics lines, the notifications scheduled on quitting and the fields of a sent bug
 * report. The second writes a changed copy of one database table into a content folder. It has the
 * test server serve that folder from the first scene on, launches, and then checks the request log
 * and the value the resolved model holds.
 */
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
            // Only the text after the last cancel belongs to leaving, so the one-day (86400 s)
            // schedule is tied to the quit and not to anything logged earlier.
            int quit = output.LastIndexOf("[UTNotifications] CancelAllNotifications");
            // `LastIndexOf` gives -1 when the line is absent, and `Substring(-1)` would throw
            // instead of failing this check plainly.
            Assert.True(quit >= 0);
            Assert.Contains("ScheduleNotification #1 in 86400s", output.Substring(quit));
        }

        [Fact]
        public void ABugReportFromTheSettingsIsSentWithTheProgressAndThanked()
        {
            // Opens settings, then the bug report, fills and submits it; the closing "screen"
            // command dumps the screen that `LastScreen` reads.
            string output = PlayAfterIntro("click UITopGarageRowContext.OnSettingsButton", "frames 5", "click UISettingsMenuContext.OnBugreportClick",
                "frames 10", "type summary Map freezes", "type email player@example.com", "click UIBugReportContext.OnSubmit", "frames 5", "screen");

            Assert.Contains("[BugReporting] sent report: ", output);
            Assert.Contains("[BugReporting]   field ProgressEssence = Level:1", output);
            Assert.Contains("[BugReporting]   dimension ReportSource = Android.Common", output);
            // The thanks must be on the last screen, in the modal window's message label, found by
            // the end of its path.
            Assert.Contains(LastScreen(output), l => l.EndsWith("/UIModalWindowContext/messageLabel: Vip thanks"));
        }
    }
}

namespace Tests
{
    // The CDN's Database content reaches the game: a table that the server serves changed is the table the game reads.
    public class CdnDatabaseTest : EngineTest
    {
        [Fact]
        public void ATableChangedInTheServedDatabaseTakesEffect()
        {
            string content = System.IO.Path.Combine(dataPath, "content");
            string tables = System.IO.Path.Combine(content, "DB", "Tables");
            System.IO.Directory.CreateDirectory(tables);
            // The table is read from the game's own Resources, so only the cost edit differs from
            // what the game would read anyway.
            string table = System.IO.File.ReadAllText(System.IO.Path.Combine(UnityEngine.Resources.Root, "DB", "Tables", "FreeRaceMetaZalviRel.json"));
            // Only text written exactly as `"costValue": 0,` changes; the check on record 1 needs
            // its cost written that way.
            System.IO.File.WriteAllText(System.IO.Path.Combine(tables, "FreeRaceMetaZalviRel.json"), table.Replace("\"costValue\": 0,", "\"costValue\": 777,"));
            // the server serves the changed content from the first scene on (the start points it at its own Resources)
            System.Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> served = (scene, mode) =>
            {
                // The server restarts on the content folder only when the first scene loads,
                // replacing what the start pointed it at.
                if (scene.name == Example.Scenes.First) GameServer.Server.Start(content);
            };
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += served;
            try
            {
                Example.Launch.StartGame();
            }
            finally
            {
                // Unhooked even when the launch throws, so later scene loads in other tests do not
                // restart the server on this folder.
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= served;
                // Restarts the server on its default content for the tests that follow.
                GameServer.Server.Start();
            }

            Assert.Contains(GameServer.Server.GetRequests(), r => r.ToString() == "GET /cdn/Database/files/FreeRaceMetaZalviRel.json -> 200");
            // 777 read back from the resolved model shows the served table, not the built-in one,
            // was loaded.
            Assert.Equal(777, DI.DependencyInjector.Resolve<DB.BaseModel>().GetById<DB.Meta.FreeRaceMetaMivatro>(1).costValue);
        }
    }
}
