/*
 * Describes one store item: its type, its platform product ids, bonuses, cost, a container id and
 * an optional timeout, along with helpers that classify the item and manage its timeout timer. The
 * timer helpers call TimeTracker.instance with a name built from the item's name.
 * StartTimeOutTimer creates the timer, GetTimeoutLeft and IsTimeOver read it, and
 * RemoveTimoutTimer deletes it. Each of them does nothing, or returns 0 or false, when
 * timeOutMinutes is not positive or the tracker instance check fails. The container id is looked
 * up in the container table, by default the one on DatabasesAccessor.
 */
using System;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class StoreItemMetaMivatro : ZalviRel.IDbItem
    {
        /// <summary>
        /// IsSpecialOfferCar treats this -1 default as "no car".
        /// </summary>
        public int carId = -1;
        public string name;

        public string description;

        public StoreItemType itemType;

        public bool innerProduct;
        public string storeItemId;
        public string overrideIOSId;
        public string overrideGPId;

        public int moneyBonus;
        public int goldBonus;

        public FuelBonusType fuelBonusType;
        public int fuelBonus;

        public int bonusPercent;
        public int bonusPriority;

        public bool isOneTimerOffer;

        public CostType costType;
        public int costValue;

        public int timeOutMinutes;

        [SerializeField] public int container;

        public int vipScore;
        public int sort;

        /// <summary>
        /// Excluded from serialization, so it holds only a runtime quantity, which starts at 1 in a
        /// new object.
        /// </summary>
        [NonSerialized]
        public int countToBuy = 1;

        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;

        /// <summary>
        /// Checks whether the container id exists in the given table. When db is null it uses the
        /// accessor's table, captured when this record was constructed.
        /// </summary>
        public bool HasContainer(ContainerMetaZalviRel db = null)
        {
            if (db == null)
            {
                db = m_DBAccessorRef.dbContainerMetaMivatro;
            }
            return db.ContainsElementById<ContainerMetaMivatro>(container);
        }

        /// <summary>
        /// Looks up the same container id that HasContainer checks, using the same fallback table.
        /// </summary>
        public ContainerMetaMivatro GetContainer(ContainerMetaZalviRel db = null)
        {
            if (db == null)
            {
                db = m_DBAccessorRef.dbContainerMetaMivatro;
            }
            return db.GetElementById<ContainerMetaMivatro>(container);
        }


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }

        /// <summary>
        /// Returns the raw name, so the name also serves as the localization key.
        /// </summary>
        public string GetNameLocKey()
        {
            return name;
        }

        public bool IsRewardItem()
        {
            return itemType == StoreItemType.Reward;
        }

        /// <summary>
        /// Built once from name and then kept. Because "StoreItem_" + name is never empty, it is
        /// not rebuilt, and a later change to name does not change it.
        /// </summary>
        private string m_cachedTimerName;

        public string GetTimerName()
        {
            if (string.IsNullOrEmpty(m_cachedTimerName))
            {
                m_cachedTimerName = "StoreItem_" + name;
            }
            return m_cachedTimerName;
        }

        public bool HasTimeout()
        {
            return timeOutMinutes > 0;
        }

        /// <summary>
        /// True for a Special item with a car or a Special item named as a mechanic offer. A
        /// Special item that matches neither does not count.
        /// </summary>
        public bool IsSpecialOffer()
        {
            return (IsSpecialOfferCar() || IsSpecialOfferMechanic());
        }

        public bool IsSpecialOfferCar()
        {
            return itemType == StoreItemType.Special && carId != -1;
        }

        public bool IsSpecialOfferMechanic()
        {
            // Matches any name that contains "mech", compared case-sensitively.
            return itemType == StoreItemType.Special && name.Contains("mech");
        }

        public int GetTimeoutLeft()
        {
            if (HasTimeout() && (bool)TimeTracker.instance)
            {
                // The int cast truncates the tracker's remaining time to whole seconds.
                int secondsLeft = (int)TimeTracker.instance.GetTimeLeft(GetTimerName(), true);
                return secondsLeft;
            }

            return 0;
        }

        public void StartTimeOutTimer()
        {
            if (HasTimeout() && (bool)TimeTracker.instance)
            {
                // Multiplying by 60L keeps the product a long; 90 minutes becomes 5400 seconds.
                long secondsLeft = timeOutMinutes * 60L;
                TimeTracker.instance.SetupTimer(GetTimerName(), secondsLeft);
            }
        }

        public void RemoveTimoutTimer()
        {
            if (HasTimeout() && (bool)TimeTracker.instance)
            {
                TimeTracker.instance.RemoveTimer(GetTimerName());
            }
        }

        public bool DoesTimerExist()
        {
            if (HasTimeout() && (bool)TimeTracker.instance)
            {
                return TimeTracker.instance.DoesTimerExist(GetTimerName());
            }

            return false;
        }

        public bool IsTimeOver()
        {
            // An item with a timeout whose timer was never started, or was removed, is not over.
            // Only an existing timer with 0 or fewer seconds left counts as over.
            if (HasTimeout() && DoesTimerExist())
            {
                return GetTimeoutLeft() <= 0;
            }
            //else it cannot be 'over'
            return false;
        }
    }

    [System.Serializable]
    public class StoreItemMetaMivatroTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class StoreItemMetaZalviRel : ZalviRel.BaseSchema<StoreItemMetaMivatro>
    {
    }
}
