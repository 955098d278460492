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
    }
}
