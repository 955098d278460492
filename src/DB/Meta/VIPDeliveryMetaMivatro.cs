/*
 * Serializable VIP delivery record: a level, a duration in days and seconds or a permanent flag, a
 * reason, two prices and a shop item id.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Enums;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class VIPDeliveryMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        /// <summary>
        /// Starts at level 1 for newly created records; ToString shows the level after the id.
        /// </summary>
        public int level = 1;
        public int durationDays;
        public int durationSeconds;
        public bool permanent;
        public VIPReasonForAdding reason;
        public int price;
        public int hardPrice;
        public int shopItemId;

        public override string ToString()
        {
            return $"#{id}: {level}";
        }
    }
}
