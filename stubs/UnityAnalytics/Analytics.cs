// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics.CustomEvent): records each event with its parameters and prints it; nothing is sent.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled,
        TooManyItems,
        SizeLimitReached,
        TooManyRequests,
        InvalidData,
        UnsupportedPlatform
    }

    public static class Analytics
    {
        public class Event
        {
            public string name;
            public Dictionary<string, object> data;

            public override string ToString()
            {
                var sb = new StringBuilder(name);
                if (data != null)
                {
                    foreach (KeyValuePair<string, object> pair in data)
                    {
                        sb.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
                    }
                }
                return sb.ToString();
            }
        }

        private static readonly List<Event> s_events = new List<Event>();

        /// <summary>Every event recorded so far.</summary>
        public static List<Event> recordedEvents
        {
            get { lock (s_events) { return new List<Event>(s_events); } }
        }

        /// <summary>
        /// No limit is checked here, so any call with a non-empty name returns Ok, and results such
        /// as TooManyItems or NotInitialized never occur.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            var e = new Event { name = customEventName, data = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>() };
            lock (s_events)
            {
                s_events.Add(e);
            }
            Debug.Log("[Analytics] " + e);
            return AnalyticsResult.Ok;
        }
    }
}
