/*
 * Keeps the ids of viewed monologues in a list and raises DataInvalidatedEvent when the list
 * changes.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
    public class ViewedMonologuesSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        public List<int> viewedMonologues = new List<int>();


        
        public List<int> GetMonologuesData()
        {
            return viewedMonologues;
        }

        public bool IsMonologueViewed(int monologueId)
        {
            return viewedMonologues.Contains(monologueId);
        }

        public void SetMonologueViewed(int monologueId)
        {
            // Repeated ids are ignored, so each id appears once and an already-viewed id triggers
            // no event.
            if (!viewedMonologues.Contains(monologueId))
            {
                viewedMonologues.Add(monologueId);
                SendValidationEvent();
            }
        }

        public void ClearMonologueData()
        {
            viewedMonologues.Clear();
            SendValidationEvent();
        }

        void SendValidationEvent()
        {
            DataInvalidatedEvent?.Call(this);
        }
    }
}
