/*
 * Holds one loaded instance per save-data type. Each type is loaded lazily on first Get, or
 * eagerly for every ISaveData class in the assembly. When an instance raises DataInvalidatedEvent,
 * it is persisted through the serializer and SaveDataInvalidated is raised. When
 * PlayerDataWillBeUpdatedFromServerEvent arrives, selected local values are copied into the
 * incoming data: login token, language, Facebook link, device-specific input schemes and running
 * offer timers. Inventory is reset when the server has none. SetCurrentSavedData then installs the
 * replacement set, saves each entry and stamps the game version.
 */
using System.Collections.Generic;
using System.Reflection;
using GlobalEventSystem;
using SimpleJSON;
using UnityEngine;
using Utils.CustomEvents;

namespace SaveData
{
    public class SaveDataManager
    {
        /// <summary>
        /// Each value stored here is subscribed to OnSavedDataInvalidated, so a change to a loaded
        /// object saves it.
        /// </summary>
        private Dictionary<System.Type, ISaveData> m_loadedSaveData;

        public SaveDataManager(ISaveDataSerializer serializer)
        {
            this.serializer = serializer;
            m_loadedSaveData = new Dictionary<System.Type, ISaveData>();
            GlobalEventSystem<PlayerDataWillBeUpdatedFromServerEvent>.EventHappened += OnUpdateFromServer;
        }

        public ISaveDataSerializer serializer { get; private set; }

        public event System.Action SaveDataInvalidated;

        /// <summary>
        /// Runs the migration steps in this order; two of them touch UserProfileSaveData, first
        /// copying the login token and id, then the Facebook link.
        /// </summary>
        void OnUpdateFromServer(PlayerDataWillBeUpdatedFromServerEvent updateFromServerEvent)
        {
            SaveCurrentServerIdToken(updateFromServerEvent);
            SaveCurrentLang(updateFromServerEvent);
            SaveFBAccount(updateFromServerEvent);
            SaveFlexibleInputSheme(updateFromServerEvent);
            ProceedGachaForOldPorifile(updateFromServerEvent);
            SaveTimers(updateFromServerEvent);
        }

        static void SaveCurrentServerIdToken(PlayerDataWillBeUpdatedFromServerEvent updateFromServerEvent)
        {
            updateFromServerEvent.MigrateSaveData<UserProfileSaveData>((curData, newData) =>
            {
                newData.SetUserProfile(curData.hwLoginToken, curData.hwUserId);
            });
        }

        static void SaveCurrentLang(PlayerDataWillBeUpdatedFromServerEvent updateFromServerEvent)
        {
            updateFromServerEvent.MigrateSaveData<LanguageSaveData>((curData, newData) =>
            {
                newData.SetLanguage(curData.savedLanguage);
            });
        }

        static void SaveFBAccount(PlayerDataWillBeUpdatedFromServerEvent updateFromServerEvent)
        {
            updateFromServerEvent.MigrateSaveData<UserProfileSaveData>((curData, newData) =>
            {
                // save only if we didn't download from server but have something to save
                if (!newData.IsFBAttachedToProfile() && curData.IsFBAttachedToProfile())
                {
                    newData.SetFBFrom(curData);
                }
            });
        }

        /// <summary>
        /// Logs the build's and the profile's versions; on a mismatch it raises
        /// ProfileGameVersionMismatch carrying the profile's old version before overwriting it with
        /// the current one.
        /// </summary>
        public void GameVersionCheck()
        {
            UserProfileSaveData userProfile = Get<UserProfileSaveData>();
            int linearVersion = GameVersion.versionAsLinearNumber;
            Debug.LogFormat("[GameVersion] {0} ({1}) Profile version: {2} ({3})", GameVersion.versionAsString, GameVersion.versionAsLinearNumber, GameVersion.ConvertLinearToString(userProfile.gameVersion), userProfile.gameVersion);
            if (userProfile.gameVersion != GameVersion.versionAsLinearNumber)
            {
                GlobalEventSystem<ProfileGameVersionMismatch>.Raise(new ProfileGameVersionMismatch() { profileVersion = userProfile.gameVersion });
                userProfile.SetGameVersion(GameVersion.versionAsLinearNumber);
            }
        }

        private void SaveFlexibleInputSheme(PlayerDataWillBeUpdatedFromServerEvent updateFromServerEvent)
        {
            updateFromServerEvent.MigrateSaveData<InputControlSaveData>((curData, newData) =>
            {
                // keep the current scheme if the server profile's scheme belongs to another device
                if (!CanOverrideInputSheme(newData.profileButtons, curData.profileButtons))
                {
                    newData.SetProfile(curData.profileButtons, true);
                }
                if (!CanOverrideInputSheme(newData.profileTilt, curData.profileTilt))
                {
                    newData.SetProfile(curData.profileTilt, true);
                }
            });
        }
        
        /// <summary>
        /// True only when both profiles name the same device; a server scheme from another device
        /// returns false, and the local scheme is then written into the incoming data.
        /// </summary>
        private bool CanOverrideInputSheme(InputControlProfile newProfile, InputControlProfile curProfile)
        {
            if (newProfile.deviceName == curProfile.deviceName)
            {
                return true;
            }
            return false;
        }

