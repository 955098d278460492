/*
 * Tracks current and maximum fuel. Every mutator clamps current fuel to the global cap
 * maxAllowedCurFuel and raises DataInvalidatedEvent through ForceSave.
 */
using System;
using DB.Globals;
using UnityEngine;

namespace SaveData
{
    [Serializable]
    public class FuelStateSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        #region Serialized fields
        public int currentFuel { get; private set; }
        public int maxFuel { get; private set; }
        public int remainingFuel
        {
            get
            {
                // Maximum minus current, kept within [0, maxFuel]: max 10 with current 7 gives 3,
                // and with current 12 gives 0.
                return Mathf.Clamp(this.maxFuel - this.currentFuel, 0, this.maxFuel);
            }
        }
        #endregion
        
        public FuelStateSaveData()
        {
            // Falls back to 10 when GlobalParams.instance is null; ClampFuel has no such fallback.
            maxFuel = GetDefaultMaxFuel();
            currentFuel = maxFuel;
        }

        public void AddFuel(int fuel, bool clampMax)
        {
            currentFuel += fuel;
            ClampFuel();
            // The global cap may allow more than maxFuel, so clampMax adds a second limit. For
            // example, max 10 and current 8 plus 5 gives 13 under the global cap, then 10.
            if (clampMax)
            {
                if (currentFuel > maxFuel)
                    currentFuel = maxFuel;
            }
            ForceSave();
        }

        public void UpgradeFuelMax(int ammount)
        {
            maxFuel += ammount;
            // Raising the maximum does not add fuel.
            ClampFuel();
            ForceSave();
        }

        public void SetFuel(int fuel)
        {
            currentFuel = fuel;
            ClampFuel();
            ForceSave();
        }

        private void ClampFuel()
        {
            currentFuel = Mathf.Clamp(currentFuel, 0, GlobalParams.instance.fuelParams.maxAllowedCurFuel);
        }

        public bool IsFuelFull()
        {
            return currentFuel >= maxFuel;
        }

        private int GetDefaultMaxFuel()
        {
            if (GlobalParams.instance == null) return 10;
            return GlobalParams.instance.fuelParams.initialFuelMaxSize;
        }

        public void ForceSave()
        {
            DataInvalidatedEvent?.Invoke(this);
        }
    }
}
