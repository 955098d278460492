using System.Linq;
using DB.Meta;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RaceModes2Test : GameTest
    {
        // The cheat panel's start-stage panel: a chosen stage (chapter 1's drift) with a chosen car and level starts through the
        // screen stack; the Race scene loads, the drift race runs against its time limit to its end, and its results show.
        [Fact]
        public void StartStageCheatStartsTheChosenStageWithTheChosenCarAndTheRaceRunsToItsResults()
        {
            // The dropdowns pick chain 5000, order 4, its level file and car 2. The first "screen"
            // is taken 400 frames in, during the race, and the second 1500 frames later, at the
            // results.
            string output = PlayAfterIntro("click UITopGarageRowContext.OnCheatPanel", "frames 5", "click UICheatPanelContext.OnStartStageButton",
                "frames 5", "click metaChainDropdown 5000", "click metaStageOrderDropdown 4", "click levelXMLFileDropdown Stage 5000-4",
                "click carDropdown 2", "click UICheatStartStagePanelContext.OnStartRace", "frames 400", "screen", "frames 1500", "screen");

            Assert.Contains("> picked carDropdown 2 - ", output);
            string race = output.Substring(output.IndexOf("> called UICheatStartStagePanelContext.OnStartRace"));
            Assert.Contains("Stage_Type=Drift Stage_Name=Stage 5000-4", race);
            // These are the lines of the first screen dump after the start, which is taken while
            // the race runs.
            string[] running = race.Split('\n').SkipWhile(l => !l.StartsWith("> scene ")).TakeWhile(l => l.StartsWith("> ")).ToArray();
            // "01:" means the time limit shows over a minute while the race runs.
            Assert.Contains(running, l => l.Contains("/UIRaceWindowContext/countdownTimer/timerText: 01:"));
            Assert.Contains(LastScreen(output), l => l.StartsWith("> screen UIRaceResultsDetailed "));
            Assert.Contains("[RACE] stage:500004 result:Lose", race); // driven straight: no drift points
        }
    }
}

namespace Tests
{
    public class RaceModes2RulesTest : CoreTest
    {
        static DB.Meta.StageMetaMivatro Stage(int chainId, int order)
        {
            return DI.DependencyInjector.Resolve<DB.BaseModel>().Get<DB.Meta.StageMetaMivatro>(s => s.raceChainId == chainId && s.order == order);
        }

        // Drift: the points rank the finish (below bronze is no rank), and only the score of the last successful rank wins.
        [Fact]
        public void DriftPointsRankTheFinishAndTheSuccessScoreIsTheLastSuccessfulRanks()
        {
            StartCore();
            DB.Meta.StageMetaMivatro drift = Stage(5000, 4);

            // Bronze starts at 1000, silver at 2000 and gold at 3000, ranked 3, 2 and 1. 999 falls
            // below bronze and gets -1.
            Assert.Equal(new[] { -1, 3, 2, 1 }, new[] { 999f, 1000f, 2000f, 3000f }.Select(p => drift.GetFinishRankForDriftPoints(p)).ToArray());
            // The maximum score is the one for the last successful rank, taken from the global
            // parameters.
            Assert.Equal(drift.driftScoreSetup.GetScoreByRank(DB.Globals.GlobalParams.instance.general.raceMaxSuccessPosition), drift.driftScoreSetup.GetMaxScore());
        }

