/*
 * Tests GameStoryManager's hint queuing through GameNotifyManager's event queue. HintQueued finds
 * queued GameEvent_GameStoryHint events by their ToString text. SelectStage looks up a stage meta
 * row by chain id and order, then raises StageSelectedEvent with that row wrapped. The first test
 * drives the open condition by selecting stages; the second queues a hint through the cheat
 * panel's tester.
 */
using DB.Meta;
using DI;
using UI.Helpers.Wrappers;
using Xunit;

namespace Tests
{
    // Story hints on the persistent core: a hint is queued when its open condition holds (GameStoryHintMetaDatabase row 2,
    // "first_stage_selected": the stage 5000_1 is selected), and not for another stage.
    public class TutorStoryHintTest : CoreTest
    {
        private static bool HintQueued(string name)
        {
            // The trailing comma stops a longer hint name that starts with the same text from
            // matching.
            return GameNotifyManager.instance.ContansEvent<GameEvent_GameStoryHint>(e => e.ToString().Contains("name: " + name + ","));
        }

        private static void SelectStage(int raceChainId, int order)
        {
            // The row is picked by chain and order, e.g. (5000, 1) for the stage the hint waits
            // on.
            StageMetaMivatro stage = DependencyInjector.Resolve<DB.BaseModel>().QueryAll<StageMetaMivatro>()
                .Find(s => s.raceChainId == raceChainId && s.order == order);
            GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.StageSelectedEvent>.Raise(
                new Utils.CustomEvents.StageSelectedEvent { stageMeta = new StageMetaWrapper(stage) });
        }

        [Fact]
        public void StageSelectedHintOpensOnlyForItsStage()
        {
            StartCore(keepAlive =>
            {
                Example.Scenes.Add<GameNotifyManager>(keepAlive);
                Example.Scenes.Add<GameStoryManager>(keepAlive);
            });
            // Nothing is queued before any selection, so the later true comes only from selecting
            // the stage.
            Assert.False(HintQueued("first_stage_selected"));

            // Order 2 of chain 5000 is another stage of the same chain, so it does not meet the
            // condition.
            SelectStage(5000, 2);
            Assert.False(HintQueued("first_stage_selected"));

            SelectStage(5000, 1);
            Assert.True(HintQueued("first_stage_selected"));
        }

        // The cheat panel's story hint tester queues the chosen hint, whatever its open condition.
        [Fact]
        public void TheCheatPanelsHintTesterQueuesTheChosenHint()
        {
            StartCore(keepAlive =>
            {
                Example.Scenes.Add<GameNotifyManager>(keepAlive);
                Example.Scenes.Add<GameStoryManager>(keepAlive);
                // Unlike the first test, this core also has NavigationHistoryManager, and the
                // owner's object is built with a RectTransform for the cheat screens pushed onto
                // it.
                Example.Scenes.Add<NavigationHistoryManager>(keepAlive);
            });
            var owner = new UnityEngine.GameObject("UI", typeof(UnityEngine.RectTransform)).AddComponent<ContextOwner>();
            owner.Push<UICheatPanelContext>().OnStoryHintsTesterButton();
            var tester = owner.Get<UICheatStoryHintsTesterContext>();
            // Selects the option whose text is the hint name; FindIndex gives -1 when no option
            // matches.
            tester.hintsDropdown.value = tester.hintsDropdown.options.FindIndex(o => o.text == "first_stage_selected");
            tester.OnTestStoryHint();
            // The hint is not yet queued right after the tester call; it shows up only after one
            // engine frame.
            Assert.False(HintQueued("first_stage_selected"));

            UnityEngine.Engine.Frame();
            Assert.True(HintQueued("first_stage_selected"));
        }
    }
}
