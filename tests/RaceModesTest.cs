using System;
using System.IO;
using System.Linq;
using DB;
using DB.Meta;
using DI;
using DynamicModels;
using DynamicModels.Data;
using SaveData;
using UnityEngine;
using Utils.CustomEvents;
using Xunit;

namespace Tests
{
    // One launch in this process (the start, Example.Launch.StartGame, with the server stand-in) played past the intro race
    // to the world map; the mode and economy tests then play from there, one after another, as one player.
    public sealed class GameLaunch : IDisposable
    {
        private readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

        public GameLaunch()
        {
            System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_dataPath);
            Engine.Reset();
            EngineTest.ForgetEventSubscribers();
            Example.Launch.StartGame();
            Input(Lines.IntroRaceLines);
        }

        // The user's input lines, as the start reads them.
        public static void Input(params string[] lines)
        {
            foreach (string[] words in lines.Select(l => l.Split(' ')))
            {
                switch (words[0])
                {
                    case "frames": Engine.RunFrames(int.Parse(words[1])); break;
                    case "key": Engine.PressKey(words[1]); Engine.Frame(); break;
                    case "click": Example.Launch.Click(words.Skip(1).ToArray()); break;
                    case "press": Example.Launch.Press(words[1], true); break;
                    case "release": Example.Launch.Press(words[1], false); break;
                    case "tilt": UnityEngine.Input.acceleration = new Vector3(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), 0f, 0f); break;
                }
            }
        }

        private abstract class Lines : GameTest
        {
            public static string[] IntroRaceLines => IntroRace;
        }

        public void Dispose()
        {
            Engine.Reset();
            if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
        }
    }

    // From the start: a story stage raced with the in-game menu's pause and resume, its results and rewards, the world map.
    public class RaceModesStartTest : GameTest
    {
        private const string RaceUI = "> text KEEP ALIVE/States/Race/Race UI/";

        private static string[] Screen(string output, int index)
        {
            string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            int start = lines.Select((l, i) => (l, i)).Where(x => x.l.StartsWith("> scene ")).ElementAt(index).i;
            return lines.Skip(start + 1).TakeWhile(l => l.StartsWith("> screen ") || l.StartsWith("> text ")).ToArray();
        }

        [Fact]
        public void AStoryStageIsRacedWithPauseAndResumeToItsResultsAndTheWorldMap()
        {
            string output = PlayAfterIntro("frames 30", "click UIMapContext.OnGarageButton", "frames 30", "click UITopGarageRowContext.OnBackButtonClick",
                "frames 10", "click UIMapContext.OnCampaignButton", "frames 10", "click UI.SmallComponents.UIRacePoint.OnClick", "frames 10",
                "click SmallComponents.CarChoiceCards.RaceCarChoiceCard.OnClick", "frames 10", "click startRaceButton", "frames 300",
                "click UIRaceWindowContext.OnClickPauseButton", "frames 30", "screen", "key escape", "frames 5", "screen", "frames 90", "screen",
                "frames 1450", "screen", "click UIRaceResultsDetailed.OnTapToContinue", "frames 100", "screen");

            string[] paused = Screen(output, 0);
            Assert.Contains(paused, l => l.StartsWith("> screen UIInGameMenuWindowContext "));
            Assert.DoesNotContain(paused, l => l.StartsWith("> screen UIRaceWindowContext "));
            string[] counting = Screen(output, 1);
            Assert.Contains(RaceUI + "UIRaceResumeCounterContext/counter: 3", counting);
            Assert.DoesNotContain(counting, l => l.StartsWith("> screen UIInGameMenuWindowContext "));
            string[] racing = Screen(output, 2);
            Assert.DoesNotContain(racing, l => l.StartsWith("> screen UIRaceResumeCounterContext "));
            int progress = int.Parse(racing.First(l => l.StartsWith(RaceUI + "UIRaceWindowContext/trackProgressTextPro: ")).Split(' ').Last());
            Assert.InRange(progress, 1, 99);

            // The stage was won in the intro race: this win pays its farming share (a fifth of 500 coins) and its clean-ride bonus.
            string[] results = Screen(output, 3);
            Assert.Equal(2, output.Split("[RACE] stage:500001 result:Win").Length - 1);
            Assert.Contains(results, l => l.StartsWith("> screen UIRaceResultsDetailed "));
            Assert.Contains(results, l => l.EndsWith("/UIRaceResultsDetailed/raceBonusLine/value: 100"));
            Assert.Contains(results, l => l.EndsWith("/UIRaceResultsDetailed/totalMoneyValue: 120"));
            Assert.Contains(results, l => l.EndsWith("/UITopGarageRowContext/currentCoinsText: 5,720"));
            // the start spent a unit of fuel: the top row counts down to the next one
            Assert.Contains(results, l => l.EndsWith("/UITopGarageRowContext/currentFuelText: 9/10"));
            Assert.Contains(results, l => System.Text.RegularExpressions.Regex.IsMatch(l, "/UITopGarageRowContext/FuelTimer/body/timerText: .*[1-9]"));

            Assert.Contains(Screen(output, 4), l => l.StartsWith("> screen UICampaignMapContext KEEP ALIVE/States/WorldMap/"));
        }
    }

    // From the start: a story stage restarted from the in-game menu, then left from it, back to the world map (the stage counted
    // as left); the Race scene goes with its objects each time (the world map's scene takes its place), so nothing of it throws.
    public class RaceExitTest : GameTest
    {
        [Fact]
        public void ARaceIsRestartedAndLeftFromTheInGameMenuToTheWorldMap()
        {
            string output = PlayAfterIntro("frames 30", "click UIMapContext.OnCampaignButton", "frames 10", "click UI.SmallComponents.UIRacePoint.OnClick",
                "frames 10", "click SmallComponents.CarChoiceCards.RaceCarChoiceCard.OnClick", "frames 10", "click startRaceButton", "frames 300",
                "click UIRaceWindowContext.OnClickPauseButton", "frames 30", "click UIInGameMenuWindowContext.OnClickRestart", "frames 10", "click startRaceButton",
                "frames 300", "click UIRaceWindowContext.OnClickPauseButton", "frames 30", "click UIInGameMenuWindowContext.OnClickExit", "frames 100", "screen");

            Assert.Contains("[RACE] stage:500001 result:Left", output);
            Assert.DoesNotContain("#finish_first", output);
            Assert.Equal(3, output.Split("> loaded scene Race").Length - 1); // the intro's, the stage's and its restart's
            Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("> called UIInGameMenuWindowContext.OnClickRestart")));
            string[] map = LastScreen(output);
            Assert.Equal("> scene Menu", map[0]);
            Assert.Contains(map, l => l.StartsWith("> screen UIMapContext "));
        }
    }

    [Collection("Launch")]
    public class RaceModesTest
    {
        // Starts the stage as its preview's start does (the race remembered, the level loaded) with the player's car, and
        // runs the frames until the results show; `eachFrame` acts during the race.
        private static RaceSummary Race(int chainId, int order, RaceType raceType, int campaignId, Action<RaceGameCtx> eachFrame = null)
        {
            StageMetaMivatro stage = DependencyInjector.Resolve<BaseModel>().Get<StageMetaMivatro>(s => s.raceChainId == chainId && s.order == order);
            CarSelection.raceSelectedCarId = DependencyInjector.Resolve<SaveDataProxy>().Get<CarSelectionSaveData>().lastCarSelectedId;
            RaceContextData.RememberRace(stage, campaignId, raceType);
            States.State<LoadRaceState>().LoadRace();
            for (int i = 0; i < 6000 && !States.IsCurrent<RaceResultState>(); i++)
            {
                Engine.Frame();
                if (States.IsCurrent<RacePlayState>()) eachFrame?.Invoke(RaceGameCtx.instance);
            }
            Assert.True(States.IsCurrent<RaceResultState>());
            return RaceSummary.current;
        }

        // The player lets go of the car (its control off, braking) while `held` says so, then drives on.
        private static Action<RaceGameCtx> Held(Func<RaceGameCtx, bool> held)
        {
            return ctx =>
            {
                bool hold = held(ctx);
                ctx.playerCar.GetComponent<PlayerCarControl>().enabled = !hold;
                if (hold) ctx.playerCar.baseCar.BrakeAndTurnOffControl();
            };
        }

        // The rivals get a lead: at the start they are placed `lead` metres ahead of the player's car, each in its lane.
        private static Action<RaceGameCtx> RivalsAhead(float lead)
        {
            bool placed = false;
            return ctx =>
            {
                if (placed) return;
                placed = true;
                Vector3 player = ctx.playerCar.baseCar.transform.position;
                ctx.carsManager.ForRivalCars(rival =>
                {
                    Vector3 p = rival.baseCar.transform.position;
                    rival.baseCar.transform.position = new Vector3(p.x, p.y, player.z + lead);
                });
            };
        }

        private static void Continue()
        {
            GameLaunch.Input("frames 200", "click UIRaceResultsDetailed.OnTapToContinue", "frames 100");
        }

        // A circuit race is won only in first place (position 1 of 3); a loss pays the lose ratio of the stage's drop, the first
        // win its full drop.
        [Fact]
        public void CircuitRaceIsWonOnlyInFirstPlaceAndPaysByResult()
        {
            RaceSummary lost = Race(0, 1, RaceType.Race, 0, RivalsAhead(1200f));
            Assert.False(lost.isCompletionSuccessful);
            Assert.Equal(3, lost.finishRank);
            Assert.Equal(50, lost.raceBonusValue);
            Continue();

            RaceSummary won = Race(0, 1, RaceType.Race, 0);
            Assert.True(won.isCompletionSuccessful);
            Assert.Equal(1, won.finishRank);
            Assert.Equal(500, won.raceBonusValue);
            Assert.Equal(25, won.experienceReward);
            Continue();
        }

        [Fact]
        public void DuelIsLostBehindTheRival()
        {
            RaceSummary lost = Race(5000, 3, RaceType.Race, 5000, RivalsAhead(1200f));
            Assert.False(lost.isCompletionSuccessful);
            Assert.Equal(-1, lost.finishRank);
            Continue();
        }

        // At each checkpoint the last car drops out: a leading player sees the last rival drop at the first checkpoint and
        // wins at the finish; a player behind all rivals drops out at the first checkpoint and loses.
        [Fact]
        public void KnockoutDropsTheLastCarAtEachCheckpoint()
        {
            var dropped = new System.Collections.Generic.List<RacerCarDroppedOutEvent>();
            GlobalEventSystem.GlobalEventSystem<RacerCarDroppedOutEvent>.EventHappened += dropped.Add;
            try
            {
                RaceSummary won = Race(5000, 5, RaceType.Race, 5000);
                Assert.True(won.isCompletionSuccessful);
                Assert.Equal(4, dropped[0].position);
                Assert.DoesNotContain(dropped, e => e.isPlayerCar);
                Continue();

                dropped.Clear();
                RaceSummary lost = Race(5000, 5, RaceType.Race, 5000, RivalsAhead(300f));
                Assert.False(lost.isCompletionSuccessful);
                Assert.Equal(4, lost.finishRank);
                Assert.True(Assert.Single(dropped).isPlayerCar);
                Assert.True(lost.timeSpent < won.timeSpent / 2f);
                Continue();
            }
            finally
            {
                GlobalEventSystem.GlobalEventSystem<RacerCarDroppedOutEvent>.EventHappened -= dropped.Add;
            }
        }

        // A police chase is won only when every violator is detained: left alone, the violator keeps ahead to the finish and the
        // chase is lost; played (the nitro held to catch it up, swerves into it with the steering buttons: left 3 frames, right 6,
        // left 3, again and again), it loses health by the rams (CarHealth) and is detained, damaged, when it runs out.
        [Fact]
        public void PoliceChaseIsWonOnlyWhenTheViolatorIsRammedUntilDetained()
        {
            RaceSummary lost = Race(5000, 6, RaceType.Race, 5000);
            Assert.False(lost.isCompletionSuccessful);
            Assert.Equal(-1, lost.finishRank);
            Continue();

            var detained = new System.Collections.Generic.List<ViolatorCarDroppedOutEvent>();
            GlobalEventSystem.GlobalEventSystem<ViolatorCarDroppedOutEvent>.EventHappened += detained.Add;
            try
            {
                var healths = new System.Collections.Generic.List<int>();
                int frame = 0;
                RaceSummary won = Race(5000, 6, RaceType.Race, 5000, ctx =>
                {
                    if (frame == 0) GameLaunch.Input("press NitroActivate");
                    switch (frame++ % 18)
                    {
                        case 0: GameLaunch.Input("press leftSteeringJoystick"); break;
                        case 3: GameLaunch.Input("release leftSteeringJoystick", "press rightSteeringJoystick"); break;
                        case 9: GameLaunch.Input("release rightSteeringJoystick", "press leftSteeringJoystick"); break;
                        case 12: GameLaunch.Input("release leftSteeringJoystick"); break;
                    }
                    ctx.carsManager.ForRivalCars(rival =>
                    {
                        CarHealth health = rival.GetComponent<CarHealth>();
                        if (health != null && (healths.Count == 0 || healths[healths.Count - 1] != health.health)) healths.Add(health.health);
                    });
                });
                Assert.True(won.isCompletionSuccessful);
                Assert.Equal(1, won.finishRank);
                Assert.Equal(Races.CarDroppedOutType.Damaged, Assert.Single(detained).carDroppedOutType);
                Assert.Equal(50, healths[0]); // the stage's violator health; each ram took some of it, the last the rest
                Assert.True(healths.Count > 1 && healths.Zip(healths.Skip(1), (a, b) => b < a).All(x => x), string.Join(",", healths));
                // the first win once this stage (the ads' stage) is won shows the interstitial on the way to the world map
                var log = new System.Text.StringBuilder();
                Application.LogCallback onLog = (message, stack, type) => log.AppendLine(message);
                Application.logMessageReceived += onLog;
                Continue();
                Application.logMessageReceived -= onLog;
                Assert.Contains("[AdMob] interstitial shown", log.ToString());
            }
            finally
            {
                GlobalEventSystem.GlobalEventSystem<ViolatorCarDroppedOutEvent>.EventHappened -= detained.Add;
            }
        }

        // A drift race driven as a player drifts (tilt steering, chosen in the controls settings with the auto brake off, shows the
        // handbrake): the handbrake pulled with the device tilted left swings the car's nose 35 degrees left of its way, pulled
        // again whenever the slide has eased under 20 degrees; between the pulls the tilt steers the car's way along the oncoming
        // lanes' middle. The car slides, its drift points pass the gold score and it drives on to the finish: the stage is won,
        // and nothing throws after it (the settings are then set back). Driven straight it is lost (RaceModes2Test).
        [Fact]
        public void DriftRaceDrivenWithSteeringAndHandbrakeIsWon()
        {
            GameLaunch.Input("click UITopGarageRowContext.OnSettingsButton", "click UISettingsMenuContext.OnControlsClick",
                "click UISettingsMenuControlsContext.OnToggleSteeringTilt True", "click UISettingsMenuControlsContext.OnToggleAutoBrake False", "key escape", "key escape");
            float gold = DependencyInjector.Resolve<BaseModel>().Get<StageMetaMivatro>(s => s.raceChainId == 5000 && s.order == 4).driftScoreSetup.GetMaxScore();
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            Races.DriftRace drift = null;
            int pulled = 0;
            RaceSummary won = Race(5000, 4, RaceType.Race, 5000, ctx =>
            {
                drift = (Races.DriftRace)ctx.raceManager.currentRace;
                BaseCar car = ctx.playerCar.baseCar;
                PositionOnTrack road = car.positionOnTrack;
                float way = Vector3.SignedAngle(road.basisFront, car.state.velocity, Vector3.up);
                float slide = way - Vector3.SignedAngle(road.basisFront, car.state.front, Vector3.up);
                if (pulled == 0 && slide < 20f && car.state.speedMPS > 20f && drift.currentTotalDriftPoints < gold)
                {
                    pulled = 1;
                    GameLaunch.Input("tilt -0.4", "press handbrake");
                }
                else if (pulled > 0 && (slide >= 35f || ++pulled > 10))
                {
                    pulled = 0;
                    GameLaunch.Input("release handbrake");
                }
                if (pulled == 0)
                {
                    float aim = Mathf.Clamp(-1.5f * (road.acrossTrackSpline + 4f), -15f, 15f);
                    GameLaunch.Input("tilt " + Mathf.Clamp(0.01f * (aim - way), -0.2f, 0.2f).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            });
            Continue();
            Console.SetOut(console);
            GameLaunch.Input("click UITopGarageRowContext.OnSettingsButton", "click UISettingsMenuContext.OnControlsClick",
                "click UISettingsMenuControlsContext.OnToggleSteeringButtons True", "click UISettingsMenuControlsContext.OnToggleAutoBrake True", "key escape", "key escape");
            Assert.True(won.isCompletionSuccessful);
            Assert.True(drift.currentTotalDriftPoints >= gold, drift.currentTotalDriftPoints.ToString());
            Assert.DoesNotContain("Exception", output.ToString());
        }

        // A solo race is won by finishing within its time limit (the stage's gold time); when the time runs out the race ends lost.
        // The difficulty compensation gives the next try 4 s more after a loss, and a win takes them back.
        [Fact]
        public void SoloRaceIsLostWhenItsTimeRunsOut()
        {
            StageMetaMivatro stage = DependencyInjector.Resolve<BaseModel>().Get<StageMetaMivatro>(s => s.raceChainId == 5000 && s.order == 2);
            Func<int> timeLimit = () => stage.GetGoldTimeWithExtra(CarSelection.raceSelectedCarId, RaceType.Race);
            RaceSummary won = Race(5000, 2, RaceType.Race, 5000);
            Assert.True(won.isCompletionSuccessful);
            Assert.InRange(won.timeSpent, 1f, 50f);
            Continue();
            int afterWin = timeLimit();

            RaceSummary lost = Race(5000, 2, RaceType.Race, 5000, Held(ctx => ctx.playerCar.baseCar.state.speedMPS > 10f)); // too slow (a car left standing is reset)
            Assert.False(lost.isCompletionSuccessful);
            Assert.Equal(-1, lost.finishRank);
            Continue();
            Assert.Equal(afterWin + 4, timeLimit());

            Assert.True(Race(5000, 2, RaceType.Race, 5000).isCompletionSuccessful);
            Continue();
            Assert.True(timeLimit() < afterWin + 4);
        }

        // An rpm booster bought on the preview (made active at the race's start) raises the car's torque and rev limiter: at the
        // same moment of the race the car is faster than without it.
        [Fact]
        public void TheRpmBoosterMakesTheCarFaster()
        {
            Func<bool, float> speed = boosted =>
            {
                var rpm = DependencyInjector.Resolve<BaseModel>().Get<BoosterMetaMivatro>(b => b.type == DB.Enums.BoosterType.RPM);
                DependencyInjector.Resolve<BoostersManager>().SelectBooster(rpm, boosted);
                float at90 = 0f;
                int frames = 0;
                Race(5000, 2, RaceType.Race, 5000, ctx => { if (++frames == 90) at90 = ctx.playerCar.baseCar.state.speedMPS; });
                Continue();
                return at90;
            };
            float without = speed(false);
            Assert.True(speed(true) > without + 0.5f, without.ToString());
        }

        // A clean ride allows no touch: a car that hits an obstacle has failed at once; one that meets none wins in time.
        [Fact]
        public void CleanRideIsLostAtTheFirstTouch()
        {
            GameObject obstacle = null;
            RaceSummary lost = Race(2001, 3, RaceType.MonoRace, 2001, ctx =>
            {
                if (obstacle != null) return;
                obstacle = new GameObject("obstacle");
                obstacle.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 2f);
                obstacle.AddComponent<SimpleFloatingObject>(); // it shifts with the world, as the scene's objects do
                obstacle.transform.position = ctx.playerCar.baseCar.transform.position + ctx.playerCar.baseCar.transform.forward * 30f;
            });
            Assert.False(lost.isCompletionSuccessful);
            Assert.InRange(lost.timeSpent, 0f, 5f);
            Continue();
            UnityEngine.Object.Destroy(obstacle);

            RaceSummary won = Race(2001, 3, RaceType.MonoRace, 2001);
            Assert.True(won.isCompletionSuccessful);
            Continue();
        }

        // Music plays: the menus' playlist on the world map, the race's in a race, the menus' again once the race is left.
        [Fact]
        public void MusicPlaysOnTheWorldMapAndInARace()
        {
            AudioSource music = UnityEngine.Object.FindObjectOfType<MusicPlayer>().GetComponent<AudioSource>();
            Assert.True(States.IsCurrent<WorldMapState>() && music.isPlaying);
            Assert.Equal("garage_theme", music.clip.name);

            CarSelection.raceSelectedCarId = DependencyInjector.Resolve<SaveDataProxy>().Get<CarSelectionSaveData>().lastCarSelectedId;
            RaceContextData.RememberRace(DependencyInjector.Resolve<BaseModel>().Get<StageMetaMivatro>(s => s.raceChainId == 5000 && s.order == 2), 5000, RaceType.Race);
            States.State<LoadRaceState>().LoadRace();
            for (int i = 0; i < 600 && !States.IsCurrent<RacePlayState>(); i++) Engine.Frame();
            Engine.RunFrames(30);
            Assert.True(States.IsCurrent<RacePlayState>() && music.isPlaying);
            Assert.Equal("race_theme", music.clip.name);

            GameLaunch.Input("click UIRaceWindowContext.OnClickPauseButton", "frames 30", "click UIInGameMenuWindowContext.OnClickExit", "frames 100");
            Assert.True(States.IsCurrent<WorldMapState>() && music.isPlaying);
            Assert.Equal("garage_theme", music.clip.name);
        }

        // While the nitro burns the race camera zooms out (its field of view widens up to the zoom's maximum, 2 degrees).
        [Fact]
        public void TheRaceCameraZoomsOutWhileTheNitroBurns()
        {
            float normal = 0f, widest = 0f;
            Race(5000, 2, RaceType.Race, 5000, ctx =>
            {
                CarNitro nitro = ctx.playerCar.racerCar.nitro;
                if (normal == 0f) normal = CameraSwitch.instance.cameraProxy.fieldOfView;
                if (nitro.IsReadyToActivate()) nitro.activated = true;
                widest = Mathf.Max(widest, CameraSwitch.instance.cameraProxy.fieldOfView);
            });
            Assert.InRange(widest - normal, 1f, 2f);
            Continue();
        }

        // The stage's police car comes in ahead of the player, as the spawn line reaches its spawn point, also where the traffic
        // sector has no cars to generate on the forward side (the first X stage with its first sector's forward density at 0, for
        // a car of the stage's rating); the first meeting's tutorial is tapped away.
        [Fact]
        public void APoliceCarComesInAheadWhereTheSectorHasNoForwardTraffic()
        {
            StageMetaMivatro stage = DependencyInjector.Resolve<BaseModel>().Get<StageMetaMivatro>(s => s.raceChainId == 1001 && s.order == 1);
            float density = stage.trafficSectors[0].forwardSide.trafficDensity;
            int rating = stage.requiredRating;
            stage.trafficSectors[0].forwardSide.trafficDensity = 0f;
            stage.requiredRating = RatingUtility.GetCarRating(DependencyInjector.Resolve<SaveDataProxy>().Get<CarSelectionSaveData>().lastCarSelectedId);
            float? copLead = null;
            try
            {
                Race(1001, 1, RaceType.Race, 1001, ctx =>
                {
                    if (DependencyInjector.Resolve<GameManager>().gamePaused) GameLaunch.Input("click UITutorMonologuePanelContext.OnTap");
                    ctx.carsManager.ForTrafficCars(car =>
                    {
                        if (copLead == null && car.cachedCopCar != null) copLead = car.positionOnTrack.distanceFromStart - ctx.carsManager.GetPlayerDistance();
                    });
                });
            }
            finally
            {
                stage.trafficSectors[0].forwardSide.trafficDensity = density;
                stage.requiredRating = rating;
            }
            Continue();
            Assert.True(copLead > 0f, $"police car came in {copLead} m ahead");
        }

        // The road's segments go through the track's render systems as the car drives: culling shows those in view and hides
        // the rest, the near ones get their baked shadow map, the far ones an imposter.
        [Fact]
        public void TheRoadIsCulledShadowedAndImposteredAsTheCarDrives()
        {
            bool shown = false, hidden = false, baked = false, imposter = false;
            Race(5000, 2, RaceType.Race, 5000, ctx =>
            {
                var items = (System.Collections.Generic.List<Rendering.TrackItemRenderer>)typeof(Rendering.TrackRender)
                    .GetField("m_renderers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Rendering.TrackRender.instance);
                shown |= items.Any(i => i.cullingObject.isVisible);
                hidden |= items.Any(i => !i.cullingObject.isVisible);
                baked |= items.Any(i => i.shadowmapObject.projectedShadowmap != null);
                imposter |= items.Any(i => i.imposterObject.isCreated);
            });
            Continue();
            Assert.True(shown && hidden && baked && imposter, $"shown {shown}, hidden {hidden}, baked {baked}, imposter {imposter}");
        }
    }
}
