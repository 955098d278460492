/*
 * Tests TutorialHelper's skip rules and FSM start against save data alone. StartTutorials resets
 * the static current FSM by reflection and builds the core with MovieState, States and
 * TutorialHelper. It then records the name of each FSM started through TutorialStartEvent and
 * returns the save proxy. Each test sets ShownTutorialsSaveData or RestartWithTutorialSaveData
 * through that proxy, then calls StartFSM. It compares StartFSM's result, IsSkipTutorials, the
 * type of the current FSM and the recorded start order.
 */
using System.Reflection;
using DI;
using SaveData;
using Tutors;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The tutorials' rules on the persistent core (no screens): when they are skipped, and where which tutorial FSMs the root starts.
    public class TutorRulesTest : CoreTest
    {
        /// <summary>
        /// Names from TutorialStartEvent, in the order they were raised; xUnit makes a new test
        /// instance for each test, so each test gets its own list.
        /// </summary>
        private readonly System.Collections.Generic.List<string> m_started = new System.Collections.Generic.List<string>();

        private SaveDataProxy StartTutorials()
        {
            // the current tutorial FSM is a static of the launch: a new launch starts without one
            typeof(BasicTutorsFSM).GetField("s_currentFSM", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new EmptyTutorFSM());
            // MovieState and States go on a child "States" object under keepAlive, while
            // TutorialHelper goes on keepAlive itself.
            StartCore(keepAlive =>
            {
                var states = new GameObject("States");
                states.transform.SetParent(keepAlive.transform, false);
                Example.Scenes.Add<MovieState>(states);
                states.AddComponent<States>();
                Example.Scenes.Add<TutorialHelper>(keepAlive);
            });
            // The handler is added after StartCore, so only FSMs started by the test's own
            // StartFSM calls are recorded.
            GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.TutorialStartEvent>.EventHappened += e => m_started.Add(e.name);
            return DependencyInjector.Resolve<SaveDataProxy>();
        }

        [Fact]
        public void NewPlayerIsNotSkippedAndTheRootFsmStartsTheIntroStageTutorial()
        {
            var saves = StartTutorials();

            // For a new player StartFSM returns true, and the root FSM then starts the intro stage
            // tutorial, so two names are recorded in that order.
            Assert.True(TutorialHelper.StartFSM());

            Assert.False(TutorialHelper.IsSkipTutorials());
            Assert.IsType<TutorialsRootFSM>(TutorialHelper.GetFSM());
            Assert.Equal(new[] { "TutorialsRootFSM", "IntroStageTutorFSM" }, m_started);
            Assert.False(TutorialHelper.IsSkipTutorialsOrKeyCompleted(TutorialKeys.TutorialStage));
            Assert.False(saves.Get<ShownTutorialsSaveData>().IsTutorialShown(TutorialKeys.TutorialStage));
        }

        [Fact]
        public void AfterTheTutorialStageTheRootFsmStartsNoStageTutorial()
        {
            var saves = StartTutorials();
            // With only TutorialStage shown, the root still starts but starts no stage tutorial.
            // The completion check goes key by key, so FirstStage still counts as not done.
            saves.Get<ShownTutorialsSaveData>().SetTutorialShown((int)TutorialKeys.TutorialStage);

            Assert.True(TutorialHelper.StartFSM());

            Assert.IsType<TutorialsRootFSM>(TutorialHelper.GetFSM());
            Assert.Equal(new[] { "TutorialsRootFSM" }, m_started);
            Assert.True(TutorialHelper.IsSkipTutorialsOrKeyCompleted(TutorialKeys.TutorialStage));
            Assert.False(TutorialHelper.IsSkipTutorialsOrKeyCompleted(TutorialKeys.FirstStage));
        }

        [Fact]
        public void AllTutorialsShownSkipsThemAndStartsNoFsm()
        {
            var saves = StartTutorials();
            var shown = saves.Get<ShownTutorialsSaveData>();
            // With every TutorialKeys value marked shown, StartFSM returns false, the current FSM
            // stays the EmptyTutorFSM set by the reset, and no start event is raised.
            foreach (TutorialKeys key in System.Enum.GetValues(typeof(TutorialKeys)))
                shown.SetTutorialShown((int)key);

            Assert.False(TutorialHelper.StartFSM());

            Assert.True(TutorialHelper.IsSkipTutorials());
            Assert.IsType<EmptyTutorFSM>(TutorialHelper.GetFSM());
            Assert.True(TutorialHelper.IsSkipTutorialsOrKeyCompleted(TutorialKeys.MeetPolice));
            Assert.Empty(m_started);
        }

        [Fact]
        public void APlayerPastTheFirstLaunchSkipsUnlessUpgradesWereShownWithoutInventoryOrVip()
        {
            var saves = StartTutorials();
            // Clearing restart-with-tutorial alone makes StartFSM return false. The calls below
            // then read the save data again each time: Upgrades shown gives true, adding Inventory
            // still gives true, and adding VIP gives false again.
            saves.Get<RestartWithTutorialSaveData>().SetShouldRestartWithTutorial(false);

            Assert.False(TutorialHelper.StartFSM());
            Assert.True(TutorialHelper.IsSkipTutorials());
            Assert.True(TutorialHelper.IsSkipTutorialsOrKeyCompleted(TutorialKeys.TutorialStage));

            var shown = saves.Get<ShownTutorialsSaveData>();
            shown.SetTutorialShown((int)TutorialKeys.Upgrades);
            Assert.True(TutorialHelper.StartFSM());
            Assert.False(TutorialHelper.IsSkipTutorials());

            shown.SetTutorialShown((int)TutorialKeys.Inventory);
            Assert.True(TutorialHelper.StartFSM());
            Assert.False(TutorialHelper.IsSkipTutorials());

            shown.SetTutorialShown((int)TutorialKeys.VIP);
            Assert.False(TutorialHelper.StartFSM());
            Assert.True(TutorialHelper.IsSkipTutorials());
        }

        [Fact]
        public void IdleModeSkipsTutorials()
        {
            StartTutorials();
            Assert.True(TutorialHelper.StartFSM());

            // Idle mode after a started root FSM turns skipping on and replaces the current FSM
            // with an EmptyTutorFSM.
            TutorialHelper.SetIdleMode();

            Assert.True(TutorialHelper.IsSkipTutorials());
            Assert.IsType<EmptyTutorFSM>(TutorialHelper.GetFSM());
        }
    }
}
