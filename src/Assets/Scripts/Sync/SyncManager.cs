/*
 * Keeps the player's local save data and the server copy of it in step. On login success the
 * server's sync period is stored. A ProgressEssence summary of the local save is then compared
 * with the server state and any conflicting state. If local progress grew linearly from them the
 * manager enters AutoSync; otherwise it keeps the server data and enters Conflict. A modal panel
 * resolves conflicts: Local uploads the local save, and Server replaces local data with the kept
 * server dictionary and uploads that. SetSyncState creates the SynchronizationDaemon on first use,
 * starts or stops it and raises OnSyncStateChanged.
 */
using System;
using System.Collections.Generic;
using DB;
using DI;
using GameDevWare.Serialization;
using SocialProtocol;
using SocialProtocol.DTO;
using Utils.CustomEvents;
using SaveData;
using SimpleJSON;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

public class SyncManager : MonoBehaviour
{
    [Dependency]
    private PlayerManager m_playerManager;
    /// <summary>
    /// Created on the first non-Offline state and kept afterward; its period is read from
    /// m_desiredAutoSynchronizationPeriodInSec only then, so a later login does not change an
    /// existing daemon's period.
    /// </summary>
    private SynchronizationDaemon m_synchronizationDaemon;
    /// <summary>
    /// Server state recorded by the last detected conflict; read when the user picks Server and by
    /// GetConflictProgress.
    /// </summary>
    private SyncData m_conflictSyncData;

    /// <summary>
    /// When set, ApplyDataToLocalAndSendResolveState applies server data without uploading, clears
    /// the flag and switches to Offline.
    /// </summary>
    private bool m_skipNextServerSave;
    /// <summary>
    /// True when the login response carried a non-empty conflicting state; uploads then use the
    /// resolve call until one of them succeeds.
    /// </summary>
    private bool m_isLastServerUserStateIsConflicted;
    /// <summary>
    /// Default of 500 seconds, replaced by the server value on login success before the conflict
    /// check can create the daemon.
    /// </summary>
    private int m_desiredAutoSynchronizationPeriodInSec = 500;

    public event Action<SyncState> OnSyncStateChanged;

    /// <summary>
    /// Starts as Offline, the enum's first value, until a login result changes it.
    /// </summary>
    public SyncState currentSyncState { get; private set; }

    public void Init()
    {
        DependencyInjector.MakeDependenciesInjected(this);
    }

    /// <summary>
    /// Offline does not touch the daemon, so one that is already running keeps running; Conflict
    /// creates it if needed and stops it, AutoSync creates and starts it. The event is raised even
    /// when the state is unchanged, which ForceUpdateStateEvent relies on.
    /// </summary>
    private void SetSyncState(SyncState syncState)
    {
        currentSyncState = syncState;
        if (currentSyncState != SyncState.Offline)
        {
            InitSyncDeamon();
            if (currentSyncState == SyncState.AutoSync)
            {
                m_synchronizationDaemon.Start();
            }
            else
            {
                m_synchronizationDaemon.Stop();
            }
        }

        OnSyncStateChanged.Call(syncState);
    }

    /// <summary>
    /// Unless the state is Conflict or forceResolve is set, this reports success at once without
    /// contacting the server; otherwise the user picks Local, Server or Cancel in the
    /// select-progress panel.
    /// </summary>
    public void StartSyncProcess(ContextOwner owner, bool forceResolve = false)
    {
        ShowWorkingMessageWindow(owner);
        
        if (currentSyncState != SyncState.Conflict && !forceResolve)
        {
            ShowSyncOkMessage(owner);
            return;
        }

        UISyncSelectProgressModalPanel.Show(owner, userChoice => OnUserChoseConflictResolve(owner, userChoice));
    }

    /// <summary>
    /// Uploads only in AutoSync, treating the request as a Local choice; in any other state only
    /// the working window is shown.
    /// </summary>
    public void ForceSaveProgressToServer(ContextOwner owner)
    {
        ShowWorkingMessageWindow(owner);
        if (currentSyncState == SyncState.AutoSync)
        {
            OnUserChoseConflictResolve(owner, SyncUserChoice.Local);
        }
    }

