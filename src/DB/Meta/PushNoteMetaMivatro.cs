/*
 * Local push note record with a name, a message that may be a localization key, a time in minutes
 * and a repeat interval in minutes.
 */
using System;
using ZalviRel;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class PushNoteMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public string name;
        public string message;
        public int timeMinutes;
        public int repeatEveryMinutes;

        /// <summary>
        /// Qualifies only with a positive timeMinutes and a non-empty message; zero or negative
        /// time fails.
        /// </summary>
        public bool IsValidTimeTriggeredLocalNote()
        {
            return timeMinutes > 0 && !string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Null or empty gives an empty string; otherwise the LocDB text when message is a known
        /// key, else the raw message.
        /// </summary>
        public string SafeGetMessageString()
        {
            if (string.IsNullOrEmpty(message))
            {
                return string.Empty;
            }
            return LocDB.HasKey(message) ? LocDB.Get(message) : message;
        }

        public override string ToString()
        {
            return $"#{id}: {name}";
        }
    }
}
