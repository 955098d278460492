/*
 * Stores one serializable record of difficulty steps for a stage type: bonus and penalty steps for
 * time and for traffic, under a settable id. The reference type and database type beside it add no
 * members of their own and tie the record into the table types.
 */
using System;
using DB.Meta.SmallSerializables;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class SoloStagesDifficultyModsMeta : ZalviRel.IDbItem
    {
        [SerializeField] private int m_id;
        public string name;

        public StageType stageType;
        /// <summary>
        /// All four step values are floats, and each starts at 0 in a new record.
        /// </summary>
        public float bonusTimeModStep;
        public float penaltyTimeModStep;
        public float bonusTrafficModStep;
        public float penaltyTrafficModStep;

        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class SoloStagesDifficultyModsMetaTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class SoloStagesDifficultyModsMetaDatabase : ZalviRel.BaseSchema<SoloStagesDifficultyModsMeta>
    {
    }
}
