/*
 * Wheels record linked to a car by carId, with three integer levels, level1 to level3; ToString
 * prints the id and carId rather than a name.
 */
using System;
using ZalviRel;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class PlayerCarWheelsMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public int carId;
        public int level1;
        public int level2;
        public int level3;

        public override string ToString()
        {
            return $"#{id}: {carId}";
        }
    }
}
