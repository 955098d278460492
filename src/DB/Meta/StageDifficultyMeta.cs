/*
 * Defines a serializable stage difficulty record: a localization key, a color, a rating delta
 * range and a unified difficulty value, under a settable id. The reference type and database type
 * below add no members.
 */
using System;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class StageDifficultyMeta : ZalviRel.IDbItem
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
        /// A new record starts with this key and a white color whose alpha is 0, unless stored data
        /// replaces them.
        /// </summary>
        public string difficultyLocKey = "#difficulty_normal";
        public Color color = new Color(1, 1, 1, 0);

        /// <summary>
        /// ratingDeltaMin and ratingDeltaMax are two independent ints.
        /// </summary>
        public int ratingDeltaMin;
        public int ratingDeltaMax;

        public DB.Enums.UnifiedDifficulty unifiedDifficulty;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class StageDifficultyMetaTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class StageDifficultyMetaDatabase : ZalviRel.BaseSchema<StageDifficultyMeta>
    {
    }
}
