/*
 * Stores car mechanic records and marks one purchased by its meta id, raising DataInvalidatedEvent
 * only when a record matches.
 */
using UnityEngine.Scripting;
using System.Collections.Generic;
using System;
using DB.Meta.NonStatic;

namespace SaveData
{
    public class CarMechanicSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        #region Serialized Fields
        public List<CarMechanicData> m_mechanics;
        #endregion // Serialized Fields


        #region Methods
        public CarMechanicSaveData()
        {
            m_mechanics = new List<CarMechanicData>();
        }

        public CarMechanicData FindMechanic(int id)
        {
            // Returns the first record whose meta.id matches, or null when none does.
            return m_mechanics.Find(m => m.meta.id == id);
        }
        
        public void SetPurchased(int id)
        {
            CarMechanicData mechanic = FindMechanic(id);
            // An unknown id changes nothing and does not save.
            if (mechanic != null)
            {
                mechanic.isPurchased = true;
                Save();
            }
        }

        private void Save()
        {
            DataInvalidatedEvent?.Invoke(this);
        }

        #endregion
    }
}
