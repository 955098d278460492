/*
 * Periodically pushes local data to the server through SyncManager when it has been marked dirty,
 * and waits while a race is running. OnDataIsInvalidated only sets the flag. Start launches a
 * single loop coroutine, and Stop ends it so Start can run again.
 */
using DI;
using System.Collections;
using UnityEngine;

namespace SaveData
{
    public class SynchronizationDaemon
    {
        private Coroutine m_currentCoroutine;
        private bool m_dataIsDirty;
        private float m_retryInterval;
        private const float m_minInterval = 10.0f;
        private const float m_afterRaceInterval = 10.0f;

        /// <summary>
        /// Intervals below ten seconds are raised to ten, so 3 becomes 10 and 30 stays 30.
        /// </summary>
        public SynchronizationDaemon(float retryInterval)
        {
            m_retryInterval = retryInterval;
            if (m_retryInterval < m_minInterval)
            {
                m_retryInterval = m_minInterval;
            }
        }

        public void OnDataIsInvalidated()
        {
            m_dataIsDirty = true;
        }

        public void Start()
        {
            // Guarded so repeated Start calls do not run a second loop.
            if (m_currentCoroutine == null)
            {
                m_currentCoroutine = TimeController.RunCoroutine(CheckAndSynchronizeIfPossible());
            }
        }

        public void Stop()
        {
            if (m_currentCoroutine != null)
            {
                TimeController.EndCoroutine(m_currentCoroutine);
            }
            m_currentCoroutine = null;
        }

        static bool IsInRace()
        {
            return States.IsCurrent<RacePlayState>();
        }

        public IEnumerator CheckAndSynchronizeIfPossible()
        {
            var syncManager = DependencyInjector.Resolve<SyncManager>();

            while (true)
            {
                // Realtime waits ignore Time.timeScale, so slowing or pausing game time does not
                // stall syncing.
                yield return new WaitForSecondsRealtime(m_retryInterval);

                while (IsInRace())
                {
                    // start to synchronize only when out of the race
                    yield return new WaitForSecondsRealtime(m_afterRaceInterval);
                }

                if (m_dataIsDirty)
                {
                    // The flag is cleared before sending, so any invalidation after this point
                    // marks the data dirty again for the next pass.
                    m_dataIsDirty = false;
                    syncManager.SendLocalDataToServer(null, null);
                }
            }
        }
    }
}
