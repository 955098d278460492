using Xunit;

namespace Tests
{
    public class StartTest : GameTest
    {
        // The first scene takes the CDN content from the server, "Start" loads, the local player signs in and the progress syncs.
        [Fact]
        public void StartTakesTheCdnContentSignsInAndSyncs()
        {
            // Thirty frames give the start scene time to download, sign in and sync before the
            // dump.
            string output = Play("frames 30", "screen");

            Assert.Contains("> ready: scene Start", output);
            Assert.Contains("GET /cdn/Common/meta.json -> 200", output);
            Assert.Contains("GET /cdn/Common/files/GlobalParams.xml -> 200", output);
            Assert.Contains("POST /authenticate/google -> 200", output);
            Assert.Contains("[Sync] No state conflicts.", output);
        }

        // A second launch keeps the downloaded content: the files whose checksums match are not fetched again.
        [Fact]
        public void SecondLaunchDownloadsOnlyTheMeta()
        {
            // This launch's output is dropped; it only stores the content that the second launch
            // compares against the meta's checksums.
            Play("frames 30");
            string output = Play("frames 30");

            Assert.Contains("GET /cdn/Common/meta.json -> 200", output);
            Assert.DoesNotContain("GET /cdn/Common/files/GlobalParams.xml", output);
            Assert.Contains("> ready: scene Start", output);
        }
    }
}
