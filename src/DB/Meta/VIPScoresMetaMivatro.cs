/*
 * Serializable record giving a score for a named event, tied to a race type and an extra
 * dataValue.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;
using PelvaLixTuning;

namespace DB.Meta
{
    [Serializable]
    public class VIPScoresMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public string eventName;
        public int score;
        public RaceType raceType;
        public int dataValue;

        /// <summary>
        /// Labels the record by eventName, not by score.
        /// </summary>
        public override string ToString()
        {
            return $"#{id}: {eventName}";
        }
    }
}
