/*
 * Defines a serializable record that pairs a rating delta range with a multiplier per point,
 * stored under a settable id. The reference type and database type below add no members and only
 * tie the record to the table types.
 */
using System;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class RivalsDifficultyMultiplierMeta : ZalviRel.IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string name;
        /// <summary>
        /// ratingDeltaMin and ratingDeltaMax are two independent ints.
        /// </summary>
        public int ratingDeltaMin;
        public int ratingDeltaMax;
        public float multiplierPerPoint;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class RivalsDifficultyMultiplierMetaTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class RivalsDifficultyMultiplierMetaDatabase : ZalviRel.BaseSchema<RivalsDifficultyMultiplierMeta>
    {
    }
}
