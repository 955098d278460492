/*
 * Serializable record for a car mechanic offer: an icon, a localization id, two sort keys, a cost
 * given as type plus amount, and special-pack data linked to a shop item id.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class CarMechanicMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public string       icon;
        public int          baseSort;
        public int          ownedSort;
        public string       nameLocId;
        public CostType     costType;
        public int          costValue;
        public bool         isSpecialPack;
        public int          specialDiscount;
        public int          shopItemId;
        
        /// <summary>
        /// Uses icon as the label because the record has no name field.
        /// </summary>
        public override string ToString()
        {
            return $"#{id}: {icon}";
        }
    }
}
