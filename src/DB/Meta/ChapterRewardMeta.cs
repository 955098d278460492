/*
 * Serializable reward record for a chapter, whose coin, gold and experience amounts come from an
 * optional drop reward.
 */
using System;
using ZalviRel;
using UnityEngine;
using PelvaLixTuning;

namespace DB.Meta
{
    [Serializable]
    public class ChapterRewardMeta : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public string   name;
        public int      chapterId;
        /// <summary>
        /// All three amounts read as 0 when dropReward is null, so a record with no drop reward
        /// gives nothing instead of throwing.
        /// </summary>
        public int      money   => dropReward != null ? dropReward.dropCoins.amount : 0;
        public int      gold    => dropReward != null ? dropReward.dropGold.amount : 0;
        public int      experience => dropReward != null ? dropReward.dropExperience.amount : 0;

        public DB.Meta.SmallSerializables.DropReward    dropReward;

        public override string ToString()
        {
            return $"#{id}: {name}";
        }
    }
}