    /// <summary>
    /// Both successful paths switch to AutoSync, which starts the daemon, and show the success
    /// message; a failure shows the error window with a bug-report button, and Cancel just hides
    /// the modal window.
    /// </summary>
    private void OnUserChoseConflictResolve(ContextOwner owner, SyncUserChoice userChoice)
    {
        Action resolveSuccessSideEffect = () =>
        {
            SetSyncState(SyncState.AutoSync);
            ShowSyncOkMessage(owner);
        };
        Action resolveFailSideEffect = () => ShowSyncErrorMessage(owner);

        switch (userChoice)
        {
            case SyncUserChoice.Cancel:
                Debug.Log("[Sync] User cancel resolve conflict");
                UIModalWindowContext.Hide(owner);
                break;

            case SyncUserChoice.Local:
                SendLocalDataToServer(resolveSuccessSideEffect, resolveFailSideEffect);
                break;

            case SyncUserChoice.Server:
                // Picking Server needs the data stored by CheckAndSetConflict; without it the
                // choice fails at once.
                if (m_conflictSyncData == null)
                {
                    resolveFailSideEffect();
                    break;
                }
                ApplyDataToLocalAndSendResolveState(m_conflictSyncData.typedSaveDataDictionary, resolveSuccessSideEffect, resolveFailSideEffect);
                break;
        }
    }

    private static void ShowSyncOkMessage(ContextOwner owner)
    {
        UIModalWindowContext.Show(owner, "#ui_sync_success_upload_title", "#ui_sync_success_download_message", "#ui_ok");
    }

    private static void ShowSyncErrorMessage(ContextOwner owner)
    {
        var window = UIModalWindowContext.Show(owner, "#something_went_wrong_title", "#something_went_wrong_message", "#ui_ok");
        window.ShowBugReportingButton(BugReportingManager.Source.Sync);
    }

    /// <summary>
    /// Static so other code can show the same blocking window; it is marked as cancelable by its
    /// button only.
    /// </summary>
    public static void ShowWorkingMessageWindow(ContextOwner owner)
    {
        UIModalWindowContext.Show(owner, "#shop_working_title", "#shop_working_message")
            .SetCancelableByButtonOnly(true);
    }

    public bool IsFBLogged()
    {
        var data = DependencyInjector.Resolve<SaveDataProxy>().Get<UserProfileSaveData>();
        return data != null && data.IsFBAttachedToProfile();
    }
    
    public bool IsLoggedToPrivateServer()
    {
        return currentSyncState != SyncState.Offline;
    }
    
    public void OnLoginToServerSuccess(SocialNetworkType socialNetworkType, ServerAuthenticationResponse data)
    {
        // Stored before the conflict check, because entering AutoSync or Conflict there creates
        // the daemon with this period.
        m_desiredAutoSynchronizationPeriodInSec = data.desiredAutoSynchronizationPeriodInSec;
        
        CheckLocalStateForConflictsAndSetState(socialNetworkType, data);
    }

    public void OnLoginToServerFail(SocialNetworkType socialNetworkType)
    {
        // Leaves the state as it was and only re-raises OnSyncStateChanged for listeners.
        ForceUpdateStateEvent();
    }
    
    /// <summary>
    /// Checks the primary server state first, without a resolve upload. If it conflicts and no
    /// conflicting state exists, Conflict stands with it; if both exist, the one with more progress
    /// is checked next. The conflicting state is checked with resolve, so local growth from it
    /// sends a silent resolve upload. Example: the primary conflicts, the conflicting state has
    /// more progress and local grew from it, so a resolve upload is sent and the state ends in
    /// AutoSync.
    /// </summary>
    private void CheckLocalStateForConflictsAndSetState(SocialNetworkType socialNetworkType, ServerAuthenticationResponse data)
    {
        var localProgress = GetLocalProgress();
        var syncData = CreateSyncData(data.hwUserState);

        var conflictSyncData = CreateSyncData(data.conflictingUserState);

        // Set even when CreateSyncData returned null for that state, so later uploads still go
        // through the resolve call.
        m_isLastServerUserStateIsConflicted = !string.IsNullOrEmpty(data.conflictingUserState);

        if (CheckAndSetConflict(localProgress, syncData, isNeedResolve:false))
        {
            if (conflictSyncData == null)
            {
                return;
            }

            if (syncData.progress > conflictSyncData.progress)
            {
                conflictSyncData = syncData;
            }
        }

        if (CheckAndSetConflict(localProgress, conflictSyncData, isNeedResolve:true))
        {
            return;
        }

        Debug.Log("[Sync] No state conflicts.");
        SetSyncState(SyncState.AutoSync);
    }

