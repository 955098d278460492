/*
 * Save data that raises an event when it becomes invalidated.
 */
using System;

namespace SaveData
{
    public interface ISaveData
    {
        event Action<ISaveData> DataInvalidatedEvent;
    }
}
