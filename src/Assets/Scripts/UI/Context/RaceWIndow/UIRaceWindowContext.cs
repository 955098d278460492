/*
 * Drives the in-race HUD: speed, tachometer, track-progress percentage, race position, booster
 * counters, a respawn button and radar markers for rivals and cops. Awake builds the radar pools
 * and subscribes to events that must outlive activation. Preload fills radars for rival cars, and
 * OnActivate and OnDeactivate add and remove the per-session subscriptions. Each frame Update
 * reads the player car and race manager, writes text only when a cached value changes, and
 * rearranges radars on a throttle, or at once when the radar set changes. Escape, app
 * backgrounding and focus loss all pause through SafePause, which applies one lock- and
 * tutorial-aware check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DB.Enums;
using DB.Globals;
using DB.Meta;
using DG.Tweening;
using DynamicModels;
using DI;
using GlobalEventSystem;
using TMPro;
using UI;
using UI.Animation.TweenedComponents;
using UI.SmallComponents;
using UI.SmallComponents.RacePoints;
using UI.Templates;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.CustomEvents;
using Utils.Timers;
using Utils.UI;
using Utils.UI.SmallComponents;

public class UIRaceWindowContext : BaseContext
{
    /// <summary>
    /// Handed to m_radarsUpdate, which UpdateRadars polls with Time.deltaTime to throttle radar
    /// rearranging; forced calls bypass it.
    /// </summary>
    private const float INVERSE_RADARS_REFRESH_RATE = 1f / 30f;
    /// <summary>
    /// Seconds between refreshes of the position text; with Time.time at 10.2 the next refresh
    /// waits until after 10.7.
    /// </summary>
    private const float RACE_POSITION_UPDATE_RATE_SEC = 0.5f;

    [Dependency]
    private GameManager m_gameManager;

    [Dependency]
    private BoostersManager m_boostersManager;

    [Dependency]
    private RacePointsManager m_racePointsManager;

    public CopBlinkersAnimator copBlinkers;

    public NonAllocCountdownTimer countdownTimer;

    [SerializeField]
    private GameObject m_pauseButton;

    [Header("Race info")]
    public GameObject leftPanel;
    public GameObject checkPoints;

    public TextMeshProUGUI trackProgressTextPro;
    public TextMeshProUGUI progressTextPro;

    public TextMeshProUGUI speedText;
    public TextMeshProUGUI speedUnitText;

    public Tachometer tachometer;

    [Header("Boosters")]
    public CanvasGroup cleanrideBooster;
    public TextMeshProUGUI cleanrideBoosterCounter;

    public CanvasGroup racePointsBooster;
    public TextMeshProUGUI racePointsBoosterCounter;

    [Header("Radars")]
    public RivalCarRadar rivalRadarPrefab;
    public PoliceCarRadar policeRadarPrefab;
    public RivalCarRadar violatorRadarPrefab;

    private TemplatePool<RivalCarRadar> m_rivalRadarsPool;
    private TemplatePool<PoliceCarRadar> m_policeRadarsPool;

    [Header("Race Points")]
    public LaneRadarsPanel laneRadarsPanel;
    public RacePointsCounter racePointsCounter;

    [Header("Respawn")]
    public GameObject respawnButton;

    /// <summary>
    /// Every live radar, rival and cop alike, laid out together by RadarsArranger; AddRadar and
    /// RemoveRadar keep it in step with the pools.
    /// </summary>
    private List<BaseRadar> m_radars;
    private bool m_isAlreadyActivated;
    private bool m_isAlreadySubscribed;
    private RaceProgressRenderer m_currentRaceProgressRenderer;
    private StageType m_stageType;

    /// <summary>
    /// Last values written to the HUD; -1 means nothing has been written yet, and each setter skips
    /// the text write when the new value equals its cache.
    /// </summary>
    private int m_nowSpeed = -1,
        m_cache_checkpointProgress = -1,
        m_lastCachedRacePosition = -1,
        m_lastCacheRacersCount = -1;

    private StringBuilder m_stringBuilder = new StringBuilder(100);
    private RareUpdate m_radarsUpdate = new RareUpdate(INVERSE_RADARS_REFRESH_RATE);
    private float m_nextPositionUpdateTime;
    /// <summary>
    /// Set by OnRaceEnded; stops Update from overwriting the final progress and makes both pause
    /// entry points do nothing.
    /// </summary>
    private bool m_raceEnded;

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    public float healthValue
    {
        get;
        private set;
    }

    /// <summary>
    /// Runs on every showing of the window. The first call injects dependencies; later calls come
    /// back from a pause menu, so they unpause the game instead.
    /// </summary>
    public override void OnActivate()
    {
        base.OnActivate();

        UIInputControl.Show(true);

        if (!m_isAlreadyActivated)
        {
            DependencyInjector.MakeDependenciesInjected(this);
            m_isAlreadyActivated = true;
        }
        else
        {
            m_gameManager.SetGamePause(false);
        }

        DisableAll();

        // This stage type decides the points counter and the lane radars; the progress renderer
        // below reads its stage type from stageMeta instead.
        m_stageType = RaceContextData.lastStageType;

        UIUtils.SetActive(racePointsCounter, m_stageType == StageType.Points);
        laneRadarsPanel.Link(m_stageType);

        // Removed again in OnDeactivate, like the checkpoint, RaceStarted and Cleanride handlers,
        // so re-activation does not stack them.
        m_racePointsManager.RacePointBoostedEvent += OnRacePointBoosted;
        
        m_radarsUpdate.Reset(-1);

        m_currentRaceProgressRenderer = CreateCurrentRaceProgressRenderer();
        m_currentRaceProgressRenderer.Init(this);

        var ctx = RaceGameCtx.instance;

        // The checkpoint panel needs more than one non-failed racer and stays hidden in police
        // mode; a run with one racer hides it.
        checkPoints.SetActive(GetRacerCount(ctx) > 1 && !RaceGameCtx.IsPoliceMode());
        leftPanel.SetActive(m_stageType != StageType.Free);

        ctx.checkpointManager.OnCheckpointCarReachedEvent += OnCheckpointReached;

        UpdateBoostersSigns();

        Tutors.TutorialHelper.GetFSM().ProcessRaceWindowOpened(owner);
        OnSpeedUnitChanged(UserSettings.speedUnit);

        GlobalEventSystem<RaceStartedEvent>.EventHappened += OnRaceStarted;
        GlobalEventSystem<CleanrideTouchesChangeEvent>.EventHappened += OnCleanrideTouchesChange;

        // These two handlers stay attached through deactivation and are only dropped in OnDestroy,
        // so removing first keeps repeated activations from adding a second copy.
        GlobalEventSystem<PlayerCarUpsideDownEvent>.EventHappened -= OnPlayerCarUpsideDown;
        GlobalEventSystem<PlayerCarUpsideDownEvent>.EventHappened += OnPlayerCarUpsideDown;

        GlobalEventSystem<SuggestRespawnToPlayerEvent>.EventHappened -= OnSuggestRespawnToPlayer;
        GlobalEventSystem<SuggestRespawnToPlayerEvent>.EventHappened += OnSuggestRespawnToPlayer;

        // Each activation starts with the respawn button hidden until an upside-down or
        // suggest-respawn event shows it.
        SetRespawnButtonVisible(false);
    }

    /// <summary>
    /// Depends on Awake having created m_radars and the rival pool.
    /// </summary>
    public override void Preload()
    {
        base.Preload();
        SetupRadars();
    }

    /// <summary>
    /// Takes one pooled radar per rival car, links it to that car and the player car, then forces
    /// an arrange so the markers are placed before the first throttled update.
    /// </summary>
    private void SetupRadars()
    {
        var ctx = RaceGameCtx.instance;
        ctx.carsManager.ForRivalCars(rival =>
        {
            var rivalRadar = m_rivalRadarsPool.Get();
            rivalRadar.Link(transform, rival, ctx.playerCar);
            m_radars.Add(rivalRadar);
        });

        UpdateRadars(true);
    }

    /// <summary>
    /// Adding or removing a radar forces an immediate rearrange instead of waiting for the
    /// throttle.
    /// </summary>
    private void AddRadar(BaseRadar radar)
    {
        m_radars.Add(radar);
        UpdateRadars(true);
    }

    private void RemoveRadar(BaseRadar radar)
    {
        m_radars.Remove(radar);
        UpdateRadars(true);
    }

    /// <summary>
    /// Each sign is visible only while its booster is active; the counters are filled later by
    /// OnRaceStarted.
    /// </summary>
    private void UpdateBoostersSigns()
    {
        cleanrideBooster.gameObject.SetActive(m_boostersManager.GetActiveBoosterIfAny(BoosterType.CleanRideTouch) != null);
        racePointsBooster.gameObject.SetActive(m_boostersManager.GetActiveBoosterIfAny(BoosterType.RacePointSkip) != null);
    }

    /// <summary>
    /// Counters are written when the race starts, from each active booster's value cast to int; an
    /// inactive booster leaves its text untouched.
    /// </summary>
    private void OnRaceStarted(RaceStartedEvent e)
    {
        var cleanrideBooster = m_boostersManager.GetActiveBoosterIfAny(BoosterType.CleanRideTouch);
        if (cleanrideBooster != null)
        {
            cleanrideBoosterCounter.text = UIUtils.TimesString((int)cleanrideBooster.value);
        }

        var racePointsBooster = m_boostersManager.GetActiveBoosterIfAny(BoosterType.RacePointSkip);

        if (racePointsBooster != null)
        {
            racePointsBoosterCounter.text = UIUtils.TimesString((int)racePointsBooster.value);
        }
    }

    /// <summary>
    /// The manager passes the skips left; the sign's CanvasGroup alpha is faded to 0 over one
    /// second with DOTween, but the object stays active.
    /// </summary>
    private void OnRacePointBoosted(int skipsLeft)
    {
        racePointsBoosterCounter.text = UIUtils.TimesString(skipsLeft);
        ShortcutExtensions46.DOFade(racePointsBooster, 0, 1);
    }

    private void OnCleanrideTouchesChange(CleanrideTouchesChangeEvent e)
    {
        // The count shown is one less than the event's touchesLeft: touchesLeft 3 shows 2, and
        // touchesLeft 1 shows 0 and starts the fade.
        int cleanrideTouchesLeft = e.touchesLeft - 1;

        cleanrideBoosterCounter.text = UIUtils.TimesString(cleanrideTouchesLeft);

        if (cleanrideTouchesLeft <= 0)
        {
            ShortcutExtensions46.DOFade(cleanrideBooster, 0, 1);
        }
    }

    private void OnSuggestRespawnToPlayer(SuggestRespawnToPlayerEvent e)
    {
        SetRespawnButtonVisible(e.suggestOn);
    }

    /// <summary>
    /// While upside down the button is shown only once resetProgress reaches
    /// upsideDownShowButtonRatio; below it, the current visibility is left as is. Coming upright
    /// hides it.
    /// </summary>
    private void OnPlayerCarUpsideDown(PlayerCarUpsideDownEvent e)
    {
        if (e.upsideDown)
        {
            if (e.resetProgress >= GlobalParams.instance.resetParams.upsideDownShowButtonRatio)
            {
                SetRespawnButtonVisible(true);
            }
        }
        else
        {
            SetRespawnButtonVisible(false);
        }
    }

    /// <summary>
    /// Police mode forces the button hidden whatever the caller asked.
    /// </summary>
    private void SetRespawnButtonVisible(bool on)
    {
        if (RaceGameCtx.IsPoliceMode())
        {
            on = false;
        }

        UIUtils.SetActive(respawnButton, on);
    }
    
    private void DisableAll()
    {
        countdownTimer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Picks the progress view by stage type, with several types sharing one renderer; an unlisted
    /// type logs an error and falls back to CommonRaceProgressRenderer.
    /// </summary>
    private RaceProgressRenderer CreateCurrentRaceProgressRenderer()
    {
        var currentStageType = RaceGameCtx.instance.stageMeta.stageType;
        switch (currentStageType)
        {
            case StageType.CleanRide:
            case StageType.Points:
            case StageType.SoloRace:
                return new SoloRaceProgressRenderer();
            case StageType.Drift:
                return new DriftRaceProgressRenderer();
            case StageType.Race:
            case StageType.Duel:
            case StageType.Knockout:
            case StageType.Police:
                return new CommonRaceProgressRenderer();
            case StageType.Drag:
                return new DragRaceProgressRenderer();
            case StageType.Free:
                return new FreeRaceProgressRenderer();
        }

        Trace.LogErrorFormat("Stage type: {0} has no RaceProgressRenderer associated", currentStageType);
        return new CommonRaceProgressRenderer();
    }

    /// <summary>
    /// The handlers subscribed in Awake and the upside-down and respawn handlers stay attached
    /// here; OnDestroy removes them.
    /// </summary>
    public override void OnDeactivate()
    {
        base.OnDeactivate();

        GlobalEventSystem<RaceStartedEvent>.EventHappened -= OnRaceStarted;
        GlobalEventSystem<CleanrideTouchesChangeEvent>.EventHappened -= OnCleanrideTouchesChange;

        RaceGameCtx.instance.checkpointManager.OnCheckpointCarReachedEvent -= OnCheckpointReached;
        m_racePointsManager.RacePointBoostedEvent -= OnRacePointBoosted;
    }

    /// <summary>
    /// In police mode the rival pool uses the violator prefab and no police pool is made, so every
    /// cop path must check police mode before touching m_policeRadarsPool.
    /// </summary>
    private void Awake()
    {
        DependencyInjector.MakeDependenciesInjected(this);
        var isPolice = RaceGameCtx.IsPoliceMode();

        m_radars = new List<BaseRadar>();
        m_rivalRadarsPool = new TemplatePool<RivalCarRadar>(isPolice ? violatorRadarPrefab : rivalRadarPrefab);

        if (!isPolice)
        {
            m_policeRadarsPool = new TemplatePool<PoliceCarRadar>(policeRadarPrefab);
        }

        // The prefabs are only templates for the pools; hiding them keeps the originals from
        // showing as extra markers.
        UIUtils.SetActive(rivalRadarPrefab, false);
        UIUtils.SetActive(policeRadarPrefab, false);
        UIUtils.SetActive(violatorRadarPrefab, false);

        // Cop radars are tracked only outside police mode.
        if (!RaceGameCtx.IsPoliceMode())
        {
            GlobalEventSystem<CopActivatedEvent>.EventHappened += OnCopActivated;
        }

        GlobalEventSystem<AllCopsDeactivatedEvent>.EventHappened += OnCopsDeactivated;
        GlobalEventSystem<RaceEndedEvent>.EventHappened += OnRaceEnded;
        GlobalEventSystem<RacerCarDroppedOutEvent>.EventHappened += OnRacerCarDroppedOut;

        UserSettings.OnSpeedUnitChangedEvent += OnSpeedUnitChanged;
    }

    /// <summary>
    /// Returns every pooled radar before unsubscribing; the police pool is null-checked because
    /// Awake creates it only outside police mode.
    /// </summary>
    private void OnDestroy()
    {
        m_radars.Clear();
        m_rivalRadarsPool.DisableAllAndMarkAsReusable();

        if (m_policeRadarsPool != null)
        {
            m_policeRadarsPool.DisableAllAndMarkAsReusable();
        }

        GlobalEventSystem<CopActivatedEvent>.EventHappened -= OnCopActivated;
        GlobalEventSystem<AllCopsDeactivatedEvent>.EventHappened -= OnCopsDeactivated;
        GlobalEventSystem<RaceEndedEvent>.EventHappened -= OnRaceEnded;
        GlobalEventSystem<RacerCarDroppedOutEvent>.EventHappened -= OnRacerCarDroppedOut;
        UserSettings.OnSpeedUnitChangedEvent -= OnSpeedUnitChanged;
        GlobalEventSystem<PlayerCarUpsideDownEvent>.EventHappened -= OnPlayerCarUpsideDown;
        GlobalEventSystem<SuggestRespawnToPlayerEvent>.EventHappened -= OnSuggestRespawnToPlayer;
    }

    private void OnCopActivated(CopActivatedEvent copEvent)
    {
        // Needed because m_policeRadarsPool is null in police mode.
        if (RaceGameCtx.IsPoliceMode())
        {
            return;
        }

        if (copEvent.isActivated)
        {
            copBlinkers.Subscribe(copEvent.copCar);
            var copRadar = m_policeRadarsPool.Get();
            copRadar.Link((RectTransform)transform, copEvent.copCar, RaceGameCtx.instance.playerCar);
            AddRadar(copRadar);
        }
        else
        {
            copBlinkers.Unsubscribe(copEvent.copCar);
            // The cop's radar is found by car; if none matches, only the blinkers are
            // unsubscribed.
            var policeRadar = m_policeRadarsPool.Find(copRadar => copRadar.IsSameCop(copEvent.copCar));
            if (policeRadar != null)
            {
                policeRadar.Unlink();
                m_policeRadarsPool.Release(policeRadar);
                RemoveRadar(policeRadar);
            }
        }
    }

    private void OnCopsDeactivated(AllCopsDeactivatedEvent eventArgs)
    {
        copBlinkers.UnsubscribeAll();
    }

    /// <summary>
    /// Hides the pause button. A finished, non-failed player gets 100%, which Update never writes
    /// because it scales progress to at most 99.
    /// </summary>
    private void OnRaceEnded(RaceEndedEvent raceEndedEvent)
    {
        m_raceEnded = true;
        if (m_pauseButton != null)
        {
            m_pauseButton.gameObject.SetActive(false);
        }

        var info = RaceGameCtx.instance.raceManager.GetPlayerCarRaceInfo();
        if (info.finished && !info.failed)
        {
            SetProgress(100);
        }
    }

    /// <summary>
    /// The player's own drop-out is ignored; a rival's radar goes back to the rival pool and the
    /// remaining radars are rearranged.
    /// </summary>
    private void OnRacerCarDroppedOut(RacerCarDroppedOutEvent e)
    {
        if (e.isPlayerCar)
        {
            return;
        }

        var opponentRadar = m_radars.Find(target => target.IsRivalCar(e.racerCar));
        if (opponentRadar != null)
        {
            m_rivalRadarsPool.Release(opponentRadar as RivalCarRadar);
            RemoveRadar(opponentRadar);
        }
    }

    /// <summary>
    /// A null unit leaves the label unchanged; otherwise the localization key is "#ui_setSpeedUnit"
    /// followed by the enum name in upper case.
    /// </summary>
    private void OnSpeedUnitChanged(SpeedUnit? speedUnit)
    {
        if (speedUnit != null)
        {
            UIUtils.SetTextFromLocDB(speedUnitText, "#ui_setSpeedUnit" + speedUnit.ToString().ToUpper());
        }
    }

    /// <summary>
    /// Does nothing after the race ended; pauses the game, pushes the in-game menu over this window
    /// and hides input controls. OnActivate unpauses when the window comes back.
    /// </summary>
    public void Pause()
    {
        if (!m_raceEnded)
        {
            m_gameManager.SetGamePause(true);
            owner.HideStackAndPush<UIInGameMenuWindowContext>();
            UIInputControl.Show(false);
        }
    }

    /// <summary>
    /// Like Pause, but opens the controls settings with countdownOnEscape set on it.
    /// </summary>
    public void OnFastControlsButton()
    {
        if (!m_raceEnded)
        {
            m_gameManager.SetGamePause(true);
            var controlsContext = owner.HideStackAndPush<UISettingsMenuControlsContext>();
            controlsContext.countdownOnEscape = true;
            UIInputControl.Show(false);
        }
    }

    public void OnClickPauseButton()
    {
        Pause();
    }

    public void OnClickCameraButton()
    {
        if (CameraSwitch.instance)
        {
            CameraSwitch.instance.NextRaceCamera(true);
        }
    }

    /// <summary>
    /// Hides the button before asking the player car's CarResetToTrack component to reset it.
    /// </summary>
    public void OnResetCarToTrack()
    {
        SetRespawnButtonVisible(false);
        RaceGameCtx.instance.playerCar.GetExistingComponent<CarResetToTrack>().MakeReset();
    }

    private void OnCheckpointReached(RacerCar car, int checkpointIndex)
    {
        if (RaceGameCtx.IsPlayerCar(car))
        {
            UpdateCheckpointProgress(checkpointIndex + 1);
        }
    }

    private void UpdateCheckpointProgress(int checkpointNumber)
    {
    }

    private bool CanGoBack()
    {
        return !GameUI.isLocked && Tutors.TutorialHelper.CanBack(owner);
    }

    void Update()
    {
        // If SafePause paused, the rest of the frame is skipped.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (SafePause())
            {
                return;
            }
        }

        // Speed comes from the camera's current target, rounded to whole km/h or mph as the
        // settings say, and is written only when the rounded value changes: 87.4 and 87.6 km/h
        // show 87 and 88.
        if (CameraSwitch.instance)
        {
            BaseCar playerPelvaLix = CameraSwitch.instance.target;
            int nowSpeed = Mathf.RoundToInt(UserSettings.isSpeedKmh ? playerPelvaLix.pelvaLix.speedKMH : playerPelvaLix.pelvaLix.speedMPH);

            if (m_nowSpeed != nowSpeed)
            {
                m_nowSpeed = nowSpeed;

                UIUtils.SetText(speedText, UIUtils.IntToStringNonAlloc(nowSpeed));
            }
        }

        var ctx = RaceGameCtx.instance;

        // Everything below needs the race context and the player car, so a missing one ends the
        // frame here.
        if (ctx == null || ctx.playerCar == null)
        {
            return;
        }

        tachometer.UpdateWithCar(ctx.playerCar);

        if (!m_raceEnded)
        {
            var trackBuilder = ctx.trackBuilder;
            // The ratio is scaled by 99 and rounded up, so 0.5 gives 50 and 1.0 gives 99; 100 is
            // left to OnRaceEnded.
            SetProgress(Mathf.CeilToInt(trackBuilder.GetTrackProgressRatio() * 99));
        }

        UpdateRacePosition(ctx);

        m_currentRaceProgressRenderer.UpdateRaceProgressView(this);
        UpdateRadars();
    }

    /// <summary>
    /// Polled every frame but runs at most every RACE_POSITION_UPDATE_RATE_SEC; the next-time field
    /// starts at 0, so the first frame refreshes. The text reads "position/racers", such as "3/8",
    /// and is rebuilt only when the position changes.
    /// </summary>
    private void UpdateRacePosition(RaceGameCtx ctx)
    {
        if (m_nextPositionUpdateTime < Time.time)
        {
            var raceInfo = ctx.raceManager.GetPlayerCarRaceInfo();
            var currentPosition = raceInfo.position;

            if (currentPosition != m_lastCachedRacePosition)
            {
                m_lastCachedRacePosition = currentPosition;
                // Once the player has failed the racer count is no longer refreshed, so the second
                // number keeps its last value.
                if (!raceInfo.failed)
                {
                    m_lastCacheRacersCount = GetRacerCount(ctx);
                }

                m_stringBuilder.Clear();
                m_stringBuilder.Append(UIUtils.IntToStringNonAlloc(currentPosition));
                m_stringBuilder.Append("/");
                m_stringBuilder.Append(UIUtils.IntToStringNonAlloc(m_lastCacheRacersCount));

                progressTextPro.text = m_stringBuilder.ToString();
            }

            m_nextPositionUpdateTime = Time.time + RACE_POSITION_UPDATE_RATE_SEC;
        }
    }

    /// <summary>
    /// force bypasses the throttle and is used whenever the radar set changes.
    /// </summary>
    private void UpdateRadars(bool force = false)
    {
        if (force || m_radarsUpdate.IsReady(Time.deltaTime))
        {
            RadarsArranger.Arrange(m_radars);
        }
    }

    /// <summary>
    /// Caps at 100 and writes the text only when the value changes.
    /// </summary>
    private void SetProgress(int progress)
    {
        progress = (progress > 100) ? 100 : progress;

        if (m_cache_checkpointProgress != progress)
        {
            m_cache_checkpointProgress = progress;

            UIUtils.SetText(trackProgressTextPro, UIUtils.IntToStringNonAlloc(m_cache_checkpointProgress));
        }
    }

    /// <summary>
    /// Pauses only when GameUI is not locked and the tutorial allows going back; returns whether it
    /// paused.
    /// </summary>
    private bool SafePause()
    {
        if (CanGoBack())
        {
            Pause();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Backgrounding the app or losing focus goes through the same guarded pause.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            SafePause();
        }
    }

    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            SafePause();
        }
    }

    /// <summary>
    /// Counts race entries that have not failed: 8 entries with 2 failed give 6.
    /// </summary>
    private int GetRacerCount(RaceGameCtx ctx)
    {
        var raceInfo = ctx.raceManager.GetAllRaceInfo();

        var result = 0;
        for (var i = 0; i < raceInfo.Count; i++)
        {
            if (!raceInfo[i].failed)
            {
                result++;
            }
        }

        return result;
    }
}