    /// <summary>
    /// Returns true only when syncData exists and local progress is not a linear growth from it;
    /// syncData is then recorded and the state becomes Conflict. With isNeedResolve, a state that
    /// does not diverge is confirmed by uploading local data silently.
    /// </summary>
    private bool CheckAndSetConflict(ProgressEssence localProgress, SyncData syncData, bool isNeedResolve)
    {
        if (syncData == null)
        {
            return false;
        }

        if (localProgress.IsLinearGrowFrom(syncData.progress))
        {
            if (isNeedResolve)
            {
                SendSilentResolveDataToServer();
            }
            return false;
        }

        m_conflictSyncData = syncData;

        Debug.Log($"[Sync] Detected conflict states, local: {localProgress} server: {syncData.progress}");
        SetSyncState(SyncState.Conflict);
        return true;
    }

    /// <summary>
    /// The outcome is only logged, and the sync state stays as it is either way.
    /// </summary>
    private void SendSilentResolveDataToServer()
    {
        SendLocalDataToServer(() => Debug.Log($"[Sync] Sending resolve Ok"), () => Debug.LogWarning($"[Sync] Sending resolve Error"));
    }

    /// <summary>
    /// The daemon subscribes to save invalidation once, at creation, since this field is never
    /// reassigned afterward.
    /// </summary>
    private void InitSyncDeamon()
    {
        if (m_synchronizationDaemon == null)
        {
            m_synchronizationDaemon = new SynchronizationDaemon(m_desiredAutoSynchronizationPeriodInSec);
            var saveDataManager = GetSaveDataManager();
            saveDataManager.SaveDataInvalidated += m_synchronizationDaemon.OnDataIsInvalidated;
        }
    }

    public void InitiateFBLogoff()
    {
    }

    public void ForceUpdateStateEvent()
    {
        SetSyncState(currentSyncState);
    }

    public void InitiateConflict()
    {
    }

    #region [JSON ESSENCE MANIPULATIONS]
    /// <summary>
    /// Summarizes the save data currently held by SaveDataManager rather than a serialized copy.
    /// </summary>
    public ProgressEssence GetLocalProgress()
    {
        var typeKeyedDictionary = GetSaveDataManager().GetSaveData();
        return ExtractEssence(typeKeyedDictionary);
    }

    /// <summary>
    /// Expects a recorded conflict; m_conflictSyncData stays null until CheckAndSetConflict finds
    /// one.
    /// </summary>
    public ProgressEssence GetConflictProgress()
    {
        return m_conflictSyncData.progress;
    }

    /// <summary>
    /// A passed dictionary is copied into a new one instead of parsing the JSON. Returns null for
    /// empty JSON, a null typed dictionary or a failed essence, so callers read null as no usable
    /// state.
    /// </summary>
    private SyncData CreateSyncData(string jsonData, Dictionary<Type, ISaveData> typedSaveDataDictionary = null)
    {
        if (string.IsNullOrEmpty(jsonData))
        {
            return null;
        }
        var data = new SyncData {jsonData = jsonData};
        if (typedSaveDataDictionary != null)
        {
            data.typedSaveDataDictionary = new Dictionary<Type, ISaveData>(typedSaveDataDictionary);

        }
        else
        {
            data.typedSaveDataDictionary = GetTypedSaveDataDictionary(jsonData);
        }
        
        if (data.typedSaveDataDictionary == null)
        {
            return null;
        }
        data.progress = ExtractEssence(data.typedSaveDataDictionary);
        if (data.progress == null)
        {
            return null;
        }

        return data;
    }

    public static ProgressEssence ExtractEssence(string jsonState)
    {
        var typeKeyedDictionary = GetTypedSaveDataDictionary(jsonState);
        return typeKeyedDictionary != null ? ExtractEssence(typeKeyedDictionary) : null;
    }
    
