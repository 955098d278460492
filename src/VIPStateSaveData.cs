/*
 * Stores the VIP score and one state per VIP level, kept in level order. Each state holds a level
 * number, a permanence flag, and a saved timer end and remaining duration. The last entry of the
 * list is treated as the current level. ForceSave raises DataInvalidatedEvent.
 */
using System;
using System.Collections.Generic;
using DB.Globals;
using UnityEngine;

namespace SaveData
{
    [Serializable]
    public class VIPStateSaveData : ISaveData
    {
        [Serializable]
        public class VIPLevelState
        {
            public int  level           { get; private set; }
            public bool isPermanent     { get; private set; }

            public long savedTimerEstimate { get; private set; } //время окончания
            public long savedTimerDuration { get; private set; } //оставшаяся продолжительность

            public VIPLevelState(){}
            public VIPLevelState(int level)
            {
                this.level = level;
            }

            public void SaveTimer(long duration, long estimate)
            {
                savedTimerDuration = duration;
                savedTimerEstimate = estimate;
            }

            /// <summary>
            /// Время усиления возросло, изменяем таймер
            /// </summary>
            /// <param name="duration">время, на сколько изменился таймер</param>
            public void AddTimeDuration(bool permanent, long duration)
            {
                // Once a level is permanent, or this call makes it so, later durations are ignored
                // and the timer values stay as they were.
                if(permanent || isPermanent)
                {
                    isPermanent = true;
                    return;
                }

                // Both values move by the same amount. For example, a duration of 3600 with an end
                // time of 10000 gives an end time of 13600.
                savedTimerDuration +=   duration; //новая длина таймера
                savedTimerEstimate +=   duration; //новое время финиша
            }

            public void SetPermanent(bool flag)
            {
                isPermanent = flag;
            }
        }

        public int vipScore { get; private set; } //vip-очки

        public List<VIPLevelState>  vipStatuses = new List<VIPLevelState>(); //Все ViP-уровни <id, info>

        public VIPLevelState          currentVIPState         { get { return vipStatuses.Last(); } }
        public int                    currentVIPLevel         { get { var lev = vipStatuses.Last(); return null == lev ? 0 : lev.level; }}

        public void AddVIPLevel(int level)
        {
            // AddVIPLevel expects levels added one at a time in order, each one above the last,
            // such as 1 then 2.
            Debug.Assert(vipStatuses.Count == 0 || vipStatuses.Last().level + 1 == level);
            VIPLevelState state = new VIPLevelState(level);
            vipStatuses.Add(state);
        }

        public VIPLevelState GetOrCreateVIPLevel(int level)
        {
            // Returns the existing state for that level. Otherwise it adds a new state and
            // re-sorts by level, so Last() still gives the highest level.
            VIPLevelState state =  vipStatuses.Find(ls => ls.level == level);
            if (null != state)
                return state;

            state = new VIPLevelState(level);
            vipStatuses.Add(state);
            vipStatuses.Sort((a, b) => a.level.CompareTo(b.level));
            return state;
        }

        public void SetScore(int score)
        {
            vipScore = score;
        }

        public event Action<ISaveData> DataInvalidatedEvent;

        /// <summary>
        /// Raises DataInvalidatedEvent; the setters in this class do not raise it themselves.
        /// </summary>
        public void ForceSave()
        {
            DataInvalidatedEvent?.Call(this);
        }

    }
}
