using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class RaceStartTest : GameTest
    {
        // A new player's first launch: the intro movie, then the tutorial's stage loads its level and the Race scene builds its track.
        [Fact]
        public void FirstLaunchLoadsTheLevelAndBuildsTheRaceTrack()
        {
            // Three hundred frames are enough for the intro movie to finish and for the tutorial's
            // stage to load its level and reach the Race scene.
            string output = Play("frames 300", "screen");

            Assert.DoesNotContain("cannot load level", output);
            // A stack line through TrackBuilder means building the track threw, even if the scene
            // still switched.
            Assert.DoesNotContain("at TrackBuilder.", output);
            // The first line of the last screen dump names the active scene.
            Assert.Contains("> scene Race", LastScreen(output)[0]);
        }

        // The intro cutscene counts down, the race starts, the tutorial asks for the steering type, then the player's car drives on.
        [Fact]
        public void IntroRaceStartsAndThePlayersCarDrivesAfterTheSteeringChoice()
        {
            string output = Play("frames 300", "click UIInputSchemeTutor.OnArrowsSteering", "frames 200",
                "click UITutorFadeContext.OnCloseFader", "frames 300", "screen");

            string[] screen = LastScreen(output);
            Assert.Contains("> called UIInputSchemeTutor.OnArrowsSteering", output);
            Assert.Contains(screen, l => l.StartsWith("> screen UIRaceWindowContext "));
            // The progress value is the last space-separated token of its line. Above 10 means the
            // car moved after the steering choice. The line itself is the failure message.
            string progress = System.Array.Find(screen, l => l.Contains("/UIRaceWindowContext/trackProgressTextPro: "));
            Assert.True(int.Parse(progress.Substring(progress.LastIndexOf(' ') + 1)) > 10, progress);
        }

        // Auto acceleration drives the car through the nitro tip to the finish line: the race is won, its results show, and
        // their "tap to continue" hands the race's end to the tutorial, whose buy-car step opens the garage on the car to buy (in the
        // world map's scene, which takes the Race scene's place). The nitro control that the tip lifted over its fade is back in place.
        [Fact]
        public void IntroRaceReachesItsFinishItsResultsAndTheBuyCarGarage()
        {
            // The second fader close ends the nitro tip. The 1290 frames carry the car to the
            // finish line under auto acceleration.
            string output = Play("frames 300", "click UIInputSchemeTutor.OnArrowsSteering", "frames 200", "click UITutorFadeContext.OnCloseFader",
                "frames 300", "click UITutorFadeContext.OnCloseFader", "frames 10", "press NitroActivate", "release NitroActivate",
                "frames 1290", "screen", "click UIRaceResultsDetailed.OnTapToContinue", "frames 5", "screen");

            Assert.Contains("> pressed NitroActivate", output);
            Assert.Contains("action=Stage_End ", output);
            Assert.Contains("Result=Win", output);
            // nothing throws on the way: the world shifts back under the camera as the car drives on (the track, checkpoints and
            // cars with it), the car effects and the finish animations have their prefabs and layout
            Assert.DoesNotContain("EXCEPTION", output);
            // This only looks after the first fader close, so the results window has to appear
            // later in the race rather than at its start.
            string results = output.Substring(output.IndexOf("> called UITutorFadeContext.OnCloseFader"));
            Assert.Contains("> screen UIRaceResultsDetailed KEEP ALIVE/States/RaceResult/", results);
            string[] garage = LastScreen(output);
            // The garage opens in the Menu scene, which has replaced Race after the tap to
            // continue.
            Assert.Equal("> scene Menu", garage[0]);
            Assert.Contains(garage, l => l.StartsWith("> screen UISelectCarContext KEEP ALIVE/States/Garage/"));
            Assert.Contains(garage, l => l.EndsWith("/carInfoSetter/carNameText: Coupe RS"));
        }
    }

    public class RaceLevelDataTest : EngineTest
    {
        [Fact]
        public void StageLevelXmlParsesIntoItsSegments()
        {
            var asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>("Levels/Stage 5000-1");
            LevelData level = XMLHelpers.LoadXMLData<LevelData>(new MemoryStream(asset.bytes));

            // These are the values the Stage 5000-1 asset holds. If the file is edited, they
            // change with it.
            Assert.Equal(50001, level.seed);
            Assert.Equal("road_straight", Assert.Single(level.prefabs).name);
            Assert.Equal(100, level.prefabs[0].prob);
        }

        // A reversed track runs its segments backwards: turns swap sides, mirrors flip, the distances swap with their reversed values.
        [Fact]
        public void ReversedLevelSwapsTurnsMirrorsAndDistances()
        {
            var level = new LevelData();
            level.segments.Add(new LevelData.SegmentData { name = "a", items = new List<LevelData.SegmentItem>
            {
                new LevelData.SegmentItem { name = "s1", type = LevelData.SegmentType.L2, mirror = LevelData.MirrorType.None },
                new LevelData.SegmentItem { name = "s2", type = LevelData.SegmentType.U1, mirror = LevelData.MirrorType.Both },
            } });
            level.structure.Add(new LevelData.SegmentInstance { name = "a", distance = 100, reversedDistance = 900 });

            // The item order is reversed. L2 becomes R2, U1 becomes D1, and the mirrors swap (None
            // and Both here). The distance 100 and reversed distance 900 trade places.
            level.Reverse();

            List<LevelData.SegmentItem> items = level.segments[0].items;
            Assert.Equal(new[] { "s2", "s1" }, new[] { items[0].name, items[1].name });
            Assert.Equal(LevelData.SegmentType.D1, items[0].type);
            Assert.Equal(LevelData.MirrorType.None, items[0].mirror);
            Assert.Equal(LevelData.SegmentType.R2, items[1].type);
            Assert.Equal(LevelData.MirrorType.Both, items[1].mirror);
            Assert.Equal(900, level.structure[0].distance);
            Assert.Equal(100, level.structure[0].reversedDistance);
        }
    }
}
