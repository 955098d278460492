/*
 * Shows a countdown as mm:ss, rounding up to whole seconds and rewriting the text only when that
 * number changes. Formatted strings are cached per second count in one static dictionary shared by
 * every timer, so a value seen before reuses its string.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace UI.SmallComponents
{
    public class NonAllocCountdownTimer : MonoBehaviour
    {
        private static readonly Dictionary<int, string> s_cachedStrings = new Dictionary<int, string>();

        public TextMeshProUGUI timerText;

        /// <summary>
        /// -1 never matches a clamped value, so the first SetTime always writes the text.
        /// </summary>
        private int m_displayedSeconds = -1;

        public void SetTime(float seconds)
        {
            // Example: 65.2 rounds up to 66 and shows 01:06; negative input is clamped to 0 and
            // shows 00:00.
            int wholeSeconds = Mathf.Max(0, Mathf.CeilToInt(seconds));
            if (wholeSeconds == m_displayedSeconds)
            {
                return;
            }
            m_displayedSeconds = wholeSeconds;
            if (timerText != null)
            {
                timerText.text = GetTimeString(wholeSeconds);
            }
        }

        private static string GetTimeString(int wholeSeconds)
        {
            string result;
            if (!s_cachedStrings.TryGetValue(wholeSeconds, out result))
            {
                // Minutes are not capped at 59: 3600 seconds gives 60:00.
                result = string.Format("{0:00}:{1:00}", wholeSeconds / 60, wholeSeconds % 60);
                s_cachedStrings[wholeSeconds] = result;
            }
            return result;
        }
    }
}
