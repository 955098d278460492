/*
 * Frame-driven throttle: IsReady is fed each frame's delta time and returns true once per period.
 */
namespace Utils.Timers
{
    public class RareUpdate
    {
        private float m_period;
        private float m_delay;

        public RareUpdate(float periodSec = 3f)
        {
            m_period = periodSec;
        }

        public float period => m_period;

        /// <summary>
        /// The default of -1 makes the next IsReady return true.
        /// </summary>
        public void Reset(float delay = -1f)
        {
            m_delay = delay;
        }

        public void SetNeverReady()
        {
            // Subtracting frame deltas from float.MaxValue leaves it effectively unchanged, so the
            // countdown does not reach zero.
            Reset(float.MaxValue);
        }

        /// <summary>
        /// m_delay starts at 0, so the first call is ready. With period 3 and dt 1, calls 1, 4 and
        /// 7 return true. Any overshoot below zero is dropped when the full period is restored.
        /// </summary>
        public bool IsReady(float dtSec)
        {
            m_delay -= dtSec;
            if (m_delay <= 0f)
            {
                m_delay = m_period;
                return true;
            }

            return false;
        }

        public float GetPeriod()
        {
            return m_period;
        }
    }
}
