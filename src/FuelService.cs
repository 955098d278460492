/*
 * Tracks the player's fuel: a current/max value kept in save data that refills one unit per
 * restore period while below max, timed by a named timer in the injected TimeTracker. Awake
 * injects dependencies, loads the state and subscribes to server-data and VIP-level events. Start
 * raises max to the configured initial size and launches a coroutine that polls the timer every
 * fuelUpdatePeriod seconds. The public mutators change the state, then start or remove the timer
 * depending on whether fuel is full, and publish the new values through FuelStateUpdatedEvent.
 * Static helpers play UI shakes and sounds through the instance recorded in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class FuelService : MonoBehaviour
{
    /// <summary>
    /// Seconds between timer polls in FuelRestoreCoroutine. It changes how often progress is
    /// checked and reported, not how fast fuel refills.
    /// </summary>
    public float fuelUpdatePeriod = 1f;

    public AudioClip addFuelSoundFX;
    public AudioClip decFuelSoundFX;

    public event System.Action<int, int> FuelStateUpdatedEvent; // current value, max value
    public event System.Action<long> RemainingTimeToRestoreNextFuelEvent;
    public event System.Action<DB.Meta.FuelBonusType, DB.Meta.CostType> GettingFuelBonusesEvent;

    public int currentFuel
    {
        get { return m_fuelState.currentFuel; }
    }

    public int maxFuel
    {
        get { return m_fuelState.maxFuel; }
    }

    public bool isFuelFull
    {
        get { return m_fuelState.IsFuelFull(); }
    }

    public long remainingTimeToRestoreNextFuel
    {
        get
        {
            // The value is the seconds left until the next unit arrives, with the second argument
            // passed as true.
            return m_timeTracker.GetTimeLeft(FUEL_TIMER_NAME, true);
        }
    }

    //без учета времени текущего бака
    public int remainingFuel
    {
        get { return m_fuelState.remainingFuel; }
    }

    public long remainingTimeToRestoreFuelToMax
    {
        get
        {
            // Example: max 5, current 2, 100 s left on the running timer and a 600 s period. The
            // running unit covers one gap, and the other 5-2-1=2 units add 1200 s, giving 1300 s.
            // Full fuel gives 0.
            long timeToRestoreFuel = 0;
            if(!isFuelFull)
            {
                timeToRestoreFuel = remainingTimeToRestoreNextFuel;
                int remainingFuelBatteries = m_fuelState.maxFuel - m_fuelState.currentFuel - 1;
                if(remainingFuelBatteries > 0)
                {
                    // The cast to long comes before the multiply, so the product is computed in
                    // long rather than int arithmetic.
                    timeToRestoreFuel +=
                        (long)remainingFuelBatteries * GetFuelAddPeriodInSeconds();
                }
            }

            return timeToRestoreFuel;
        }
    }

    /// <summary>
    /// Key of the fuel timer in the shared TimeTracker; every timer call in this class uses it.
    /// </summary>
    const string FUEL_TIMER_NAME = "FuelTimer";
    /// <summary>
    /// Multiplier on the restore period, set from the VIP level in OnVIPChanged; 1 keeps the
    /// configured period.
    /// </summary>
    private float m_currentTimerFactor = 1;
    UnityEngine.Coroutine m_fuelUpdateCoroutine;
    SaveData.FuelStateSaveData m_fuelState;

    /// <summary>
    /// Copies of the fuel timer's start and duration. SaveTimerValues refreshes them, and
    /// OnPlayerDataDownloaded uses them to rebuild the timer after server data is applied.
    /// </summary>
    long m_savedStartTime;
    long m_savedDuration;

    void Awake()
    {
        s_instance = this;

	    // Injection must come before Load and the VIP lookup, since Load reads through
	    // m_saveDataProxy and the timer calls use m_timeTracker.
	    DI.DependencyInjector.MakeDependenciesInjected(this);

        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.EventHappened += OnPlayerDataDownloaded;

        VIPService vipService = DI.DependencyInjector.Resolve<VIPService>();
        if(vipService != null)
        {
            vipService.VIPLevelChangedEvent += this.OnVIPChanged;
        }
        else
        {
            Trace.LogError("VIPSerivce not linked");
        }

        Load();
    }

    void Start()
    {
        var defaultParams = DB.Globals.GlobalParams.instance.fuelParams;
        // Raises max only when the saved max is below the configured initial size; for example, a
        // saved 3 against an initial 5 upgrades by 2. A larger saved max is kept.
        if(m_fuelState.maxFuel < defaultParams.initialFuelMaxSize)
            m_fuelState.UpgradeFuelMax(defaultParams.initialFuelMaxSize - m_fuelState.maxFuel);

        StartFuelRestoreProcess();
        OnUpdateFuelState();
    }

    public void RestoreFullFuel()
    {
        if(m_fuelState.IsFuelFull())
            return;

        // Adds exactly the gap up to max with the clamp flag set, then removes the timer because
        // no refill is pending.
        m_fuelState.AddFuel(m_fuelState.maxFuel - m_fuelState.currentFuel, true);

        StopFuelTimer();

        OnUpdateFuelState();
    }

    public void UpgradeMaxFuel(int amount)
    {
        if(amount <= 0)
            return;

        m_fuelState.UpgradeFuelMax(amount);
        // After max is raised, current is set to the new max, so an upgrade also refills the tank.
        m_fuelState.SetFuel(m_fuelState.maxFuel);

        StopFuelTimer();
        OnUpdateFuelState();
    }

    /// <summary>
    /// Negative deltas spend fuel. Afterwards a non-full tank makes sure the timer runs and a full
    /// one removes it, so the timer exists only while refilling.
    /// </summary>
    public void ChangeFuel(int fuelDelta, bool clampMax = false)
    {
        if(fuelDelta == 0)
            return;

        m_fuelState.AddFuel(fuelDelta, clampMax);

        if(!m_fuelState.IsFuelFull())
            StartFuelTimerIfNeed();
        else
            StopFuelTimer();

        OnUpdateFuelState();
    }

    public void SetFuelFull()
    {
        // When already full the delta is 0, and ChangeFuel returns without raising
        // FuelStateUpdatedEvent.
        ChangeFuel(maxFuel - currentFuel);
    }

    public void AddStoreItems(DB.Meta.StoreItemMetaMivatro storeItem)
    {
        int bonus = storeItem.fuelBonus;

        switch(storeItem.fuelBonusType)
        {
            case DB.Meta.FuelBonusType.RefuelToMax:
                SetFuelFull();
                break;
            case DB.Meta.FuelBonusType.AddFuel:
                ChangeFuel(bonus);
                break;
            case DB.Meta.FuelBonusType.UpgradeMax:
                UpgradeMaxFuel(bonus);
                break;
            case DB.Meta.FuelBonusType.AddFuelToMax:
                ChangeFuel(bonus, true);
                break;
            // Unrecognised bonus types return here, so GettingFuelBonusesEvent fires only for the
            // four handled cases.
            default:
                return;
        }

        GettingFuelBonusesEvent?.Invoke(storeItem.fuelBonusType, storeItem.costType);
    }

    void OnPlayerDataDownloaded(Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent eventData)
    {
        // The current value and fullness are read before Load replaces m_fuelState, and the old
        // current value is written back afterwards. The downloaded data therefore supplies
        // everything except the locally held fuel amount.
        int currentFuelBeforeDownload = m_fuelState.currentFuel;
        bool wasNoFull = !m_fuelState.IsFuelFull();
        Load();

        m_fuelState.SetFuel(currentFuelBeforeDownload);

        if(wasNoFull)
        {
            // If refilling was in progress, the tracker is reloaded and the fuel timer rebuilt
            // from the locally copied start and duration.
            m_timeTracker.ForceReload();
            m_timeTracker.RestoreTimer(FUEL_TIMER_NAME, m_savedStartTime, m_savedDuration);
        }

        OnUpdateFuelState();
    }

    void Load()
    {
        m_fuelState = m_saveDataProxy.Get<SaveData.FuelStateSaveData>();
    }

    void Save()
    {
        // Fetches the state if Load has not run yet, so that ForceSave has an object to act on.
        if(m_fuelState == null)
            m_fuelState = m_saveDataProxy.Get<SaveData.FuelStateSaveData>();
        m_fuelState.ForceSave();
    }

    void StartFuelRestoreProcess()
    {
        m_fuelUpdateCoroutine = TimeController.RunCoroutine(FuelRestoreCoroutine());
    }

    void StopFuelRestoreProcess()
    {
        TimeController.EndCoroutine(m_fuelUpdateCoroutine);
        m_fuelUpdateCoroutine = null;
    }

    IEnumerator FuelRestoreCoroutine()
    {
        // The loop never ends on its own; StopFuelRestoreProcess ends it through TimeController.
        while(true)
        {
            UpdateFuelStateByTimer();

            yield return Utils.Timers.CoroutineUtilities.WaitForRealTime(fuelUpdatePeriod);
        }
    }

    int GetFuelAddPeriodInSeconds()
    {
        // Example: restoreFuelMinutes 10 with factor 0.5 gives 10*60*0.5 = 300 s, rounded to a
        // whole second.
        return Mathf.RoundToInt(DB.Globals.GlobalParams.instance.fuelParams.restoreFuelMinutes * 60 * m_currentTimerFactor);
    }

    //В случае, когда вышли с экрана гаража, когда топливо было неполным, и таймер успел остановиться
    //Надо обязательно его перезапустить с сохранением предыдущего значения, так im_timeTracker иначе не сможет это сделать
    void StartFuelTimerIfNeed()
    {
        if(!m_timeTracker.DoesTimerExist(FUEL_TIMER_NAME))
        {
            // A new timer lasts one restore period at the current VIP factor. An existing timer is
            // left untouched so its progress is kept.
            m_timeTracker.SetupTimer(FUEL_TIMER_NAME, GetFuelAddPeriodInSeconds());

            // The new start and duration are copied at once, so a server reload can rebuild this
            // timer.
            SaveTimerValues();
        }
    }

    void SaveTimerValues()
    {
        m_timeTracker.SaveTimerValues(FUEL_TIMER_NAME, out m_savedStartTime, out m_savedDuration);
    }

    void StopFuelTimer()
    {
        if(m_timeTracker.DoesTimerExist(FUEL_TIMER_NAME))
        {
            m_timeTracker.RemoveTimer(FUEL_TIMER_NAME);
        }
    }

    void UpdateFuelStateByTimer()
    {
        // Full fuel removes the timer and stops the poll here, before any event is raised.
        if(m_fuelState.IsFuelFull())
        {
            StopFuelTimer();
            return;
        }

        int fuelAddPeriodInSeconds = GetFuelAddPeriodInSeconds();

        StartFuelTimerIfNeed();
        // The start and duration are copied on every poll, keeping the values used by
        // OnPlayerDataDownloaded current.
        SaveTimerValues();

        RemainingTimeToRestoreNextFuelEvent?.Invoke(remainingTimeToRestoreNextFuel);


        int timePassed = (int)m_timeTracker.GetTimePassed(FUEL_TIMER_NAME);
        if(timePassed < fuelAddPeriodInSeconds)
            return;

        // Example: a 600 s period with 1300 s passed gives fuelDelta 2. Less than 600 s has
        // already returned above without adding anything.
        int fuelDelta = timePassed / fuelAddPeriodInSeconds;
        if(fuelDelta == 0)
            return;

        // The clamp flag is set, so several periods that passed between polls are credited in one
        // step.
        m_fuelState.AddFuel(fuelDelta, true);

        if(m_fuelState.IsFuelFull())
        {
            StopFuelTimer();
        }
        else
        {
            // ShiftTimerStart is given only the consumed whole periods, 2*600 = 1200 s in the
            // example, not the full 1300 s that passed.
            m_timeTracker.ShiftTimerStart(FUEL_TIMER_NAME, fuelDelta * fuelAddPeriodInSeconds);
        }

        SaveTimerValues();

        OnUpdateFuelState();
    }

    void OnUpdateFuelState()
    {
        FuelStateUpdatedEvent?.Invoke(m_fuelState.currentFuel, m_fuelState.maxFuel);
    }

    /// <summary>
    /// Set in Awake. The static effect methods read the sound clips from it and play no sound when
    /// it is missing.
    /// </summary>
    static FuelService s_instance;

    public static void PlayFuelIncrementEffect(RectTransform rectTransform)
    {
        if(rectTransform != null)
        {
            // DOKill(true) completes any running tween on the transform first. SetUpdate with true
            // makes the shake run in late update independent of Unity's time scale.
            rectTransform.DOKill(true);
            rectTransform.DOShakePosition(2f, new Vector3(0, 12, 0), 6, 0.0f, false, true).SetUpdate(UpdateType.Late, true);
        }
            
        if(s_instance)
            SoundFxManager.PlayUI(s_instance.addFuelSoundFX);
    }

    public static void PlayFuelDecrementEffect(RectTransform rectTransform)
    {
        if(rectTransform != null)
        {
            rectTransform.DOKill(true);
            // The decrement shake is a 1 s horizontal shake of 8 units, while the increment shake
            // is a 2 s vertical shake of 12 units.
            rectTransform.DOShakePosition(1f, new Vector3(8, 0, 0), 6, 0.0f, false, true).SetUpdate(UpdateType.Late, true);
        }

        if(s_instance)
            SoundFxManager.PlayUI(s_instance.decFuelSoundFX);
    }

    private void OnVIPChanged(DB.Meta.VIPLevelsMetaMivatro vipLevel, DB.Meta.VIPLevelsMetaMivatro prevVIPLevel)
    {
        var currentFacor = VIPService.GetFuelTimeDurationFactor(vipLevel);
        var prevTimeFactor = VIPService.GetFuelTimeDurationFactor(prevVIPLevel);
        // The factor is stored before the equality check, so the restore period uses the new
        // level's factor even when no timer correction follows.
        m_currentTimerFactor = currentFacor;
        if (vipLevel == prevVIPLevel)
        {
            return;
        }

        // Only a real level change passes the running fuel timer to VIPService.CorrectTimer with
        // the new and previous factors.
        VIPService.CorrectTimer(m_timeTracker, FUEL_TIMER_NAME, currentFacor, prevTimeFactor);
    }

    /// <summary>
    /// Both fields are filled by DI.DependencyInjector in Awake; nothing in this class assigns
    /// them.
    /// </summary>
    [DI.Dependency] protected SaveData.SaveDataProxy m_saveDataProxy;
    [DI.Dependency] protected TimeTracker m_timeTracker;
}
