/*
 * Remembers the last selected car id, which is 36 until set; every set raises
 * DataInvalidatedEvent, even for the same id.
 */
using System;

namespace SaveData
{
    public class CarSelectionSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;
        public int lastCarSelectedId { get; private set; }

        public CarSelectionSaveData()
        {
            lastCarSelectedId = 36;
        }

        public void SetLastCarSelected(int id)
        {
            lastCarSelectedId = id;
            DataInvalidatedEvent?.Invoke(this);
        }
    }
}
