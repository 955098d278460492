/*
 * Defines a serializable rank-survival record with a name, a minimum chapter, a VIP score reward
 * and a drop reward, stored under a settable id. The reference type and schema type below only tie
 * the record to the table types.
 */
using System;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class RankSurvivalMetaMivatro : ZalviRel.IDbItem
    {
        [SerializeField] private int m_id;

        public string name;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// chapterMin and rewardVIPScore both start at 1 in a new record.
        /// </summary>
        public int chapterMin = 1;

        public int rewardVIPScore = 1;

        public DB.Meta.SmallSerializables.DropReward reward;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class RankSurvivalMetaMivatroTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class RankSurvivalMetaZalviRel : ZalviRel.BaseSchema<RankSurvivalMetaMivatro>
    {
    }
}
