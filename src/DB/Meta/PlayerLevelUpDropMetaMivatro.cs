/*
 * Level-up drop record pairing an id with a DropReward; ToString prints the id and the
 * DropReward's own string form.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class PlayerLevelUpDropMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public DropReward dropReward;

        public override string ToString()
        {
            return $"#{id}: {dropReward}";
        }
    }
}
