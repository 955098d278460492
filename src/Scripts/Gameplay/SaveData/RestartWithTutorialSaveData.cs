/*
 * Holds one flag telling whether the game should restart with the tutorial, true by default, and
 * notifies subscribers when it is set.
 */
using System;

namespace SaveData
{
    public class RestartWithTutorialSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        public bool shouldRestartWithTutorial { get; private set; }

        public RestartWithTutorialSaveData()
        {
            shouldRestartWithTutorial = true; // Первый запуск.
        }

        public void SetShouldRestartWithTutorial(bool shouldRestartWith)
        {
            shouldRestartWithTutorial = shouldRestartWith;
            DataInvalidatedEvent.Call(this);
        }
    }
}
