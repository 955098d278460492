/*
 * Records, per car id, which car-parts packs of level 3 or 4 have expired, keeping one list per
 * level, and notifies subscribers when a new id is added.
 */
using System;
using System.Collections.Generic;

namespace SaveData
{
    public class SalesSaveData : ISaveData
    {
        public List<int> expiredCarPartsPacks3 = new List<int>();
        public List<int> expiredCarPartsPacks4 = new List<int>();

        public event Action<ISaveData> DataInvalidatedEvent;

        public void AddExpiredCarPartsPack(int carId, int packLevel)
        {
            // && binds tighter than ||, so each level is tested against its own list. Save runs
            // only when AddOnce reports an add, and levels other than 3 and 4 are ignored.
            if (packLevel == 3 && expiredCarPartsPacks3.AddOnce(carId) ||
                (packLevel == 4 && expiredCarPartsPacks4.AddOnce(carId)))
            {
                Save();
            }
        }

        public bool IsCarPartsPackExpired(int carId, int packLevel)
        {
            // Any level other than 3 or 4 reads as not expired.
            if (packLevel == 3 && expiredCarPartsPacks3.Contains(carId) ||
                (packLevel == 4 && expiredCarPartsPacks4.Contains(carId)))
            {
                return true;
            }

            return false;
        }

        private void Save()
        {
            DataInvalidatedEvent.Call(this);
        }
    }
}
