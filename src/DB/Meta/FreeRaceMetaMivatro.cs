/*
 * Free race record keyed by id, holding a string id, a sort order, a cost type and value, a store
 * item id and a list of checkpoints.
 */
using System;
using System.Collections.Generic;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class FreeRaceMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public string stringId;
        public int order;
        public CostType costType;
        public int costValue;
        public string storeItemId;
        public List<CheckPointInfo> checkPoints;

        /// <summary>
        /// Prints the id and stringId, in the form "#3: " followed by stringId.
        /// </summary>
        public override string ToString()
        {
            return $"#{id}: {stringId}";
        }
    }
}
