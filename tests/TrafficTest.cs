using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The start in this process (Example.Launch.StartGame, with the server stand-in), played past the intro race; a story stage
    // with traffic (chapter 1's second) started through the start-stage cheat; the traffic is read off the race's CarsManager.
    public class TrafficTest : IDisposable
    {
        private readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
        private readonly List<string> m_errors = new List<string>();

        private abstract class Lines : GameTest
        {
            public static string[] IntroRaceLines => IntroRace;
        }

        private static void Input(params string[] lines)
        {
            foreach (string[] words in lines.Select(l => l.Split(' ', 2)))
            {
                if (words[0] == "frames") Engine.RunFrames(int.Parse(words[1]));
                else if (words[0] == "key") { Engine.PressKey(words[1]); Engine.Frame(); }
                else Example.Launch.Click(words[1].Split(' ', 2));
            }
        }

        [Fact]
        public void TrafficSpawnsAheadOnItsLanesDrivesAndIsDespawnedBehindThePlayer()
        {
            System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_dataPath);
            Engine.Reset();
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) m_errors.Add(message); };
            Example.Launch.StartGame();
            Input(Lines.IntroRaceLines);
            Input("click UITopGarageRowContext.OnCheatPanel", "frames 5", "click UICheatPanelContext.OnStartStageButton", "frames 5",
                "click metaChainDropdown 5000", "click metaStageOrderDropdown 2", "click levelXMLFileDropdown Stage 5000-2", "click carDropdown 1",
                "click UICheatStartStagePanelContext.OnStartRace", "frames 300");

            // Frame by frame: a car new in the list (or moved on by more than a frame's drive: its pooled object reused) was spawned,
            // one gone from it was despawned; where each was then, against the player.
            CarsManager cars = UnityEngine.Object.FindObjectOfType<CarsManager>();
            var last = new Dictionary<BaseCar, float>();
            cars.ForTrafficCars(c => last[c] = c.positionOnTrack.distanceFromStart);
            var spawnedAhead = new List<float>();
            var despawnedBehind = new List<float>();
            var lanes = new HashSet<int>();
            var driven = new Dictionary<bool, float> { { true, 0f }, { false, 0f } };
            float lastPlayer = cars.GetPlayerDistance();
            for (int frame = 0; frame < 450; frame++)
            {
                Engine.Frame();
                float player = cars.GetPlayerDistance();
                var now = new Dictionary<BaseCar, float>();
                cars.ForTrafficCars(c => now[c] = c.positionOnTrack.distanceFromStart);
                foreach (var car in last.Where(c => !now.ContainsKey(c.Key) || Math.Abs(now[c.Key] - c.Value) > 5f))
                    despawnedBehind.Add(car.Value - lastPlayer);
                foreach (var car in now.Where(c => !last.ContainsKey(c.Key) || Math.Abs(last[c.Key] - c.Value) > 5f))
                {
                    spawnedAhead.Add(car.Value - player);
                    lanes.Add(car.Key.positionOnTrack.laneEntry.lane.laneIdDirected);
                }
                foreach (var car in now.Where(c => last.ContainsKey(c.Key) && Math.Abs(last[c.Key] - c.Value) <= 5f))
                    driven[car.Key.positionOnTrack.laneEntry.lane.laneIdDirected > 0] += car.Value - last[car.Key];
                last = now;
                lastPlayer = player;
            }

            Assert.DoesNotContain(m_errors, e => e.Contains("Incorrect Traffic Sectors"));
            Assert.True(spawnedAhead.Count >= 10, "spawned: " + spawnedAhead.Count);
            Assert.All(spawnedAhead, d => Assert.InRange(d, 70f, 130f));
            Assert.Equal(new[] { -2, -1, 1, 2 }, lanes.OrderBy(l => l).ToArray());
            // the forward lanes' cars drive away from the start, the opposite lanes' towards it
            Assert.True(driven[true] > 500f && driven[false] < -500f, "driven: " + driven[true] + ", " + driven[false]);
            // despawned once past the despawn distance (100 m, checked four times a second), most behind the player
            Assert.All(despawnedBehind, d => Assert.True(Math.Abs(d) > 95f && Math.Abs(d) < 130f, "despawned at " + d));
            Assert.True(despawnedBehind.Count(d => d < 0f) >= 10, "despawned behind: " + despawnedBehind.Count(d => d < 0f));
        }

        public void Dispose()
        {
            Engine.Reset();
            GameServer.Server.Stop();
            if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
        }
    }
}

namespace Tests
{
    public class TrafficLanesTest : EngineTest
    {
        // Track items are clones of the segment made from the road's prefab (as MemSegmentGenerator and TrackBuilder's pool make
        // them); linked one after the other, each clone's own lanes lead on: forward lanes to the next item's, opposite lanes back.
        [Fact]
        public void ClonedTrackItemsLinkTheirOwnLanesForwardAndBack()
        {
            Example.Scenes.Register();
            GameObject segment = Resources.Load<SeasonSegmentList>(TrackSegmentList.g_prefabDirectory + "Road").segments[0].gameObject;
            TrackItem source = UnityEngine.Object.Instantiate(segment).AddComponent<TrackItem>();
            source.CreateFromGenParams();
            TrackItem first = UnityEngine.Object.Instantiate(source), second = UnityEngine.Object.Instantiate(source);

            first.LinkNexts(second);
            second.LinkPrevs(first);

            Assert.Same(second.GetLane(2), first.GetLane(2).next);
            Assert.Same(first.GetLane(2), second.GetLane(2).prev);
            Assert.Same(first.GetLane(-1), second.GetLane(-1).next);
            Assert.Null(source.GetLane(2).next);
        }
    }
}
