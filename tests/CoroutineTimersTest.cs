/*
 * Runs delayed calls through TimeController and steps the engine frame by frame to check when each
 * call fires under different time scales, and that ending a call early stops it.
 */
using UnityEngine;
using Utils.Timers;
using Xunit;

namespace Tests
{
    // Delayed calls as the race code runs them: TimeController.RunCoroutine(CoroutineUtilities.CallAfter...).
    public class CoroutineTimersTest : EngineTest
    {
        [Fact]
        public void CallAfterSecondsWaitsForScaledGameTime()
        {
            int calls = 0;
            // At half speed a one-second game delay spans twice the real time: the call has not
            // fired after 59 frames, has fired by 61, and does not repeat over the next 60.
            Time.timeScale = 0.5f;
            TimeController.RunCoroutine(CoroutineUtilities.CallAfterSeconds(1f, () => calls++));

            Engine.RunFrames(59);
            Assert.Equal(0, calls);
            Engine.RunFrames(2);
            Assert.Equal(1, calls);
            Engine.RunFrames(60);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void RealtimeAndFrameCallsIgnoreTimeScale()
        {
            int realtime = 0, frames = 0;
            // A time scale of 0 freezes game time, so only real time and frame counting can move
            // these calls forward.
            Time.timeScale = 0f;
            TimeController.RunCoroutine(CoroutineUtilities.CallAfterSecondsRealtime(1f, () => realtime++));
            TimeController.RunCoroutine(CoroutineUtilities.CallAfterNFrames(3, () => frames++));

            Engine.RunFrames(2);
            Assert.Equal(0, frames);
            // The frame call fires on exactly the third frame.
            Engine.Frame();
            Assert.Equal(1, frames);
            Engine.RunFrames(27);
            Assert.Equal(1, realtime);
        }

        [Fact]
        public void EndedCoroutineNeverCalls()
        {
            int calls = 0;
            Coroutine c = TimeController.RunCoroutine(CoroutineUtilities.CallOnNextFrame(() => calls++));
            // The coroutine is ended before any frame runs, so the next-frame call never happens.
            TimeController.EndCoroutine(c);
            Engine.RunFrames(5);
            Assert.Equal(0, calls);
        }
    }
}
