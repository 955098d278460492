/*
 * Shows the player's VIP level, score and remaining VIP time, and keeps them current while the
 * panel is enabled. Dependencies are injected in Awake, so the service is ready by OnEnable.
 * OnEnable subscribes to the service's level, score and duration events, then pulls the current
 * values through UpdateInfo. Each level change also decides whether a repeating coroutine should
 * refresh the remaining time by itself. OnDisable unsubscribes and stops that coroutine.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class VIPPanel : MonoBehaviour
{
    public TextMeshProUGUI curLevel;
    public TextMeshProUGUI curScore;
    public TextMeshProUGUI levelTime;

    [DI.Dependency]
    protected VIPService m_vipService;

    /// <summary>
    /// Handle to the running countdown coroutine; null means no refresh loop is active, which
    /// UpdateTimerCoroutineState relies on to avoid starting a second one.
    /// </summary>
    private Coroutine m_timerUpdateCoroutine;


    /// <summary>
    /// Seconds between countdown refreshes, waited in real time, so time scaling does not slow the
    /// display.
    /// </summary>
    public float updateTimerPeriod = 1.0f;

    void Awake()
    {
        DI.DependencyInjector.MakeDependenciesInjected(this);
    }

    void OnEnable()
    {
        m_vipService.VIPLevelChangedEvent += UpdateLevel;
        m_vipService.VIPScoreChangedEvent += UpdateScore;
        m_vipService.VIPDurationChangedEvent += UpdateVIPRemaining;

        // Runs after subscribing so the panel shows current values at once instead of waiting for
        // the next event.
        UpdateInfo();
    }

    void UpdateLevel(DB.Meta.VIPLevelsMetaMivatro newLevel, DB.Meta.VIPLevelsMetaMivatro oldLevel)
    {
        // A null level hides the level label.
        if (newLevel == null)
        {
            curLevel.gameObject.SetActive(false);
        }
        else
        {
            curLevel.gameObject.SetActive(true);
            curLevel.text = newLevel.id.ToString();
        }

        // Whether the countdown should run depends on the level, so it is checked again on every
        // level change.
        UpdateTimerCoroutineState();
    }

    void UpdateScore(int score)
    {
        curScore.text = score.ToString();
    }

    // in seconds
    void UpdateVIPRemaining(long duration)
    {
        // Hides the whole time row (the label's parent) when the duration is zero or negative.
        levelTime.transform.parent.gameObject.SetActive(duration > 0);
        if(duration > 0)
        {
            // The second argument is true only above one hour: 5400 seconds passes true, 1800
            // passes false.
            levelTime.text = UIUtils.TimeToString(duration, duration > 3600);
        }
    }

    public void OnClickPanel()
    {
        var parentContext = GetComponentInParent<BaseContext>();
        UIVIPInfoWindowContext.Show(parentContext.owner);
    }

    void UpdateTimerCoroutineState()
    {
        long remaining = m_vipService.remainingVIPTime;
        // A permanent VIP status gets no countdown, so a positive remaining time alone is not
        // enough.
        bool need = (remaining > 0 && m_vipService.isCurrentVIPPermanent == false);
        bool haveCoroutine = m_timerUpdateCoroutine != null;

        // Nothing to do when the loop's state already matches what is needed.
        if(need == haveCoroutine)
        {
            return;
        }

        if(!need)
        {
            StopTimerCoroutine();
            return;
        }

        m_timerUpdateCoroutine = StartCoroutine(TimerUpdateCoroutine());
    }

    IEnumerator TimerUpdateCoroutine()
    {
        // Loops until StopTimerCoroutine stops it.
        while(true)
        {
            UpdateVIPRemaining(m_vipService.remainingVIPTime);
            yield return new WaitForSecondsRealtime(updateTimerPeriod);
        }
    }

    void UpdateInfo()
    {
		var vipMeta = VIPService.GetCurrentVIPLevelFromDB();
        // The same meta is passed as both new and old level, since UpdateLevel reads only the new
        // one.
        UpdateLevel(vipMeta, vipMeta);
        UpdateScore(m_vipService.vipScore);
        UpdateVIPRemaining(m_vipService.remainingVIPTime);
    }

    void OnDisable()
    {
        m_vipService.VIPLevelChangedEvent -= UpdateLevel;
        m_vipService.VIPScoreChangedEvent -= UpdateScore;
        m_vipService.VIPDurationChangedEvent -= UpdateVIPRemaining;

        StopTimerCoroutine();
    }

    void StopTimerCoroutine()
    {
        if(m_timerUpdateCoroutine != null)
        {
            StopCoroutine(m_timerUpdateCoroutine);
            m_timerUpdateCoroutine = null;
        }
    }
}
