/*
 * Stores the id of the last selected map, starting at 1, and notifies subscribers when a map is
 * selected.
 */
using System;

namespace SaveData
{
    public class SelectedMapSaveData : ISaveData
    {
        public int lastMapId { get; private set; }

        public event Action<ISaveData> DataInvalidatedEvent;

        public SelectedMapSaveData()
        {
            lastMapId = 1;
        }

        public void SelectMap(int id)
        {
            lastMapId = id;
            DataInvalidatedEvent.Call(this);
        }
    }
}
