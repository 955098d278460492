/*
 * Tests LoadingScreen's deferred hide: after Show and Hide the object stays active through its
 * skip frames, and a later Show keeps it active for good.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoadingScreenTest : EngineTest
    {
        [Fact]
        public void HidesOnlyAfterItsSkipFrames()
        {
            var go = new GameObject("LoadingScreen");
            var screen = go.AddComponent<LoadingScreen>();
            screen.defferedHideSkipFrames = 3;
            Engine.Frame();

            LoadingScreen.Show();
            LoadingScreen.Hide();
            Engine.RunFrames(3);
            Assert.True(go.activeSelf);

            // With three skip frames, the fourth frame after Hide is the first with the object
            // inactive.
            Engine.Frame();
            Assert.False(go.activeSelf);

            LoadingScreen.Show();
            Assert.True(go.activeSelf);
            Engine.RunFrames(10);
            Assert.True(go.activeSelf);
        }
    }
}
