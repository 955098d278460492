/*
 * Stores an experience total and the levels whose reward was given, raising DataInvalidatedEvent
 * when either changes. The methods use exp and rewardedLevels, and rewardedLevels stays null until
 * the first level is marked.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
    public class ExperienceSaveData : ISaveData
    {
        #region Events

        public event Action<ISaveData> DataInvalidatedEvent;

        #endregion

        #region Serialized fields

        public int experience { get; private set; }
        public List<int> rewardedLevelsList { get; private set; }

        #endregion


        #region Constructor
        public ExperienceSaveData()
        {
        }
        #endregion

        #region Public API

        public int exp { get; private set; }

        public List<int> rewardedLevels { get; private set; }
        
        public void SetExperience(int exp)
        {
            this.exp = exp;
            Save();
        }

        public int GetExperience()
        {
            return this.exp;
        }

        public bool IsLevelRewarded(int level)
        {
            // A null list means no level has been rewarded.
            return (rewardedLevels != null) && rewardedLevels.Contains(level);
        }

        public void SetLevelRewarded(int level)
        {
	        if (rewardedLevels == null)
	        {
						rewardedLevels = new List<int>();
	        }

					// A level already present is ignored without saving.
					if (!rewardedLevels.Contains(level))
            {
                rewardedLevels.Add(level);
                Save();
            }
        }

        /// <summary>
        /// Only SetExperience raises the event here; the list is then cleared in place with no
        /// further event.
        /// </summary>
        public void Reset()
        {
            SetExperience(0);
            if (rewardedLevels != null)
            {
                rewardedLevels.Clear();
            }
        }

        #endregion

        #region Private functions

        void Save()
        {
            DataInvalidatedEvent?.Invoke(this);
        }

        #endregion
    }
}
