/*
 * Bundles gold, coins, experience and item drops with VIP extras into one reward. The stored
 * amounts stay raw, and the actualCoins and actualGold getters scale them by a farming ratio on
 * read. The constructor builds every part through Init, and SetSoftRewardOnly calls Init again to
 * wipe everything except a reduced coin amount. SetFirstTry(false) strips the parts that a repeat
 * run does not receive. Clone gives a copy whose amounts and item list can change without touching
 * the source.
 */
using System;
using System.Collections.Generic;
using Gameplay;
using ZalviRel;
using UnityEngine;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class DropReward
    {
        /// <summary>
        /// The four part fields are never null after construction. Only dropItems is later set to
        /// null, by SetFirstTry(false) or by Clone when the source has none.
        /// </summary>
        public DropGold dropGold;
        public DropCoins dropCoins;
        public DropExperience dropExperience;
        public DropItems dropItems;

        public VIPService.SpecRaceWinReward specialRaceVIPReward { get; set; }
        public int vipScore { get; set; }
        /// <summary>
        /// Scales coins by the farming ratio with Mathf.RoundToInt, which rounds halves to even:
        /// 150 at ratio 0.5 gives 75, and 25 at 0.5 gives 12.
        /// </summary>
        public int actualCoins
        {
            get
            {
                int rewardValue = Mathf.RoundToInt(dropCoins.amount * m_farmingRatio);
                return rewardValue;
            }
        }
        public int actualGold
        {
            get
            {
                int rewardValue = Mathf.RoundToInt(dropGold.amount * m_farmingRatio);
                return rewardValue;
            }
        }
        /// <summary>
        /// Experience is not scaled by the farming ratio.
        /// </summary>
        public int actualExperience => dropExperience.amount;
        public bool isFirstTry => m_isFirstTry;

        /// <summary>
        /// Defaults to 1, so actual values equal the stored amounts until SetFarmingRatio is
        /// called.
        /// </summary>
        private float m_farmingRatio = 1.0f;

        private bool m_isFirstTry = true;

        public DropReward()
        {
            Init(0, 0, 0);
        }

        /// <summary>
        /// Replaces all four parts with fresh objects. Any previous items are discarded before the
        /// amounts are written.
        /// </summary>
        private void Init(int coins, int gold, int experience)
        {
            dropGold = new DropGold();
            dropCoins = new DropCoins();
            dropExperience = new DropExperience();
            dropItems = new DropItems();

            SetCoins(coins);
            SetGold(gold);
            SetExperience(experience);
        }
        public DropReward Clone()
        {
            // The parameterless constructor first builds default parts, and the initializer then
            // overwrites them. The item list is new, but its DropItem entries and
            // specialRaceVIPReward are the same references as in the source.
            DropReward result = new DropReward()
            {
                dropGold = new DropGold { amount = dropGold.amount },
                dropCoins = new DropCoins { amount = dropCoins.amount },
                dropExperience = new DropExperience { amount = dropExperience.amount },
                dropItems = dropItems != null ? new DropItems { items = dropItems.items != null ? new List<DropItem>(dropItems.items) : null } : null,
                specialRaceVIPReward = specialRaceVIPReward,
                vipScore = vipScore,
                m_farmingRatio = m_farmingRatio,
                m_isFirstTry = m_isFirstTry,
            };

            return result;

        }
        public void SetCoins(int value)
        {
            dropCoins.amount = value;
        }

        /// <summary>
        /// Ignores vipScore, the special VIP reward and the farming ratio. A null dropItems counts
        /// as having no items.
        /// </summary>
        public bool IsEmpty()
        {
            bool isEmpty = dropGold.amount == 0 && dropCoins.amount == 0 && dropExperience.amount == 0 && (dropItems == null || dropItems.isEmpty);

            return isEmpty;
        }

        public void SetGold(int value)
        {
            dropGold.amount = value;
        }

        public void SetExperience(int value)
        {
            dropExperience.amount = value;
        }

        public void SetFarmingRatio(float farmingRatio)
        {
            m_farmingRatio = farmingRatio;
        }

        /// <summary>
        /// Floors the scaled coins, resets gold, experience and items, then rounds coins up to a
        /// multiple of 50. For example, 130 coins at ratio 0.5 gives 65 and then 100. The farming
        /// ratio, vipScore and the special reward are left as they are.
        /// </summary>
        public void SetSoftRewardOnly(float softRewardRatio)
        {
            int amount = Mathf.FloorToInt(dropCoins.amount * softRewardRatio);

            Init(amount, 0, 0);
            RoundUpCoins(50);
        }

        /// <summary>
        /// Coins and gold are kept on a repeat try. A later call with true does not restore the
        /// cleared parts.
        /// </summary>
        public void SetFirstTry(bool isFirstTry)
        {
            m_isFirstTry = isFirstTry;

            if (!isFirstTry)
            {
                SetExperience(0);
                dropItems = null;
                vipScore = 0;
                specialRaceVIPReward = null;
            }
        }

        /// <summary>
        /// Rounds coins up to the next multiple of step: 120 with step 50 gives diff 100 and rem
        /// 20, so the result is 150, while 100 stays 100. A negative amount has a non-positive
        /// remainder and moves toward zero, so -20 becomes 0. A step of zero or less changes
        /// nothing.
        /// </summary>
        public void RoundUpCoins(int step = 50)
        {
            if (step > 0)
            {
                int amount = dropCoins.amount;

                int diff = (amount / step) * step;
                int rem = amount % step;

                dropCoins.amount = rem > 0 ? diff + step : diff;
            }
        }

        public override string ToString()
        {
            // Shows the scaled gold and coins, not the stored amounts.
            return string.Format("DropReward: gold = {0}, coins = {1}, experience = {2}, {3}, vip = {4}, vip special = {5}, farmingRatio: {6}",
                actualGold, actualCoins, actualExperience,
                dropItems != null ? dropItems.ToString() : "none",
                vipScore,
                specialRaceVIPReward != null ? specialRaceVIPReward.vipScore : 0,
                m_farmingRatio);
        }

        /// <summary>
        /// Returns null rather than an empty list when there are no items. InventoryUtils fills the
        /// new list from the drop items.
        /// </summary>
        public List<InventoryItem> GetInventoryItems(bool isPreview = false)
        {
            if (dropItems != null && !dropItems.isEmpty)
            {
                var items = new List<InventoryItem>();

                InventoryUtils.GenerateItems(items, dropItems, isPreview);

                return items;
            }

            return null;
        }

        /// <summary>
        /// Returns false when no ids are passed or when dropItems is null. Otherwise it looks up
        /// each non-null item's id among stringIds and stops at the first hit.
        /// </summary>
        public bool HasAnyDrop(params string[] stringIds)
        {
            int cntStrings = stringIds.Length;

            if (cntStrings == 0 || dropItems == null)
            {
                return false;
            }

            for (int idx = 0, cnt = dropItems.items.Count; idx < cnt; ++idx)
            {
                DropItem item = dropItems.items[idx];

                if (item != null && !item.stringId.IsNullOrEmtpy() && GeneralExtensions.IndexOf(stringIds, item.stringId) >= 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