        // Time limits: a more-time booster made active for the race adds its seconds to the stage's limit; a finish past the limit has no rank.
        [Fact]
        public void MoreTimeBoosterAddsItsSecondsToTheTimeLimit()
        {
            // The booster needs these managers in the scene to be selected and switched to active.
            StartCore(k => { Example.Scenes.Add<BoostersManager>(k); Example.Scenes.Add<Custom.ChapterManager>(k); Example.Scenes.Add<DifficultyCompensatorProxy>(k); });
            DB.Meta.StageMetaMivatro points = Stage(1001, 3);
            var boosters = DI.DependencyInjector.Resolve<BoostersManager>();
            int withoutBooster = points.GetStageExtraTime(1, RaceType.Race);

            // Selecting alone does not make the booster count; switching the selection to active
            // does, as at a race's start.
            boosters.SelectBooster(DI.DependencyInjector.Resolve<DB.BaseModel>().Get<DB.Meta.BoosterMetaMivatro>(b => b.type == DB.Enums.BoosterType.MoreTime), true);
            boosters.SwitchSelectedBoostersToActive();

            // The more-time booster adds 10 seconds.
            Assert.Equal(withoutBooster + 10, points.GetStageExtraTime(1, RaceType.Race));
            points.raceTimeSetup.SetExtraTime(points.GetStageExtraTime(1, RaceType.Race));
            // A finish exactly on the limit still takes rank 1; one second past it has no rank.
            Assert.Equal(1, points.GetFinishRankForTime(points.raceTimeSetup.GetTime()));
            Assert.Equal(-1, points.GetFinishRankForTime(points.raceTimeSetup.GetTime() + 1));
        }

        // Drag: a touch before the lights go green is a false start (the car does not start then), reported once; a second touch is ignored.
        [Fact]
        public void DragTouchBeforeTheLightsIsAFalseStartAndASecondTouchIsIgnored()
        {
            StartCore();
            // With the cars not started, a touch falls before the lights.
            RaceGameCtx.isCarsStarted = false;
            var drag = new Races.DragRace(null, null);
            // The race is built with nulls, so its private countdown and starting result are set
            // through reflection.
            Field(drag, "m_raceCountDown", new Gameplay.Race.RaceCountDown(Races.DragRace.MAX_STEPS, 1f));
            // The result starts out as Slow, so a reported False can only come from the touch.
            Field(drag, "m_resultRaceStartingInfo", new Races.RaceStartingInfo { type = Gameplay.Race.RaceCountDownResultType.Slow });
            var results = new System.Collections.Generic.List<Races.RaceStartingInfo>();
            drag.RaceStartingResultEvent += results.Add;

            drag.TouchBegan();
            drag.TouchBegan();

            Races.RaceStartingInfo result = Assert.Single(results);
            Assert.Equal(Gameplay.Race.RaceCountDownResultType.False, result.type);
            Assert.False(result.playerCarStarted);
            // A false start's time is reported as minus the countdown's step count.
            Assert.Equal(-Races.DragRace.MAX_STEPS, result.time);
        }

        // Points: a race point passed by beyond its miss distance is missed (the race fails on it), unless a skip booster covers it:
        // then it counts as touched; a point once decided is not reported again.
        [Fact]
        public void RacePointPassedByIsMissedUnlessTheSkipBoosterCoversIt()
        {
            StartCore();
            Example.Scenes.Register();
            RacePoint missed = RacePointAt(300f), skipped = RacePointAt(300f);
            int touches = 0;
            skipped.RacePointTouchEvent += () => touches++;

            // The point at 300 has a miss distance of 20. At 320 it is not yet missed; at 321 it
            // is.
            Assert.False(missed.CheckIfMissed(320f, 20f, false));
            Assert.True(missed.CheckIfMissed(321f, 20f, false));
            // With the skip booster the point is decided here too, but it counts as touched, not
            // missed.
            Assert.True(skipped.CheckIfMissed(321f, 20f, true));

            Assert.True(missed.isMissed);
            // Once decided, a point is not reported again, however far the car goes.
            Assert.False(missed.CheckIfMissed(400f, 20f, false));
            Assert.True(skipped.isTouched && !skipped.isMissed);
            Assert.Equal(1, touches);
        }

        static RacePoint RacePointAt(float distance)
        {
            var point = Object.Instantiate((GameObject)Resources.Load("Race/RacePoint")).GetComponent<RacePoint>();
            point.Setup(new DB.Meta.SmallSerializables.RacePointLocation { distance = distance });
            return point;
        }

        static void Field(object owner, string name, object value)
        {
            // GetField returns null for a name that does not exist, and SetValue then throws a
            // NullReferenceException, so a renamed field fails here.
            owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(owner, value);
        }
    }
}
