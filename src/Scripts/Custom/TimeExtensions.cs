using System;
using UnityEngine;

namespace Custom.Helpers
{
    public static class TimeExtensions
    {
        public static string TimeToString(this TimeSpan timeSpan, bool roundModificator = false)
        {
            return ((float)timeSpan.TotalSeconds).TimeToString(roundModificator);
        }

        public static string TimeToString(this float timeSeconds, bool roundModificator = false)
        {
            // таймер не показывает 00:00, пока время ещё осталось
            long totalSeconds = roundModificator ? (long)Mathf.Ceil(timeSeconds) : (long)timeSeconds;
            if (totalSeconds < 0)
            {
                totalSeconds = 0;
            }

            long seconds = totalSeconds % 60;
            long minutes = (totalSeconds / 60) % 60;
            long hours = totalSeconds / 3600;

            return hours > 0 ? string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds) : string.Format("{0:00}:{1:00}", minutes, seconds);
        }
    }
}
