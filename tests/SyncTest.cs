using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using DI;
using SaveData;
using SocialPlatforms;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The progress between the device and the game's server: the persistent core with SocialManager and SyncManager signs the
    // local player in to the server stand-in, sends the progress and meets a different server progress.
    public class SyncTest : CoreTest
    {
        private const string PLAYER = GooglePlayGames.PlayGamesPlatform.LOCAL_PLAYER_ID;

        public SyncTest()
        {
            // a race left by an earlier test would hold the sign-in back, and a protocol configured by an earlier launch
            // would name a server that has stopped
            RaceGameCtx.Destroy();
            // The protocol singleton is cleared through reflection so the next GetProtocol builds
            // one with the paths set below.
            typeof(SocialProtocol.Protocol).GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            string server = GameServer.Server.Start();
            // Reset empties the states and requests left by earlier tests, so the null checks and
            // request counts below start from nothing.
            GameServer.Server.Reset();
            SocialProtocol.Protocol.CONFIG_PATHES = new[] { server };
            SocialProtocol.Protocol.CHECK_CONNECTION_PATH = server + "/";
        }

        // A state whose screens' owner the navigation history knows, as the game's states have.
        private class PlainState : BaseGameState
        {
        }

        // A launch on this device: the core, the protocol, the sign-in; returns when the sync manager has decided.
        private static SyncManager Launch()
        {
            StartCore(k =>
            {
                Example.Scenes.Add<SocialManager>(k);
                Example.Scenes.Add<SyncManager>(k);
                Example.Scenes.Add<GameNotifyManager>(k);
                Example.Scenes.Add<NavigationHistoryManager>(k);
                var states = new GameObject("States");
                states.transform.SetParent(k.transform, false);
                Example.Scenes.Add<PlainState>(states);
                states.AddComponent<States>();
            });
            var sync = DependencyInjector.Resolve<SyncManager>();
            // The wait ends once the manager leaves Offline; the tests then expect AutoSync or
            // Conflict.
            Until(() => sync.currentSyncState != SyncManager.SyncState.Offline);
            return sync;
        }

        /// <summary>
        /// At most 1000 rounds of one frame and a 5 ms sleep, which is at least 5 s. The sleep lets
        /// the server's replies arrive between frames. done is checked once more after the loop, so
        /// a last-round success still passes.
        /// </summary>
        private static void Until(Func<bool> done)
        {
            for (int i = 0; i < 1000 && !done(); i++)
            {
                Engine.Frame();
                Thread.Sleep(5);
            }
            Assert.True(done(), "timed out");
        }

        // Another device (a fresh local progress) signing in to the same account.
        private void NewDevice()
        {
            Engine.Reset();
            // A separate data path gives the second device empty saved data, while the server
            // keeps what it stored.
            System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath + "-2");
        }

        private static int Experience(string userState)
        {
            // The stored state is read with the sync manager's own extraction, so its xp is
            // counted as the game counts it.
            return SyncManager.ExtractEssence(userState).xp;
        }

        [Fact]
        public void ProgressIsSentToTheServerAndReadBack()
        {
            SyncManager sync = Launch();
            Assert.Equal(SyncManager.SyncState.AutoSync, sync.currentSyncState);
            // Added after the decision, these 120 xp reach the server only through the send below.
            DependencyInjector.Resolve<PlayerManager>().AddExperience(120);

            bool? sent = null;
            sync.SendLocalDataToServer(() => sent = true, () => sent = false);
            Until(() => sent != null);

            Assert.True(sent);
            Assert.Equal(120, Experience(GameServer.Server.GetUserState("google", PLAYER)));
            string token = DependencyInjector.Resolve<SaveDataProxy>().Get<UserProfileSaveData>().hwLoginToken;
            string readBack = null;
            // The error message also fills readBack, so a failed request ends the wait and then
            // fails the Contains check.
            SocialProtocol.Protocol.GetProtocol().GetSaveDataFromServer(token, www => readBack = www.text, e => readBack = e.Message);
            Until(() => readBack != null);
            Assert.Contains("SaveDataGetResponse", readBack);
            Assert.Equal(120, sync.GetLocalProgress().xp);
        }

        // The daemon sends the progress on its own, once it has changed, at the end of its period (the server's, 60 s), not before.
        [Fact]
        public void DaemonSendsChangedProgressAfterItsPeriod()
        {
            SyncManager sync = Launch();
            // The launch's own sync may already have posted, so only posts after this count are
            // compared.
            int posts = GameServer.Server.GetRequests().Count(r => r.path == "/userstate");

            Engine.RunFrames(2000);
            Thread.Sleep(200);
            // Without any change, 2000 frames bring no new post.
            Assert.Equal(posts, GameServer.Server.GetRequests().Count(r => r.path == "/userstate"));

            DependencyInjector.Resolve<PlayerManager>().AddExperience(75);
            Engine.RunFrames(30);
            Thread.Sleep(200);
            // Thirty frames after the change is within the period, so the server still holds no
            // state for the account.
            Assert.Null(GameServer.Server.GetUserState("google", PLAYER));
            Engine.RunFrames(2000);
            // The next 2000 frames pass the period; Until then waits for the post to land.
            Until(() => GameServer.Server.GetUserState("google", PLAYER) != null);
            Assert.Equal(75, Experience(GameServer.Server.GetUserState("google", PLAYER)));
        }

        // A fresh device meets an account with more progress: a conflict, not an overwrite.
        [Fact]
        public void LessLocalProgressThanTheServersIsAConflict()
        {
            SyncManager sync = Launch();
            DependencyInjector.Resolve<PlayerManager>().AddExperience(300);
            bool? sent = null;
            sync.SendLocalDataToServer(() => sent = true, () => sent = false);
            Until(() => sent != null);

            NewDevice();
            sync = Launch();

            Assert.Equal(SyncManager.SyncState.Conflict, sync.currentSyncState);
            Assert.Equal(300, sync.GetConflictProgress().xp);
            Assert.Equal(0, sync.GetLocalProgress().xp);
            Assert.Equal(300, Experience(GameServer.Server.GetUserState("google", PLAYER)));
        }

        // A device whose local progress meets more progress on the server; the choice modal opens in the state's screens.
        private SyncManager ConflictOnNewDevice(int serverExperience, out ContextOwner owner)
        {
            SyncManager sync = Launch();
            DependencyInjector.Resolve<PlayerManager>().AddExperience(serverExperience);
            bool? sent = null;
            sync.SendLocalDataToServer(() => sent = true, () => sent = false);
            Until(() => sent != null);

            NewDevice();
            sync = Launch();
            Assert.Equal(SyncManager.SyncState.Conflict, sync.currentSyncState);
            owner = DependencyInjector.Resolve<NavigationHistoryManager>().contextOwner;
            // Opens the choice modal in the state's screens; one frame lets it show.
            sync.StartSyncProcess(owner);
            Engine.Frame();
            return sync;
        }

        // Choosing the server's progress replaces the local one, which is then sent back (the same account: a plain userstate post).
        [Fact]
        public void ChoosingTheServerProgressTakesItAndResolves()
        {
            ContextOwner owner;
            SyncManager sync = ConflictOnNewDevice(300, out owner);
            // the server's side of the comparison shows its numbers
            UISyncProgressPanel server = owner.Get<UISyncSelectProgressModalPanel>().serverProgressPanel;
            ProgressEssence conflict = sync.GetConflictProgress();
            Assert.Equal("Sync compare level: " + conflict.level, server.level.text);
            Assert.Equal("Sync compare cars: " + conflict.cars, server.carsCount.text);
            Assert.Equal("Sync compare ratings: " + conflict.carsRaiting, server.carsRaiting.text);

            owner.Get<UISyncSelectProgressModalPanel>().OnSelectServerProfile();
            Until(() => sync.currentSyncState == SyncManager.SyncState.AutoSync);

            Assert.Equal(300, sync.GetLocalProgress().xp);
            Assert.Equal(300, DependencyInjector.Resolve<PlayerManager>().GetCurrentExperience());
            // The same account is kept, so the last request is a plain userstate post, not an
            // authenticate/resolve.
            Assert.Equal("POST /userstate -> 200", GameServer.Server.GetRequests().Last().ToString());
            Assert.Equal(300, Experience(GameServer.Server.GetUserState("google", PLAYER)));
        }

        // Choosing the lesser local progress asks first; confirmed, the local progress overwrites the server's.
        [Fact]
        public void ChoosingTheLesserLocalProgressAsksThenOverwritesTheServer()
        {
            ContextOwner owner;
            SyncManager sync = ConflictOnNewDevice(300, out owner);
            owner.Get<UISyncSelectProgressModalPanel>().OnSelectLocalProfile();
            Engine.Frame();
            // Choosing the lesser side only opens the warning; the conflict stands until it is
            // confirmed.
            Assert.Equal(SyncManager.SyncState.Conflict, sync.currentSyncState);

            UIModalWindowContext warning = owner.Get<UIModalWindowContext>();
            // The text is compared through LocDB, so the check holds whatever the localization
            // says.
            Assert.Contains(warning.GetComponentsInChildren<TMPro.TMP_Text>(true), t => t.text == LocDB.Get("#ui_sync_bad_progress_selected"));
            warning.OnOkButton();
            Until(() => sync.currentSyncState == SyncManager.SyncState.AutoSync);

            Assert.Equal(0, sync.GetLocalProgress().xp);
            // Confirmed, the local 0 xp replaces the server's 300.
            Assert.Equal(0, Experience(GameServer.Server.GetUserState("google", PLAYER)));
        }

        // Cancelling leaves both progresses as they are and the conflict standing.
        [Fact]
        public void CancellingLeavesTheConflict()
        {
            ContextOwner owner;
            SyncManager sync = ConflictOnNewDevice(300, out owner);
            owner.Get<UISyncSelectProgressModalPanel>().Back();
            // Thirty frames pass to show that nothing is sent after cancelling.
            Engine.RunFrames(30);

            Assert.Equal(SyncManager.SyncState.Conflict, sync.currentSyncState);
            Assert.Equal(0, sync.GetLocalProgress().xp);
            Assert.Equal(300, Experience(GameServer.Server.GetUserState("google", PLAYER)));
        }

        private static ContextOwner Owner()
        {
            return DependencyInjector.Resolve<NavigationHistoryManager>().contextOwner;
        }

        // The sync settings' Facebook button: the Facebook account joins the signed-in account, and the choice follows.
        [Fact]
        public void FacebookSignInJoinsTheAccount()
        {
            SyncManager sync = Launch();
            // the settings menu's sync button's badge asks for the sign-in until it is done
            GameObject badge = Example.Scenes.Add<UI.SmallComponents.SyncStateNotifier>(new GameObject("syncButton"), n => n.needFBLogin = true).notifier;
            Assert.True(badge.activeSelf);
            var settings = Owner().Push<UISettingsMenuSyncContext>();
            Engine.Frame();

            settings.OnFacebookAuthClick();
            Until(() => sync.IsFBLogged());
            // One more frame lets the badge see the sign-in.
            Engine.Frame();
            Assert.False(badge.activeSelf);

            Assert.Contains(GameServer.Server.GetRequests(), r => r.ToString() == "POST /authenticate/facebook -> 200");
            Assert.Equal(SocialNetworkType.Facebook, DependencyInjector.Resolve<SocialManager>().loggedInWith);
            Assert.Equal(SyncManager.SyncState.AutoSync, sync.currentSyncState);
            GameServer.Server.SetUserState("google", PLAYER, "shared");
            // Written under the Google id and read under the Facebook id: both ids name one
            // account on the server.
            Assert.Equal("shared", GameServer.Server.GetUserState("facebook", Facebook.Unity.FB.LOCAL_USER_ID));
        }

        // Facebook signs in to another account with more progress than this device's: the conflict names the other
        // account's progress, and taking it resolves the two accounts into one on the server.
        [Fact]
        public void FacebookAccountWithOtherProgressIsResolvedIntoOne()
        {
            SyncManager sync = Launch();
            DependencyInjector.Resolve<PlayerManager>().AddExperience(300);
            bool? sent = null;
            sync.SendLocalDataToServer(() => sent = true, () => sent = false);
            Until(() => sent != null);
            string facebookProgress = GameServer.Server.GetUserState("google", PLAYER);
            // The 300 xp state is moved to a Facebook account only; Reset leaves the Google
            // account empty for the new device.
            GameServer.Server.Reset();
            GameServer.Server.SetUserState("facebook", Facebook.Unity.FB.LOCAL_USER_ID, facebookProgress);

            NewDevice();
            sync = Launch();
            DependencyInjector.Resolve<PlayerManager>().AddExperience(50);
            sent = null;
            sync.SendLocalDataToServer(() => sent = true, () => sent = false);
            // The Google account now holds 50 xp and the Facebook account holds 300.
            Until(() => sent != null);
            Owner().Push<UISettingsMenuSyncContext>().OnFacebookAuthClick();
            Until(() => sync.IsFBLogged());
            Engine.Frame();

            Assert.Equal(SyncManager.SyncState.Conflict, sync.currentSyncState);
            Assert.Equal(300, sync.GetConflictProgress().xp);
            Owner().Get<UISyncSelectProgressModalPanel>().OnSelectServerProfile();
            Until(() => sync.currentSyncState == SyncManager.SyncState.AutoSync);

            Assert.Equal(300, sync.GetLocalProgress().xp);
            Assert.Equal("POST /authenticate/resolve -> 200", GameServer.Server.GetRequests().Last().ToString());
            // After the resolve, the Google account holds the Facebook account's 300.
            Assert.Equal(300, Experience(GameServer.Server.GetUserState("google", PLAYER)));
        }

        // A sync that fails offers a bug report; the player fills it in and it is sent, with the sync as its source.
        [Fact]
        public void FailedSyncSendsABugReportFromItsModal()
        {
            SyncManager sync = Launch();
            new GameObject("BugReporting").AddComponent<BugReportingManager>();
            Engine.Frame();
            // The sent-report list outlives a test, so only reports added after this count.
            int sent = Unity.Cloud.BugReporting.Plugin.UnityBugReportingClient.sentReports.Count;
            // With the server stopped, the forced save fails and opens the error modal. The
            // restart in finally keeps a timeout from leaving the server down for later tests.
            GameServer.Server.Stop();
            try
            {
                sync.ForceSaveProgressToServer(Owner());
                Until(() => Owner().Get<UIModalWindowContext>() != null && Owner().Get<UIModalWindowContext>().GetComponentsInChildren<TMPro.TMP_Text>(true).Any(t => t.text == LocDB.Get("#something_went_wrong_message")));
            }
            finally
            {
                GameServer.Server.Start();
            }

            Owner().Get<UIModalWindowContext>().OnBugReportClick();
            Until(() => Owner().Get<UIBugReportContext>() != null);
            var form = Owner().Get<UIBugReportContext>();
            form.summary.text = "Sync fails";
            form.email.text = "player@example.com";
            form.description.text = "The progress does not upload.";
            form.OnSubmit();
            Engine.Frame();

            var reports = Unity.Cloud.BugReporting.Plugin.UnityBugReportingClient.sentReports;
            Assert.Equal(sent + 1, reports.Count);
            Assert.Contains(reports.Last().Dimensions, d => d.Name == "ReportSource" && d.Value.EndsWith(".Sync"));
            Assert.Contains(reports.Last().Fields, f => f.Name == "ProgressEssence");
            Assert.Contains(reports.Last().Fields, f => f.Name == "Email" && f.Value == "player@example.com");
        }

        // The sync's decisions rest on the progress essence: a local progress that grew from the server's in xp, level, cars and
        // rating (coins and gold may fall) is sent without asking; the choice modal asks to confirm a choice less than the other.
        [Fact]
        public void ProgressEssenceGrowsLinearlyOnlyIfNoneOfItsCountsFellAndIsLessOnlyIfTheOtherLeadsSomewhere()
        {
            // With spent, gold falls from 50 to 0 and money from 9000 to 100, while xp rises from
            // 300 to 350 and the rest holds: still linear growth. With fewerCars, cars fall from 2
            // to 1 while xp and level lead: not linear.
            var server = new ProgressEssence { level = 3, xp = 300, gold = 50, money = 9000, cars = 2, carsRaiting = 80, vipLevel = 1 };
            var spent = new ProgressEssence { level = 3, xp = 350, gold = 0, money = 100, cars = 2, carsRaiting = 80, vipLevel = 1 };
            var fewerCars = new ProgressEssence { level = 4, xp = 500, gold = 50, money = 9000, cars = 1, carsRaiting = 80, vipLevel = 1 };
            var same = new ProgressEssence { level = 3, xp = 300, gold = 50, money = 9000, cars = 2, carsRaiting = 80, vipLevel = 1 };

            Assert.True(spent.IsLinearGrowFrom(server));
            Assert.False(fewerCars.IsLinearGrowFrom(server));
            Assert.True(same == server);
            Assert.False(same < server);
            // Rating 80 and 2 cars tie, so xp decides: 300 is less than 350.
            Assert.True(server < spent);
            Assert.False(spent < server);
            // ranked by rating, then cars, xp, level and VIP level: fewer cars is less though its xp leads
            Assert.True(server > fewerCars && !(fewerCars > server));
            Assert.True(fewerCars < server && !(server < fewerCars));
        }
    }
}
