/*
 * Stores named timers as duration and start-time pairs, announcing changes through
 * DataInvalidatedEvent so the owning save manager persists them.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
    [System.Serializable]
    public class TimeTrackerInfoNode
    {
        public long duration;
        public long startTime;
    }

    public class TimeTrackerSaveData : ISaveData
    {
        public TimeTrackerSaveData()
        {
            estimatedTimes = new Dictionary<string, TimeTrackerInfoNode>();
        }

        /// <summary>
        /// Replaced wholesale by FilterByName, so references taken before filtering still point at
        /// the old dictionary.
        /// </summary>
        public Dictionary<string, TimeTrackerInfoNode> estimatedTimes { get; private set; }

        public event Action<ISaveData> DataInvalidatedEvent;// announces, that somebody modified saveData

        /// <summary>
        /// Keeps only entries whose key passes validationFunc and raises the event only if
        /// something was removed: with five timers of which three pass, two are dropped and a save
        /// is raised, while with all five passing nothing is raised.
        /// </summary>
        public void FilterByName(Func<string, bool> validationFunc)
        {
            var filteredOffersEndTime = new Dictionary<string, TimeTrackerInfoNode>();
            foreach (var pair in estimatedTimes)
            {
                if (validationFunc.Invoke(pair.Key))
                {
                    filteredOffersEndTime.Add(pair.Key, pair.Value);
                }
            }
            var restoredCertificatesCount = estimatedTimes.Count - filteredOffersEndTime.Count;
            estimatedTimes = filteredOffersEndTime;
            if (restoredCertificatesCount > 0)
            {
                GeneralExtensions.Call<ISaveData>(DataInvalidatedEvent, this);
            }
        }

        public void AddTimerNode(string key, TimeTrackerInfoNode node)
        {
            // Dictionary.Add throws on an existing key, so a timer name can be added only once.
            estimatedTimes.Add(key, node);
            GeneralExtensions.Call<ISaveData>(DataInvalidatedEvent, this);
        }

        public void ForceSave()
        {
            // Lets callers persist after changing nodes in place, which raises nothing by itself.
            GeneralExtensions.Call<ISaveData>(DataInvalidatedEvent, this);
        }
    }
}
