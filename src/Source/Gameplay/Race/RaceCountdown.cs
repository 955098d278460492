/*
 * Runs a race start countdown as a coroutine that ticks every 0.05 seconds. It raises
 * StepChangedEvent as each stepTime elapses, then CompleteEvent once all steps plus a random extra
 * delay have passed, then StopEvent after a further grace period. Start cancels any running
 * countdown through TimeController before launching a new one. All timing is fixed in the
 * constructor, so the random extra delay is drawn once per instance and reused on every restart.
 */
using System.Collections;
using UnityEngine;

namespace Gameplay.Race
{
    public class RaceCountDown
    {
        Coroutine m_coroutine;
        readonly float m_completeTime;
        readonly float m_stopTime;

        float m_extraStartTime;

        public event System.Action<int, int> StepChangedEvent;
        public event System.Action CompleteEvent;
        public event System.Action StopEvent;

        public int step { get; private set; }

        public int maxSteps { get; private set; }

        public float stepTime { get; private set; }

        public bool completed { get; private set; }

        public float timer { get; private set; }

        public RaceCountDown(int maxSteps, float stepTime, float randomStartRangeTime = 0f,
            float extraStopTime = 5)
        {
            this.maxSteps = maxSteps;
            this.stepTime = stepTime;

            m_extraStartTime = Random.Range(0f, randomStartRangeTime);

            // Example: with 3 steps of 1 second and a random extra of 0.4, completion comes at 3.4
            // seconds, and with the default extraStopTime of 5 the stop comes at 8.4 seconds.
            m_completeTime = maxSteps * stepTime + m_extraStartTime;
            m_stopTime = m_completeTime + extraStopTime;
        }

        public void Start()
        {
            Stop();
            m_coroutine = TimeController.RunCoroutine(CountDownCoroutine(maxSteps));
        }

        public void Stop()
        {
            TimeController.EndCoroutine(m_coroutine);
        }

        IEnumerator CountDownCoroutine(int max)
        {
            completed = false;
            step = 0;
            timer = 0f;

            while (true)
            {
                // Time advances by a fixed 0.05 per tick rather than by measured time, so events
                // land on the first tick at or past each threshold.
                yield return new WaitForSeconds(0.05f);

                timer += 0.05f;

                if (!completed)
                {
                    if (timer < m_completeTime)
                    {
                        // Step advances at most once per tick and only up to maxSteps - 1; the
                        // final value, max, is set only on completion.
                        if ((step < maxSteps - 1) && (timer >= (step + 1) * stepTime))
                        {
                            step++;
                            StepChangedEvent.Call(step, max);
                        }
                    }
                    else
                    {
                        completed = true;
                        step = max;
                        StepChangedEvent.Call(step, max);
                        CompleteEvent.Call();
                    }
                }
                else if (timer >= m_stopTime)
                {
                    StopEvent.Call();
                    break;
                }
            }
        }

        /// <summary>
        /// This is negative until the countdown reaches its completion time, and positive
        /// afterwards.
        /// </summary>
        public float timeToComplete => timer - m_completeTime;
    }
}
