/*
 * Inventory item record with an id, a string id, an InventoryItemType and a cost value; ToString
 * prints the id and string id, as "#5: " followed by stringId.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Enums;

namespace DB.Meta
{
    [Serializable]
    public class InventoryMetaMivatro : IDbItem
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
        public InventoryItemType type;
        public int costValue;

        public override string ToString()
        {
            return $"#{id}: {stringId}";
        }
    }
}
