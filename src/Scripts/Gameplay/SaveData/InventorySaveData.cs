/*
 * Holds inventory items and a starting-container flag; Set and SetStartingContainerReceived raise
 * DataInvalidatedEvent.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
    [System.Serializable]
    public class InventorySaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        #region Serialized fields
        public List<InventoryItem> items = new List<InventoryItem>();
        public bool startingContainerReceived;
        #endregion


        public InventorySaveData()
        {
        }

        /// <summary>
        /// Returns the stored list itself, so edits made through it raise no event.
        /// </summary>
        public List<InventoryItem> Get()
        {
            return items;
        }

        public void Set(List<InventoryItem> items)
        {
            this.items = items;
            Save();
        }

        void Save()
        {
            DataInvalidatedEvent?.Invoke(this);
        }

        public void SetStartingContainerReceived()
        {
            startingContainerReceived = true;
            Save();
        }

        /// <summary>
        /// Replaces the list and clears the flag without raising the event.
        /// </summary>
        public void Reset()
        {
            startingContainerReceived = false;
            items = new List<InventoryItem>();
        }
    }
}
