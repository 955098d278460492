/*
 * Serializable per-level VIP record of boost amounts, limits on mechanics and free boosters, and
 * three delivery ids.
 */
using System;
using ZalviRel;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class VIPLevelsMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }
        
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public int upgradeDeliveryBoost;
        public int maxMechanics;
        public int fuelRestoreBoost;
        public int softIncomeBoost;
        public int maxFreeBoosters;
        /// <summary>
        /// Plain ints rather than TableRef lists, so nothing in this class resolves or checks the
        /// records they name.
        /// </summary>
        public int delivery30scoreId;
        public int delivery30realId;
        public int deliveryPermRealId;

        public override string ToString()
        {
            return $"#{id}: {upgradeDeliveryBoost}";
        }
    }
}
