using Xunit;

namespace Tests
{
    public class TutorialTest : GameTest
    {
        [Fact]
        public void NewPlayerStartsTheIntroStageTutorial()
        {
            string output = Play("frames 30");

            Assert.Contains("action=Tutorial_Start ID=TutorialsRootFSM", output);
            Assert.Contains("action=Tutorial_Start ID=IntroStageTutorFSM", output);
        }

        // The intro race's end goes to the tutorial: it is marked done and the buy-car tutorial follows; the next launch
        // goes to the world map and plays no intro; the loading screen of the start hides there.
        [Fact]
        public void FinishedIntroIsRememberedAfterARestart()
        {
            string first = PlayAfterIntro();
            Assert.Contains("action=Tutorial_Finish ID=IntroStageTutorFSM", first);
            Assert.Contains("action=Tutorial_Start ID=BuyCarTutorFSM", first);

            string output = Play("frames 30", "screen");
            Assert.DoesNotContain("ID=IntroStageTutorFSM", output);
            Assert.DoesNotContain("> loaded scene Race", output);
            Assert.Contains(LastScreen(output), l => l.StartsWith("> screen UIMapContext "));
            Assert.DoesNotContain(LastScreen(output), l => l.StartsWith("> screen LoadingScreen "));
        }
    }
}
