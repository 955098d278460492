/*
 * Keeps saved preferences per car in a dictionary keyed by car id. Read-only queries
 * (IsCarPurchased, IsCarSeen) never add entries, while setters and GetCarPrefs create one on
 * demand and seed its purchase flag from the car's meta data. Counting and iteration walk
 * CarServiceManager.allCars and test each id against this store. Changes notify subscribers
 * through Save, and a change of purchase state also raises a global CarPurchasedChangeEvent.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using Utils.CustomEvents;

namespace SaveData
{
    [Serializable]
    public class PlayerCarsSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        public Dictionary<int, Prefs.PlayerCarPrefs> m_savedCarsData = new Dictionary<int, Prefs.PlayerCarPrefs>();

        public Dictionary<int, Prefs.PlayerCarPrefs> GetCarsData()
        {
            return m_savedCarsData;
        }

        /// <summary>
        /// Calls Init on each stored entry with its key, so every entry is initialised with its car
        /// id.
        /// </summary>
        public void InitCars()
        {
            foreach (var data in m_savedCarsData)
            {
                int carId = data.Key;
                Prefs.PlayerCarPrefs carPrefs = data.Value;
                carPrefs.Init(carId);
            }
        }

        /// <summary>
        /// A car with no saved entry reads as not purchased, and no entry is created.
        /// </summary>
        public bool IsCarPurchased(int carId)
        {
            var carPrefs = GetOrCreateCarPrefs(carId, false);
            return carPrefs != null ? carPrefs.isPurchased : false;
        }

        public bool IsCarSeen(int carId)
        {
            var carPrefs = GetOrCreateCarPrefs(carId, false);
            return carPrefs != null ? carPrefs.isSeen : false;
        }

        public void SetCarSeen(int carId, bool isSeen)
        {
            GetOrCreateCarPrefs(carId, true).isSeen = isSeen;
            Save();
        }

        public Prefs.PlayerCarPrefs GetCarPrefs(int carId)
        {
            return GetOrCreateCarPrefs(carId, true);
        }

        public void SetCarPrefs(int carId, Prefs.PlayerCarPrefs carPrefs)
        {
            m_savedCarsData[carId] = carPrefs;
            Save();
        }

        /// <summary>
        /// Nothing is saved or raised when the flag already has the requested value, so repeated
        /// calls don't fire CarPurchasedChangeEvent again.
        /// </summary>
        public void SetCarPurchased(int carId, bool isPurchased)
        {
            var carPrefs = GetOrCreateCarPrefs(carId, true);
            if (carPrefs.isPurchased != isPurchased)
            {
                carPrefs.isPurchased = isPurchased;
                Save();

                GlobalEventSystem.GlobalEventSystem<CarPurchasedChangeEvent>.Raise(new CarPurchasedChangeEvent { id = carId, isPurchased = isPurchased });
            }
        }

        public int GetNumberOfPurchasedCars()
        {
            int number = 0;
            foreach (var playerCar in CarServiceManager.allCars)
            {
                if (IsCarPurchased(playerCar.id))
                    number++;
            }

            return number;
        }

        /// <summary>
        /// Walks the full car list in order and invokes the action for each car whose id is
        /// purchased here.
        /// </summary>
        public void ForEachPurchasedAndDeliveredCar(Action<PlayerCarMetaMivatro> action)
        {
            for (var i = 0; i < CarServiceManager.allCars.Count; ++i)
            {
                var playerCar = CarServiceManager.allCars[i];
                if (IsCarPurchased(playerCar.id))
                {
                    action.Call(playerCar);
                }
            }
        }

        /// <summary>
        /// With allowCreate false, a missing id yields null. With true, a new entry is created and
        /// stored, taking isPurchased from the BaseModel meta record when one exists and leaving
        /// the default otherwise. Init(carId) runs on every entry returned, whether existing or
        /// new.
        /// </summary>
        private Prefs.PlayerCarPrefs GetOrCreateCarPrefs(int carId, bool allowCreate)
        {
            Prefs.PlayerCarPrefs carPrefs;
            if (!m_savedCarsData.TryGetValue(carId, out carPrefs)) // No data, car hasnt been saved yet.
            {
                if (!allowCreate) return null;

                carPrefs = new Prefs.PlayerCarPrefs();

                var baseModel = DI.DependencyInjector.Resolve<BaseModel>();
                var carInfo = baseModel.GetById<PlayerCarMetaMivatro>(carId);
                if (carInfo != null)
                    carPrefs.isPurchased = carInfo.isPurchasedOnStartGame;

                m_savedCarsData[carId] = carPrefs;
            }

            carPrefs.Init(carId);
            return carPrefs;
        }

        public void Save()
        {
            DataInvalidatedEvent.Call(this);
        }
    }
}
