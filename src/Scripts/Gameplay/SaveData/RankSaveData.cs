/*
 * Holds the player's rank and the list of ranks whose reward has been granted. The list is created
 * on first use, and changes notify subscribers.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
    public class RankSaveData : ISaveData
    {
        public int rank { get; private set; }
        public List<int> rewardedRankList { get; private set; }

        public event Action<ISaveData> DataInvalidatedEvent;

        public RankSaveData()
        {
        }

        public void SetRank(int value)
        {
            rank = value;
            Save();
        }

        public bool IsRankRewarded(int value)
        {
            // Rank 0 always counts as rewarded. Any other rank must be in the list, and a null
            // list means no rank is.
            return value == 0 || rewardedRankList != null && rewardedRankList.Contains(value);
        }

        public void SetRankRewarded(int value)
        {
            if (rewardedRankList == null)
                rewardedRankList = new List<int>();

            // Duplicates are ignored and raise no notification.
            if (!rewardedRankList.Contains(value))
            {
                rewardedRankList.Add(value);
                Save();
            }
        }

        public void Reset()
        {
            SetRank(0);
            rewardedRankList?.Clear();
        }

        private void Save()
        {
            DataInvalidatedEvent.Call(this);
        }
    }
}
