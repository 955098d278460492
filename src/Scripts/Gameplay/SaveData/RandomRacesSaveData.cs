/*
 * Records results of random-race stages as a list of entries, each tagged with a chain id, a
 * section id and a rating. Lookups match on the chain and section id pair, and additions and
 * removals notify subscribers.
 */
using System;
using System.Collections.Generic;
using SavableData;

namespace SaveData
{
    [Serializable]
    public class RandomRacesSaveData : ISaveData
    {
        public List<RandomStageData> curStages; // past stages results rank, id

        public event Action<ISaveData> DataInvalidatedEvent;

        public RandomRacesSaveData()
        {
            curStages = new List<RandomStageData>(30);
        }

        /// <summary>
        /// Returns the first entry matching both ids, or null when there is none.
        /// </summary>
        public RandomStageData GetCurrentStageData(int chainId, int sectionId)
        {
            var stage = curStages.Find(s => (s.sectionId == sectionId && s.chainId == chainId));
            return stage;
        }

        public int GetStagesCount(int sectionId)
        {
            return curStages.GetCount(s => s.sectionId == sectionId);
        }

        public void ResetCurrentStageData(int chainId, int sectionId)
        {
            RandomStageData curStageData = GetCurrentStageData(chainId, sectionId);
            // Save runs only when an entry was actually removed.
            if (curStageData != null)
            {
                curStages.Remove(curStageData);
                Save();
            }
        }

        /// <summary>
        /// The passed entry is tagged with the ids and rating before AddOnce, so the lookup by
        /// chain and section id finds it afterwards.
        /// </summary>
        public void SetCurrentStageData(RandomStageData stageData, int chainId, int sectionId, int rating)
        {
            stageData.rating = rating;
            stageData.chainId = chainId;
            stageData.sectionId = sectionId;
            curStages.AddOnce(stageData);
            Save();
        }

        public void Save()
        {
            DataInvalidatedEvent.Call(this);
        }
    }
}