    /// <summary>
    /// Each save section is optional, and a missing one leaves the essence fields it would fill at
    /// their defaults. Level is derived from XP through PlayerManager. Any exception is logged as a
    /// warning and becomes null, which CreateSyncData treats as unusable.
    /// </summary>
    private static ProgressEssence ExtractEssence(Dictionary<Type, ISaveData> typeKeyedDictionary)
    {
        try
        {
            var essence = new ProgressEssence();
            var experienceSaveData = Get<ExperienceSaveData>(typeKeyedDictionary);
            if (experienceSaveData != null)
            {
                essence.xp = experienceSaveData.exp;
                PlayerManager playerManager = DependencyInjector.Resolve<PlayerManager>();
                essence.level = playerManager.GetCurrentLevel(experienceSaveData.exp);

            }

            var moneySaveData = Get<MoneySaveData>(typeKeyedDictionary);
            if (moneySaveData != null)
            {
                essence.money = moneySaveData.money;
                essence.gold = moneySaveData.gold;
            }

            var playerCarsSaveData = Get<PlayerCarsSaveData>(typeKeyedDictionary);
            if (playerCarsSaveData != null)
            {
                essence.cars = playerCarsSaveData.GetNumberOfPurchasedCars();

                // The cars rating is filled only when UpgradeService resolves to a non-null
                // service.
                var carService = DependencyInjector.Resolve<UpgradeService>();
                if (carService != null)
                {
                    essence.carsRaiting = carService.GetOverallOwnedCarsRatingFromSave(playerCarsSaveData);
                }
            }

            var vipStateSaveData = Get<VIPStateSaveData>(typeKeyedDictionary);
            if (vipStateSaveData != null)
            {
                essence.vipLevel = vipStateSaveData.currentVIPLevel;
            }

            return essence;
        }
        catch (Exception exception)
        {
            Debug.LogWarning("Cannot extract profile Essence: " + exception.Message);
            return null;
        }
    }

    /// <summary>
    /// A missing key yields default(T), which is null for reference types, so callers null-check
    /// the result.
    /// </summary>
    private static T Get<T>(Dictionary<Type, ISaveData> typeKeyedDictionary) where T : ISaveData
    {
        ISaveData rawData;
        if (!typeKeyedDictionary.TryGetValue(typeof(T), out rawData))
        {
            rawData = default(T);
        }
        return (T)rawData;
    }

    private void LogProfile(string prefix, string json)
    {
        var typeKeyedDictionary = GetTypedSaveDataDictionary(json);
        LogProfile(prefix, typeKeyedDictionary);
    }

    private void LogProfile(string prefix, Dictionary<Type, ISaveData> typeKeyedDictionary)
    {
        if (typeKeyedDictionary != null)
        {
            var essence = ExtractEssence(typeKeyedDictionary);
            if (essence != null)
            {
                var userProfile = typeKeyedDictionary[typeof(UserProfileSaveData)] as UserProfileSaveData;
                if (userProfile != null)
                {
                }
            }
        }
    }
    
    /// <summary>
    /// Passes the local state, the login state and, when non-empty, the conflict state to
    /// LogProfile on the injected SyncManager.
    /// </summary>
    public static void LogFullProfiles(string netTypePrefix, string serverState, string conflictState = null)
    {
        var syncManager = DependencyInjector.Resolve<SyncManager>();
        syncManager.LogProfile("Local profile:", GetSaveDataManager().GetSaveData());
        syncManager.LogProfile("Login to " + netTypePrefix + " profile:", serverState);
        if (!string.IsNullOrEmpty(conflictState))
        {
            syncManager.LogProfile("Conflict " + netTypePrefix + " profile:", conflictState);
        }
    }
    #endregion

    /// <summary>
    /// Local data is replaced first. Normally the applied data is then uploaded as the resolved
    /// state. When m_skipNextServerSave is set, the flag is consumed and onSuccess runs before the
    /// switch to Offline, so Offline is the final state. OtherUserProfileRecievedEvent is raised on
    /// both branches right after.
    /// </summary>
    private void ApplyDataToLocalAndSendResolveState(Dictionary<Type, ISaveData> typeKeyedDictionary, Action onSuccess, Action onFail)
    {
        SetCurrentSerializedDataFromTypedDictionary(GetSaveDataManager(), typeKeyedDictionary);
        if (!m_skipNextServerSave)
        {
            Debug.Log("[Sync] Success applied data from Server");
            SendLocalDataToServer(onSuccess, onFail);
        }
        else
        {
            m_skipNextServerSave = false;
            onSuccess.Call();
            SetSyncState(SyncState.Offline);
        }
        GlobalEventSystem.GlobalEventSystem<OtherUserProfileRecievedEvent>.Raise(new OtherUserProfileRecievedEvent());
    }

