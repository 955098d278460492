/*
 * Keeps store state: the ids of one-time offers bought, a count of real-money purchases, the next
 * rewarded-ad index, and whether the free-cash video was watched.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
	public class IapStoreSaveData : ISaveData
	{
		
		#region Serialized fields
		public bool cashForFreeHasBeenWatched;
		public int nextRewardAdsIndex { get; private set; }
		public List<string> oneTimerOffersBought = new List<string>();
		public int realMoneySpendedTimes { get; private set; }
		#endregion
		#region Derived fields

		public event Action<ISaveData> DataInvalidatedEvent;
		#endregion

		public void SetOneTimeOfferBought(string storeItemId)
		{
			// A repeated id is ignored without raising DataInvalidatedEvent.
			if (!oneTimerOffersBought.Contains(storeItemId))
			{
				oneTimerOffersBought.Add(storeItemId);
				DataInvalidatedEvent?.Invoke(this);
			}
		}
		
		public void OnBuyedForRealMoney()
		{
			// Unlike the flag setters, this raises the event on every call.
			realMoneySpendedTimes++;
			DataInvalidatedEvent?.Invoke(this);
		}

		public void SetNextRewardAdsIndex(int value)
		{
			nextRewardAdsIndex = value;
			DataInvalidatedEvent?.Invoke(this);
        }

        public bool IsOneTimeOfferBought (string storeItemId)
        {
            return oneTimerOffersBought.Contains(storeItemId);
        }

        public void SetCashForFreeVideoHasBeenWatched()
        {
            // Set once; later calls change nothing and raise no event.
            if (!cashForFreeHasBeenWatched)
            {
                cashForFreeHasBeenWatched = true;
                DataInvalidatedEvent?.Invoke(this);
            }
        }
	}
}
