/*
 * Tracks the current X-race stage id, the attempts left on it, and an initially-locked flag. Every
 * change goes through SetAttemptsLeft or Save, which raise DataInvalidatedEvent.
 */
using System;

namespace SaveData
{
    [System.Serializable]
    public class XRacesSaveData : ISaveData
    {
        public int                          stageId { get; private set; }  //Текущий этап
        public int                  attemptsLeft    { get; private set; }  //Сколько попыток осталось
        public bool                 initiallyLocked     { get; private set; }

        public event Action<ISaveData> DataInvalidatedEvent;

        public XRacesSaveData()
        {
        }

        void SetAttemptsLeft(int stageId, int attemptsLeft)
        {
            this.stageId = stageId;
            // Attempts never drop below 0. For example, decreasing from 0 stores 0.
            this.attemptsLeft = Math.Max(0, attemptsLeft); //особо не важно
            Save();
        }

        public void ResetAttempts()
        {
            // Does nothing while stageId is 0 or negative; otherwise it clears the lock flag and
            // refills attempts to XRace.xRaceMaxAttempts.
            if(stageId > 0)
            {
                initiallyLocked = false;
                SetAttemptsLeft(this.stageId, XRace.xRaceMaxAttempts);
            }
        }

        public void SetInitiallyLocked(int stageId)
        {
            SetAttemptsLeft(stageId, XRace.xRaceMaxAttempts);
            initiallyLocked = true;
            // A second Save is needed because SetAttemptsLeft already saved before the flag was
            // set.
            Save();
        }

        /// <returns> Осталось попыток после декремента </returns>
        public int DecreaseAttempts(int stageId)
        {
            initiallyLocked = false; //любой декремент снимает ограничение блокировки
            // A decrease on the stored stage subtracts one, for example 3 to 2. A different stage
            // starts again from xRaceMaxAttempts minus one and becomes the stored stage.
            if(this.stageId == stageId)  //своевременно завершились все попытки
            {
                SetAttemptsLeft(stageId, attemptsLeft - 1);
            }
            else //был пропуск предыдущей попытки
            {
                SetAttemptsLeft(stageId, XRace.xRaceMaxAttempts - 1);
            }

            return GetAttemptsLeft();
        }

        public int GetCurrentStageId()
        {
            return stageId;
        }

        public int GetAttemptsLeft()
        {
            return attemptsLeft;
        }

        public void Save()
        {
            DataInvalidatedEvent?.Call(this);
        }

    }
}