    /// <summary>
    /// Serializes the whole current save dictionary and posts it with the profile's hwLoginToken; a
    /// null token fails through onFail without sending a request.
    /// </summary>
    public void SendLocalDataToServer(Action onSuccess, Action onFail)
    {
        var manager = GetSaveDataManager();
        var data = manager.GetSaveData();
        var loginToken = manager.Get<UserProfileSaveData>().hwLoginToken;
        var json = GetJsonSerializedData(data);

        if (loginToken == null)
        {
            Debug.LogError("Cannot send Profile to server, hwLoginToken is null");
            onFail.Call();
            return;
        }
        
        Action<UnityEngine.WWW> onWwwSuccess = (UnityEngine.WWW www) => 
        {
            Debug.Log("[Sync] Success Send to Server");
            onSuccess.Call();
        };

        Action<Exception> onError = (Exception exception) => 
        {
            Debug.LogWarning($"[Sync] Error send data to Server: {exception}");
            onFail.Call();
        };
        
        // While the last login reported a conflicting state the resolve call is used, and its
        // success clears the flag so later uploads use the plain save call.
        if (!m_isLastServerUserStateIsConflicted)
        {
            Protocol.GetProtocol().SaveDataOnServer(loginToken, json, onWwwSuccess, onError);
        }
        else
        {
            Protocol.GetProtocol()
                .SaveResolveDataOnServer(loginToken, json, (UnityEngine.WWW www) =>
                {
                    m_isLastServerUserStateIsConflicted = false;
                    onWwwSuccess.Call(www);
                }, onError);
        }
    }

    public string GetJsonSerializedData(Dictionary<Type,ISaveData> data)
    {
        // Null input gives an empty string rather than serialized JSON.
        return data != null ? JSON.Serialize(data) : string.Empty;
    }

    private static SaveDataManager GetSaveDataManager()
    {
        var saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();
        return saveDataProxy.saveDataManager;
    }

    /// <summary>
    /// Listeners get the old and the incoming dictionaries before the swap, and a second event
    /// after it.
    /// </summary>
    private static void SetCurrentSerializedDataFromTypedDictionary(SaveDataManager manager,
        Dictionary<Type, ISaveData> typeKeyedDictionary)
    {
        GlobalEventSystem.GlobalEventSystem<PlayerDataWillBeUpdatedFromServerEvent>.Raise(
            new PlayerDataWillBeUpdatedFromServerEvent(manager.GetSaveData(), typeKeyedDictionary));

        manager.SetCurrentSavedData(typeKeyedDictionary);

        GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.Raise(new PlayerDataHasAppliedFromServerEvent());
        Debug.Log("[Sync] Local state successfuly replaced from server");
    }

    /// <summary>
    /// Keys are type names looked up in the assembly that declares ISaveData; a key that names no
    /// type there, such as a type from another assembly, is dropped silently rather than failing.
    /// </summary>
    public static Dictionary<Type, ISaveData> GetTypedSaveDataDictionary(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return null;
        }

        var stringKeyedDictionary = JSON.Parse<Dictionary<string, ISaveData>>(data);
        var typeKeyedDictionary = new Dictionary<Type, ISaveData>();
        var thisAssembly = System.Reflection.Assembly.GetAssembly(typeof(ISaveData));
        
        foreach (var pair in stringKeyedDictionary)
        {
            var type = thisAssembly.GetType(pair.Key);

            if (type != null)
            {
                typeKeyedDictionary[type] = pair.Value;
            }
        }

        return typeKeyedDictionary;
    }

    public void TryLoadLocalProfile(ContextOwner owner)
    {
    }

    public void TryUseLocalProfile(ContextOwner owner, string stateString, string id)
    {
    }

    /// <summary>
    /// In SetSyncState terms: Offline leaves the daemon untouched, Conflict has it created and
    /// stopped, and AutoSync has it running.
    /// </summary>
    public enum SyncState
    {
        Offline,
        Conflict,
        AutoSync
    }

    /// <summary>
    /// One server state in three forms: its raw JSON, the parsed typed dictionary and the
    /// summarized progress used for comparison, all built by CreateSyncData.
    /// </summary>
    protected class SyncData
    {
        public string jsonData;
        public Dictionary<Type, ISaveData> typedSaveDataDictionary;
        public ProgressEssence progress;
    }
}
