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
using Xunit;

namespace Tests
{
    // One launch in this process (the start, Example.Launch.StartGame, with the server stand-in) played past the intro race
    // to the world map; the mode tests then start their stages from there, one after another, as one player.
    public sealed class RaceModesLaunch : IDisposable
    {
        private readonly string m_dataPath = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

        public RaceModesLaunch()
        {
            System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_dataPath);
            Engine.Reset();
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
                }
            }
        }

        private abstract class Lines : GameTest
        {
            public static string[] IntroRaceLines => IntroRace;
        }

        public void Dispose()
        {
            GameServer.Server.Stop();
            Engine.Reset();
            if (Directory.Exists(m_dataPath)) Directory.Delete(m_dataPath, true);
        }
    }

    public class RaceModesTest : IClassFixture<RaceModesLaunch>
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

        private static void Probe(string name, RaceSummary s)
        {
            Console.WriteLine(name + ": success " + s.isCompletionSuccessful + " rank " + s.finishRank + " time " + s.timeSpent + " coins " + s.totalCoinsReward + " bonus " + s.raceBonusValue + " exp " + s.experienceReward + " frame " + Time.frameCount);
            RaceModesLaunch.Input("frames 200", "click UIRaceResultsDetailed.OnTapToContinue", "frames 100");
        }

        [Fact]
        public void Debug()
        {
            Probe("race", Race(0, 1, RaceType.Race, 0));
            Probe("duel", Race(5000, 3, RaceType.Race, 5000));
            Probe("knockout", Race(5000, 5, RaceType.Race, 5000));
            Probe("solo", Race(5000, 2, RaceType.Race, 5000));
            Probe("cleanride", Race(2001, 3, RaceType.MonoRace, 2001));
        }
    }
}