        private void ProceedGachaForOldPorifile(PlayerDataWillBeUpdatedFromServerEvent updateFromServerEvent)
        {
            // When the server sends no inventory, the local inventory is reset instead of carried
            // over.
            updateFromServerEvent.OnNullServerData<InventorySaveData>((curData) =>
            {
                curData.Reset();
            });
        }

        /// <summary>
        /// Migrate time tracker just in case, but not expecting this file to be empty
        /// </summary>
        private void SaveTimers(PlayerDataWillBeUpdatedFromServerEvent updateFromServerEvent)
        {
            updateFromServerEvent.OnNullServerData<SpecialOffersSaveData>((curData) =>
            {

            });
            // Copies an offer timer from local data only when the server data lacks it, carrying
            // over the seconds left; offers come from SpecialOffersManager, so nothing is copied
            // when it has no instance.
            updateFromServerEvent.MigrateSaveData<TimeTrackerSaveData>((curData, newData) =>
            {
                var specialOffersManager = SpecialOffersManager.instance;
                if (specialOffersManager != null)
                {
                    List<DB.Meta.StoreItemMetaMivatro> sortedAvailableOffers = specialOffersManager.GetSortedAvailableOffersAsStoreItems();
                    if (sortedAvailableOffers.Count > 0)
                    {
                        foreach (var availableOffer in sortedAvailableOffers)
                        {
                            string timerName = availableOffer.GetTimerName();
                            if (TimeTracker.DoesTimerExist(curData, timerName) && !TimeTracker.DoesTimerExist(newData, timerName))
                            {
                                long secondsLeft = TimeTracker.GetTimeLeft(curData, timerName, true);
                                TimeTracker.SetupTimer(newData, timerName, secondsLeft);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Scans every type in the executing assembly, so ISaveData classes there are loaded
        /// without any registration.
        /// </summary>
        public void LoadAllSavedData()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            System.Type[] types = assembly.GetTypes();
            LoadTypes(types);
        }

        /// <summary>
        /// Only interfaces are skipped; every other type assignable to ISaveData is loaded through
        /// the serializer.
        /// </summary>
        public void LoadTypes(System.Type[] types)
        {
            System.Type targetInterface = typeof(ISaveData);
            for (int i = 0; i < types.Length; i++)
            {
                System.Type type = types[i];

                if (type.IsInterface)
                    continue;

                if (targetInterface.IsAssignableFrom(type))
                {
                    LoadAndAddType(type);
                }
            }
        }

        /// <summary>
        /// Replaces any previous entry for the type and subscribes the new object, so invalidating
        /// it from now on triggers a save.
        /// </summary>
        public ISaveData LoadAndAddType(System.Type dataType)
        {
            ISaveData loaded = serializer.LoadType(dataType);
            loaded.DataInvalidatedEvent += OnSavedDataInvalidated;
            m_loadedSaveData[dataType] = loaded;
            return loaded;
        }

        /// <summary>
        /// On a miss the type is loaded through the serializer and cached, so later calls return
        /// the same instance.
        /// </summary>
        public T Get<T>() where T : ISaveData
        {
            var type = typeof(T);
            ISaveData value;
            bool found = m_loadedSaveData.TryGetValue(type, out value);
            
            if (!found)
            {
                var dataType = type;
                value = LoadAndAddType(dataType);
            }
            
            return (T)value;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy; changes to it alter what the manager holds.
        /// </summary>
        public Dictionary<System.Type, ISaveData> GetSaveData()
        {
            return m_loadedSaveData;
        }

        /// <summary>
        /// Entries for types absent from data stay as they were. For each incoming entry, the
        /// handler moves from the previous instance to the new one, so the old object no longer
        /// triggers saves, and the new one is saved right away.
        /// </summary>
        public void SetCurrentSavedData(Dictionary<System.Type, ISaveData> data)
        {
            m_loadedSaveData = m_loadedSaveData ?? new Dictionary<System.Type, ISaveData>(data.Count);
            foreach (System.Collections.Generic.KeyValuePair<System.Type, ISaveData> pair in data)
            {
                ISaveData prevData;
                if (m_loadedSaveData.TryGetValue(pair.Key, out prevData))
                {
                    prevData.DataInvalidatedEvent -= OnSavedDataInvalidated;
                }
                m_loadedSaveData[pair.Key] = pair.Value;
                pair.Value.DataInvalidatedEvent += OnSavedDataInvalidated;
                serializer.SaveType(pair.Value);
            }

            // Runs after all entries are in place, so the check reads the new UserProfileSaveData.
            GameVersionCheck();
        }

        public void DbgSaveCurrentData()
        {
        }

        public string GetCurrentJsonProfile()
        {
            try
            {
                // Serializes the whole type-keyed map; on failure the error is logged and an empty
                // string is returned.
                return JSON.Serialize(m_loadedSaveData);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                return string.Empty;
            }
        }

        private void OnSavedDataInvalidated(ISaveData savedData)
        {
            // Persists first, then notifies SaveDataInvalidated listeners.
            serializer.SaveType(savedData);
            GeneralExtensions.Call(SaveDataInvalidated);
        }
    }
}
