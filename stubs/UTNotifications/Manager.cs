// Stand-in for UTNotifications.Manager (local notifications asset): records what is posted, scheduled, canceled and the badge, and prints it; nothing is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class Manager
    {
        public delegate void OnNotificationsReceivedHandler(IList<ReceivedNotification> receivedNotifications);

        public class Notification
        {
            public int id;
            public string title;
            public string text;
            public int triggerInSeconds;
            public int intervalSeconds;
            public bool repeating;
            public int badgeNumber;
            public IDictionary<string, string> userData;
            public string notificationProfile;
            public DateTime scheduledAt;

            public override string ToString()
            {
                return string.Format("#{0} in {1}s{2} badge {3}: {4} / {5}", id, triggerInSeconds, repeating ? " every " + intervalSeconds + "s" : "", badgeNumber, title, text);
            }
        }

        private static Manager s_instance;

        private readonly Dictionary<int, Notification> m_scheduled = new Dictionary<int, Notification>();
        private readonly List<Notification> m_posted = new List<Notification>();

        public static Manager Instance
        {
            get { return s_instance ?? (s_instance = new Manager()); }
        }

        public event OnNotificationsReceivedHandler OnNotificationsReceived;

        public bool Initialized { get; private set; }
        public int badge { get; private set; }

        /// <summary>Notifications waiting to be shown, by id.</summary>
        public List<Notification> scheduledNotifications
        {
            get { return new List<Notification>(m_scheduled.Values); }
        }

        public List<Notification> postedNotifications
        {
            get { return new List<Notification>(m_posted); }
        }

        /// <summary>
        /// Initialize does no setup here: startId and incrementalId are only logged, and the result
        /// is always true, so a failed initialization cannot be reproduced.
        /// </summary>
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            Initialized = true;
            Log("Initialize(willHandleReceivedNotifications: " + willHandleReceivedNotifications + ", startId: " + startId + ", incrementalId: " + incrementalId + ")");
            return true;
        }

        public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            var n = new Notification { id = id, title = title, text = text, badgeNumber = badgeNumber, userData = userData, notificationProfile = notificationProfile, scheduledAt = DateTime.UtcNow };
            m_posted.Add(n);
            Log("PostLocalNotification " + n);
        }

        /// <summary>
        /// A later call with the same id replaces the earlier entry. The trigger time is only
        /// recorded and nothing fires when it elapses, so handlers hear of a notification only
        /// through Receive.
        /// </summary>
        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            var n = new Notification { id = id, title = title, text = text, triggerInSeconds = triggerInSeconds, badgeNumber = badgeNumber, userData = userData, notificationProfile = notificationProfile, scheduledAt = DateTime.UtcNow };
            m_scheduled[id] = n;
            Log("ScheduleNotification " + n);
        }

        public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            var n = new Notification { id = id, title = title, text = text, triggerInSeconds = firstTriggerInSeconds, intervalSeconds = intervalSeconds, repeating = true, badgeNumber = badgeNumber, userData = userData, notificationProfile = notificationProfile, scheduledAt = DateTime.UtcNow };
            m_scheduled[id] = n;
            Log("ScheduleNotificationRepeating " + n);
        }

        public void CancelNotification(int id)
        {
            if (m_scheduled.Remove(id))
            {
                Log("CancelNotification #" + id);
            }
        }

        public void CancelAllNotifications()
        {
            if (m_scheduled.Count > 0)
            {
                Log("CancelAllNotifications (" + m_scheduled.Count + ")");
            }
            m_scheduled.Clear();
        }

        public void HideAllNotifications()
        {
            m_posted.Clear();
        }

        /// <summary>
        /// Only the number is stored in badge; the app icon is not changed.
        /// </summary>
        public void SetBadge(int bandgeNumber)
        {
            badge = bandgeNumber;
        }

        /// <summary>Delivers notifications to the handlers, as the device does when they arrive while the game runs.</summary>
        public void Receive(IList<ReceivedNotification> notifications)
        {
            if (OnNotificationsReceived != null)
            {
                OnNotificationsReceived(notifications);
            }
        }

        private static void Log(string message)
        {
            Debug.Log("[UTNotifications] " + message);
        }
    }
}
