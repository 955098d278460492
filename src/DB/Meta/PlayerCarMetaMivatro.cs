/*
 * Player car record: name and prefab name, level and stage id, sort key, visibility and ownership
 * flags, credit and gold prices, base rating, car class, delivery time, drawing and part counts,
 * default color and wheel cap ids, price multipliers and police visual data.
 */
using System;
using System.Collections.Generic;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class PlayerCarMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public string name;
        public string prefabName;
        public int level;
        public int stageId;
        public int sort;
        /// <summary>
        /// Field initializers make a record built in code visible and give both multipliers a
        /// neutral 1; deserialized values replace them.
        /// </summary>
        public bool isVisible = true;
        public bool isHardCodedCar;
        public bool isPurchasedOnStartGame;
        public int creditsCost;
        public int goldCost;
        public int baseRating;
        public CarClass carClass;
        public int deliveryTime;
        public int drawingsCount;
        public List<int> carPartsRequiredCounts;
        public int defaultColorId;
        public int defaultWheelCapId;
        public float colorPriceMultiplier = 1f;
        public float upgradePriceMultiplier = 1f;
        public VisualPoliceCarData policeVisual;

        public override string ToString()
        {
            return $"#{id}: {name}";
        }
    }
}
