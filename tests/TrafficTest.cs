using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    // From the start, past the intro race: a stage with traffic (the first X race) started through the start-stage cheat
    // runs to its result without an exception, its traffic generated from the stage's traffic sectors (no sectors: an error),
    // with a police car from the stage's police spawn point; its results show without an exception (the race's cleanup stops the traffic).
    public class TrafficTest : GameTest
    {
        [Fact]
        public void AStageWithTrafficRunsToItsResultsWithoutTheTrafficSectorsError()
        {
            // The dropdowns pick chain 1001, stage order 1, its level file and car 1. About 700
            // frames reach the police tutorial; after the tap, 1200 frames run the race to its
            // results.
            string output = PlayAfterIntro("click UITopGarageRowContext.OnCheatPanel", "frames 5", "click UICheatPanelContext.OnStartStageButton", "frames 5",
                "click metaChainDropdown 1001", "click metaStageOrderDropdown 1", "click levelXMLFileDropdown Stage 1001-1", "click carDropdown 1",
                "click UICheatStartStagePanelContext.OnStartRace", "frames 700", "screen", "click UITutorMonologuePanelContext.OnTap", "frames 1200", "screen");

            // Only the lines from the race start on are checked; the sector error is looked for in
            // the whole output.
            string race = output.Substring(output.IndexOf("> called UICheatStartStagePanelContext.OnStartRace"));
            Assert.Contains("Stage_Name=Stage 1001-1", race);
            // the stage's police car spawns ahead and pursues the player: its radar shows, and the first meeting's tutorial pauses the race
            string[] pursued = race.Split('\n').Select(l => l.TrimEnd('\r')).SkipWhile(l => !l.StartsWith("> scene ")).TakeWhile(l => l.StartsWith("> ")).ToArray();
            Assert.Contains(pursued, l => l.Contains("/UIRaceWindowContext/policeRadarPrefab(Clone)/"));
            Assert.Contains(pursued, l => l.EndsWith("/messageText: #tut_Meet_police"));
            Assert.DoesNotContain("Incorrect Traffic Sectors", output);
            Assert.Contains("[RACE] stage:100101 result:Win", race);
            Assert.DoesNotContain("Exception", race);
            Assert.Contains(LastScreen(output), l => l.StartsWith("> screen UIRaceResultsDetailed "));
        }
    }
}

namespace Tests
{
    /// <summary>
    /// Works on the engine alone, without the persistent core.
    /// </summary>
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
            // The lanes are built on the source before cloning, so each clone gets its own copies.
            source.CreateFromGenParams();
            TrackItem first = UnityEngine.Object.Instantiate(source), second = UnityEngine.Object.Instantiate(source);

            first.LinkNexts(second);
            // Linking needs both calls: forward from the first item and back from the second.
            second.LinkPrevs(first);

            Assert.Same(second.GetLane(2), first.GetLane(2).next);
            Assert.Same(first.GetLane(2), second.GetLane(2).prev);
            // Lane -1 runs the other way: the second item's opposite lane leads back to the first
            // item's.
            Assert.Same(first.GetLane(-1), second.GetLane(-1).next);
            // The source stays unlinked, so the clones' lanes are not the source's objects.
            Assert.Null(source.GetLane(2).next);
        }
    }
}
