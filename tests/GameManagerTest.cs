/*
 * Checks that a pause stops time and audio and announces itself, and that a race's end undoes all
 * three, bringing back the time scale set before the pause.
 */
using DI;
using GlobalEventSystem;
using UnityEngine;
using Utils.CustomEvents;
using Xunit;

namespace Tests
{
    public class GameManagerTest : EngineTest
    {
        // GameManager, found through DI in the Start scene, pauses through its injected SoundManager and resumes when a race ends.
        [Fact]
        public void PausesAndResumesWhenTheRaceEnds()
        {
            var keepAlive = new GameObject("KEEP ALIVE");
            keepAlive.AddComponent<PlaceholderComponent>();
            keepAlive.AddComponent<MusicPlayer>();
            keepAlive.AddComponent<SoundManager>();
            var gameManager = keepAlive.AddComponent<GameManager>();
            // One frame lets the new components start before the pause is asked for.
            Engine.Frame();
            bool? pausedEvent = null;
            System.Action<GamePausedEvent> onPaused = e => pausedEvent = e.isPaused;
            GlobalEventSystem<GamePausedEvent>.EventHappened += onPaused;

            // A scale other than 1 shows that the resume brings back the value from before the
            // pause, not a default.
            Time.timeScale = 0.8f;
            DependencyInjector.Resolve<GameManager>().SetGamePause(true);
            Assert.True(gameManager.gamePaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(AudioListener.pause);
            Assert.True(pausedEvent);

            GlobalEventSystem<RaceEndedEvent>.Raise(new RaceEndedEvent());
            // The handler is removed only after the raise, so it still records the resume's false.
            GlobalEventSystem<GamePausedEvent>.EventHappened -= onPaused;
            Assert.False(gameManager.gamePaused);
            Assert.Equal(0.8f, Time.timeScale);
            Assert.False(AudioListener.pause);
            Assert.False(pausedEvent);
        }
    }
}
