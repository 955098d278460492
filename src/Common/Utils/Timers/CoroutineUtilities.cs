/*
 * Coroutine helpers to pass to StartCoroutine: they wait a real-time delay, or run an action after
 * one frame, N frames, scaled seconds or unscaled seconds.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Utils.Timers
{
    public static class CoroutineUtilities
    {
        public static IEnumerator WaitForRealTime(float delay)
        {
            // The outer loop runs only once because of the break; realtimeSinceStartup ignores
            // Time.timeScale.
            while (true)
            {
                float pauseEndTime = Time.realtimeSinceStartup + delay;
                while (Time.realtimeSinceStartup < pauseEndTime)
                {
                    yield return null;
                }

                break;
            }
        }

        public static IEnumerator CallOnNextFrame(Action action)
        {
            yield return null;
            action.Call();
        }

        /// <summary>
        /// With n of 0 or less the action runs at once without yielding; with n of 2 it waits two
        /// frames.
        /// </summary>
        public static IEnumerator CallAfterNFrames(int n, Action action)
        {
            while (--n >= 0)
                yield return null;
            action.Call();
        }

        public static IEnumerator CallAfterSeconds(float sec, Action action)
        {
            yield return new WaitForSeconds(sec);
            action.Call();
        }

        public static IEnumerator CallAfterSecondsRealtime(float sec, Action action)
        {
            yield return new WaitForSecondsRealtime(sec);
            action.Call();
        }
    }
}
