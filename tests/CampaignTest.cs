/*
 * Drives the game from the world map with scripted input and checks the text dumps it prints. Each
 * test passes steps to PlayAfterIntro, either directly or through PlayFromMap, which first visits
 * the garage and comes back. Each "screen" step adds a dump, and Screen cuts the n-th dump
 * (counting from 0) out of the whole output. Assertions match the starts or ends of dumped lines,
 * so a renamed object path or changed label breaks them. Runs that start a race end with
 * AssertRaceLoads.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    // The campaign and special-race screens, reached from the world map as a player reaches them. A fresh player's car is
    // set up by the garage (its first visit starts the car selection), so the races that need a car pass through it first.
    public class CampaignTest : GameTest
    {
        /// <summary>
        /// These steps come first in every PlayFromMap script: 30 frames on the map, the garage
        /// visit, then back with 10 frames to spare. Tests that call PlayAfterIntro directly skip
        /// them.
        /// </summary>
        private static readonly string[] s_throughGarage =
        {
            "frames 30", "click UIMapContext.OnGarageButton", "frames 30", "click UITopGarageRowContext.OnBackButtonClick", "frames 10",
        };

        /// <summary>
        /// Puts the garage steps ahead of the given ones, so a script starts on the map with the
        /// car already set up.
        /// </summary>
        private string PlayFromMap(params string[] input)
        {
            return PlayAfterIntro(s_throughGarage.Concat(input).ToArray());
        }

        // The Race scene loads after the start button is pressed (the race itself is the race modes' work).
        private static void AssertRaceLoads(string output)
        {
            // LastIndexOf picks the last start click, so in a script with two races only the
            // second race's scene load is checked.
            int start = output.LastIndexOf("> clicked startRaceButton");
            Assert.True(start >= 0);
            Assert.Contains("> loaded scene Race", output.Substring(start));
        }

        private static string[] Screen(string output, int index)
        {
            string[] lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            // Finds the index-th line starting with "> scene " (0 is the first). ElementAt throws
            // when the output holds fewer dumps, which fails the test.
            int start = lines.Select((l, i) => (l, i)).Where(x => x.l.StartsWith("> scene ")).ElementAt(index).i;
            // Keeps the scene header (i == 0) and the "> screen " and "> text " lines right after
            // it, and stops at the first other line. For example, "> scene Map", "> screen A", ">
            // text x", "> clicked b" gives the first three.
            return lines.Skip(start).TakeWhile((l, i) => i == 0 || l.StartsWith("> screen ") || l.StartsWith("> text ")).ToArray();
        }

        [Fact]
        public void AStoryStageLeadsThroughTheCarChoiceToItsPreviewAndTheStartSpendsItsFuelALockedOneIsRefused()
        {
            // Five dumps, in order: the campaign map (0), the map after the boss point click (1),
            // the car choice (2), the stage preview (3) and the preview after the start (4). The
            // plain RacePoint click names no object, unlike the boss click.
            string output = PlayFromMap("click UIMapContext.OnCampaignButton", "frames 10", "screen",
                "click UI.SmallComponents.UIRacePoint.OnClick m_bossPointTemplate(Clone)", "frames 10", "screen",
                "click UI.SmallComponents.UIRacePoint.OnClick", "frames 10", "screen",
                "click SmallComponents.CarChoiceCards.RaceCarChoiceCard.OnClick", "frames 10", "screen",
                "click startRaceButton", "screen");

            string[] map = Screen(output, 0);
            Assert.Contains(map, l => l.StartsWith("> screen UICampaignMapContext "));
            Assert.Contains(map, l => l.EndsWith("/Chapter:5000/chapterName: #chapter_1_name"));
            // Exactly 6 point title labels sit under pointsRoot, which matches the "1/6" race
            // number checked below.
            Assert.Equal(6, map.Count(l => l.Contains("/pointsRoot/") && l.Contains("/titleLabel: ")));
            Assert.Contains(map, l => l.EndsWith("/m_bossPointTemplate(Clone)/titleLabel: #monologue_character_1_name"));

            // the boss stage is locked for a new player: its point does nothing
            Assert.Contains("> called UI.SmallComponents.UIRacePoint.OnClick", output);
            // Dump 1 is still the map with no car selection panel, so the locked point's click was
            // handled but opened nothing.
            Assert.Contains(Screen(output, 1), l => l.StartsWith("> screen UICampaignMapContext "));
            Assert.DoesNotContain(Screen(output, 1), l => l.StartsWith("> screen UIRaceCarSelectionPanelContext "));

            string[] cars = Screen(output, 2);
            Assert.Contains(cars, l => l.StartsWith("> screen UIRaceCarSelectionPanelContext "));
            Assert.Contains(cars, l => l.EndsWith("carNameText: Hatch GT"));

            string[] preview = Screen(output, 3);
            Assert.Contains(preview, l => l.StartsWith("> screen UIRacePreviewPanelContext "));
            Assert.DoesNotContain(preview, l => l.StartsWith("> screen UIRaceCarSelectionPanelContext "));
            // The first stage was won in the intro race: its replay pays the farming share of its drop (500 coins, 25 experience).
            Assert.Contains(preview, l => l.EndsWith("/rewardCoinsBadge/countText: 100"));
            // Only the coin badge is shown for this replay; the experience and gold badges are
            // absent rather than zero.
            Assert.DoesNotContain(preview, l => l.Contains("/rewardExperienceBadge/"));
            Assert.DoesNotContain(preview, l => l.Contains("/rewardGoldBadge/"));
            Assert.Contains(preview, l => l.EndsWith("/raceNumberText: Race of 1/6"));
            // The stage costs x1 fuel and the tank shows 10/10 before the start, so the dump after
            // the start should show 10 - 1 = 9.
            Assert.Contains(preview, l => l.EndsWith("/startRaceButton/stageFuelText: x1"));
            Assert.Contains(preview, l => l.EndsWith("/currentFuelText: 10/10"));

            Assert.Contains(Screen(output, 4), l => l.EndsWith("/currentFuelText: 9/10"));
        }

        [Fact]
        public void AnXRaceStageOpensItsPreviewWithTheBoostersForItsTypeAndStartsItsRace()
        {
            // There are no garage steps and no car choice click: the X campaign card already names
            // its car in dump 0. Dump 1 is the preview.
            string output = PlayAfterIntro("frames 30", "click UIMapContext.OnXRaceButton", "frames 10", "screen",
                "click XCampaignCardTemplate.OnClick", "frames 10", "click UI.Templates.RaceChainTemplate.OnClick", "frames 10", "screen",
                "click startRaceButton", "frames 30");

            Assert.Contains(Screen(output, 0), l => l.EndsWith("/UIXCampaignsContext/scrollViewContent/campaignCardTemplate(Clone)/carName: Hatch GT"));
            string[] preview = Screen(output, 1);
            Assert.Contains(preview, l => l.EndsWith("/campaignText: Xrace"));
            // Boosters are matched by slot: booster0's title and its price of 5, and booster2's
            // title. Slot 1 is not checked.
            Assert.Contains(preview, l => l.EndsWith("/boostersFrame/booster0/title: #ui_wm_rpm_booster"));
            Assert.Contains(preview, l => l.EndsWith("/boostersFrame/booster0/сostText: 5"));
            Assert.Contains(preview, l => l.EndsWith("/boostersFrame/booster2/title: #ui_wm_nitro_recovery2_booster"));
            AssertRaceLoads(output);
        }

        [Fact]
        public void AMonoCampaignWithItsCarLeadsToItsStagePreviewAndStartsItsRace()
        {
            // Goes from the mono card straight to the chain with no car choice click. The single
            // dump is the preview, read with LastScreen.
            string output = PlayFromMap("click UIMapContext.OnMonoRaceButton", "frames 10", "click MonoCampaignCardTemplate.OnClick", "frames 10",
                "click UI.Templates.RaceChainTemplate.OnClick", "frames 10", "screen", "click startRaceButton", "frames 30");
            string[] preview = LastScreen(output);
            Assert.Contains(preview, l => l.StartsWith("> screen UIRacePreviewPanelContext "));
            Assert.Contains(preview, l => l.EndsWith("/campaignText: Mono race"));
            Assert.Contains(preview, l => l.EndsWith("/ratingComparision/stageRatingValue: 10"));
            AssertRaceLoads(output);
        }

        // The survival chain's two races won (the second from its own card, NAME@2) complete its chapter: the reward window
        // grants what it shows (coins, experience, VIP scores) and its gift, VIP Bronze for 7 days; the level-up and rank windows
        // queued behind it follow.
        [Fact]
        public void TheSurvivalChainOpensAfterItsWarningWithItsStagesAndRewardAndItsRacesWonGrantTheChapterReward()
        {
            // Six dumps: the chain (0), the second race's results (1), the chapter reward with its
            // VIP gift window (2), the level reward (3), the rank reward (4) and the VIP info
            // opened from the garage (5). "frames 2000" lets each race finish before its results
            // are tapped, and @2 picks the second chain card.
            string output = PlayAfterIntro("frames 30", "click UIMapContext.OnSurvivalButton", "frames 5", "click UIModalWindowContext.OnOkButton", "frames 10", "screen",
                "click UI.Templates.RaceChainTemplate.OnClick", "frames 10", "click SmallComponents.CarChoiceCards.RaceCarChoiceCard.OnClick", "frames 10",
                "click startRaceButton", "frames 2000", "click UIRaceResultsDetailed.OnTapToContinue", "frames 200",
                "click UI.Templates.RaceChainTemplate.OnClick raceChainTemplate(Clone)@2", "frames 10", "click SmallComponents.CarChoiceCards.RaceCarChoiceCard.OnClick", "frames 10",
                "click startRaceButton", "frames 2000", "screen", "click UIRaceResultsDetailed.OnTapToContinue", "frames 300", "screen",
                "click UIVIPGetWindowContext.Back", "frames 60", "click UIRewardContext.OkButton", "frames 60", "screen",
                "click UIRewardContext.OkButton", "frames 60", "screen", "click UIRewardContext.OkButton", "frames 60",
                "click UITopGarageRowContext.OnVIPButton", "frames 10", "screen");

            string[] chain = Screen(output, 0);
            Assert.Contains(chain, l => l.StartsWith("> screen UIRaceChainContext "));
            Assert.Contains(chain, l => l.EndsWith("/UIRaceChainContext/raceName: Survival race"));
            // Takes the last word of each stage card's rating line, in screen order: 30, then 45.
            Assert.Equal(new[] { "30", "45" }, chain.Where(l => l.Contains("/raceChainTemplate(Clone)/rating: ")).Select(l => l.Substring(l.LastIndexOf(' ') + 1)));
            Assert.Contains(chain, l => l.EndsWith("/raceChainReward/rewardCoins: 3,000"));
            AssertRaceLoads(output);

            string[] results = Screen(output, 1);
            Assert.Contains(results, l => l.StartsWith("> screen UIRaceResultsDetailed "));
            Assert.Contains(results, l => l.EndsWith("/currentLevelLabel: 1"));
            string[] reward = Screen(output, 2);
            Assert.Contains(reward, l => l.EndsWith("/UIRewardContext/rewardsTitle: Reward for chapter"));
            Assert.Contains(reward, l => l.EndsWith("/currencyRewardCard/softText: 3,000"));
            Assert.Contains(reward, l => l.EndsWith("/experienceRewardCard/expValue: 50"));
            Assert.Contains(reward, l => l.EndsWith("/vipRewardCard/expValue: 2"));
            // The coins after the reward equal the coins on the results plus the chapter's 3,000,
            // so the window grants what it shows.
            Assert.Equal(Coins(results) + 3000, Coins(reward));
            // The level goes from 1 on the results to 2 in the reward dump.
            Assert.Contains(reward, l => l.EndsWith("/currentLevelLabel: 2"));
            Assert.Contains(reward, l => l.EndsWith("/UIVIPGetWindowContext/whatGet: Vip you got for7days"));
            Assert.Contains(Screen(output, 3), l => l.EndsWith("/UIRewardContext/rewardsTitle: Reward for level"));
            Assert.Contains(Screen(output, 4), l => l.EndsWith("/UIRewardContext/rewardsTitle: Reward for rank"));
            // the VIP scores: a stage's 1 for each race and the chapter's 2
            string[] vip = Screen(output, 5);
            Assert.Contains(vip, l => l.EndsWith("/UIVIPInfoWindowContext/vipLevelName: Vip level name bronze"));
            // 1 + 1 for the two races plus 2 for the chapter gives 4.
            Assert.Contains(vip, l => l.EndsWith("/UIVIPInfoWindowContext/vipScore: 4"));
            Assert.Contains(vip, l => l.EndsWith("/levelTime: 6d 23h") || l.EndsWith("/levelTime: 7d 0h")); // within its first second: 7d 0h
        }

        private static int Coins(string[] screen)
        {
            // Reads the first coin counter line in the dump (First throws if there is none) and
            // parses its last word. AllowThousands with the invariant culture reads "3,000" as
            // 3000.
            string line = screen.First(l => l.Contains("/currentCoinsText: "));
            return int.Parse(line.Substring(line.LastIndexOf(' ') + 1), System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);
        }

        // The race's first checkpoint pops up its reward for a few seconds.
        [Fact]
        public void TheFreeRaceListLeadsToTheCarChoiceThePreviewWithItsCheckpointsAndStartsItsRace()
        {
            // After the start, 600 frames pass, then Repeat and SelectMany append twelve pairs of
            // "frames 30" and "screen" (24 steps), so the race is dumped every 30 frames. Dumps 0
            // to 2 are the list, the car choice and the preview.
            string output = PlayFromMap(new[] { "click UIMapContext.OnFreeRaceButton", "frames 10", "screen", "click FreeCampaignCardTemplate.OnClick", "frames 10", "screen",
                "click SmallComponents.CarChoiceCards.RaceCarChoiceCard.OnClick", "frames 10", "screen", "click startRaceButton", "frames 600" }
                .Concat(Enumerable.Repeat(new[] { "frames 30", "screen" }, 12).SelectMany(l => l)).ToArray());

            Assert.Contains(Screen(output, 0), l => l.EndsWith("/cardPanel/nameText: #ui_free_race_name_free_race_1"));
            string[] cars = Screen(output, 1);
            Assert.Contains(cars, l => l.StartsWith("> screen UIRaceCarSelectionPanelContext "));
            Assert.Contains(cars, l => l.EndsWith("carNameText: Hatch GT"));
            Assert.Contains(Screen(output, 2), l => l.EndsWith("/checkPointsPanel/checkpointsProgressText: Stage checkpoints progress: 0 / 2"));
            AssertRaceLoads(output);
            // The checkpoint popup shows only briefly, so its reward line is searched for in the
            // whole output, where any of the twelve race dumps may hold it.
            Assert.Contains("/UIFreeRaceContext/checkpointRewardCanvasGroup/checkpointRewardPanel/rewardCoinsBadge/countText: 500", output);
        }

        [Fact]
        public void TheRandomRaceSectionsShowTheirTimersOpenTheirChainAndStartItsRace()
        {
            string output = PlayFromMap("click UIMapContext.OnRandomRaceButton", "frames 10", "screen",
                "click UI.Templates.RandomRaceSectionCardTemplate.OnClick", "frames 10", "screen",
                "click UI.Templates.RaceChainTemplate.OnClick", "frames 10", "click SmallComponents.CarChoiceCards.RaceCarChoiceCard.OnClick", "frames 10",
                "click startRaceButton", "frames 30");

            string[] sections = Screen(output, 0);
            Assert.Contains(sections, l => l.EndsWith("/sectionInfo/sectionName: #random_race_section_1"));
            Assert.Contains(sections, l => l.EndsWith("/sectionInfo/sectionName: #random_race_section_2"));
            // the sections' day has just begun (24:00:00 within its first second)
            Assert.Contains(sections, l => l.Contains("/sectionInfo/timerValue: 23:5") || l.EndsWith("/sectionInfo/timerValue: 24:00:00"));
            string[] chain = Screen(output, 1);
            Assert.Contains(chain, l => l.StartsWith("> screen UIRandomRaceChainContext "));
            Assert.Contains(chain, l => l.EndsWith("/UIRandomRaceChainContext/resetSectionCost: 10"));
            AssertRaceLoads(output);
        }
    }
}
