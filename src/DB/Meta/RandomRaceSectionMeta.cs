/*
 * Stores one serializable random-race section record: its section id, localization key, base
 * rating, rating range, reset time and gold cost, stage count and a color. The reference type and
 * database type below add no members and tie the record to the table types.
 */
using System;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class RandomRaceSectionMeta : ZalviRel.IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string name;
        public int sectionId;
        public string nameLocKey;

        public int baseRating;
        public int resetTimeSeconds;

        /// <summary>
        /// ratingRangeMin and ratingRangeMax are kept as two independent ints.
        /// </summary>
        public int ratingRangeMin;
        public int ratingRangeMax;

        public int resetGoldCost;

        /// <summary>
        /// A new record has 20 stages unless stored data sets another count.
        /// </summary>
        public int numStages = 20;

        /// <summary>
        /// The default color has an alpha of 0.
        /// </summary>
        public Color color = new Color(0.03448272f, 1, 0, 0);

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class RandomRaceSectionMetaTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class RandomRaceSectionMetaDatabase : ZalviRel.BaseSchema<RandomRaceSectionMeta>
    {
    }
}
