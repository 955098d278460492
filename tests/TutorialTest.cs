using System.Linq;
using Xunit;

namespace Tests
{
    public class TutorialTest : GameTest
    {
        [Fact]
        public void NewPlayerStartsTheIntroStageTutorial()
        {
            // Thirty frames are enough for a new player's root and intro FSMs to log their starts.
            string output = Play("frames 30");

            Assert.Contains("action=Tutorial_Start ID=TutorialsRootFSM", output);
            Assert.Contains("action=Tutorial_Start ID=IntroStageTutorFSM", output);
        }

        // The intro's nitro tip shows its text; the intro race's end goes to the tutorial: it is marked done and the buy-car
        // tutorial follows; the next launch goes to the world map and plays no intro. There, without a garage visit, chapter 1's
        // second stage (its own point among the points of one template) lists the player's car in its car choice and starts its
        // race. The start's loading screen hides on the world map.
        [Fact]
        public void FinishedIntroIsRememberedAfterARestart()
        {
            // A screen dump after the fifth intro step catches the nitro tip while it is shown.
            string first = Play(IntroRace.Take(5).Append("screen").Concat(IntroRace.Skip(5)).ToArray());
            Assert.Contains(LastScreen(first), l => l.EndsWith("/UITutorFadeContext/tipBox_Custom1/tipText: Tut tip use nitro"));
            Assert.Contains("action=Tutorial_Finish ID=IntroStageTutorFSM", first);
            Assert.Contains("action=Tutorial_Start ID=BuyCarTutorFSM", first);

            // The second Play is the next launch on the saves left by the first.
            string output = Play("frames 30", "screen", "click UIMapContext.OnCampaignButton", "frames 10",
                "click UI.SmallComponents.UIRacePoint.OnClick m_racePointTemplate(Clone)@2", "frames 10", "screen",
                "click SmallComponents.CarChoiceCards.RaceCarChoiceCard.OnClick", "frames 10", "screen", "click startRaceButton", "frames 30");
            Assert.DoesNotContain("ID=IntroStageTutorFSM", output);
            int start = output.IndexOf("> clicked startRaceButton");
            Assert.DoesNotContain("> loaded scene Race", output.Substring(0, start));
            Assert.Contains("> loaded scene Race", output.Substring(start));
            // Every dump begins with "> scene ", so piece 1 is the map, 2 the car choice and 3 the
            // race start.
            string[] screens = output.Split("> scene ");
            Assert.Contains("> screen UIMapContext ", screens[1]);
            Assert.Contains("/carNameText: Hatch GT", screens[2]);
            Assert.Contains("/raceNumberText: Race of 2/6", screens[3]);
            Assert.DoesNotContain("> screen LoadingScreen ", screens[1]);
        }
    }
}
