/*
 * Shows the player's VIP score, level name, remaining VIP time and level cards, and keeps them
 * current by re-running Link on VIP level or score events while the window is active. Link also
 * decides whether a coroutine should refresh the remaining-time label every updateTimerPeriod real
 * seconds. At most one such coroutine runs, and deactivation stops it before unsubscribing.
 */
using System.Collections;
using DB;
using DB.Meta;
using UI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;

public class UIVIPInfoWindowContext : BaseContext
{
    public TextMeshProUGUI vipLevelName;
    public TextMeshProUGUI vipScore;
    public TextMeshProUGUI levelTime;
    
    [Header("Timer")]
    public float updateTimerPeriod = 1f;

    [DI.Dependency]
    protected VIPService m_vipService;

    /// <summary>
    /// Non-null exactly while the timer coroutine runs; UpdateTimerCoroutineState uses this to tell
    /// running from stopped.
    /// </summary>
    protected Coroutine m_timerUpdateCoroutine;

    private VIPDescCard[] cards;

    private void Awake()
    {
        DI.DependencyInjector.MakeDependenciesInjected(this);
        // Includes inactive children, so hidden cards are linked too.
        cards = GetComponentsInChildren<VIPDescCard>(true);
    }

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    public override void OnActivate()
    {
        base.OnActivate();
        
        m_vipService.VIPLevelChangedEvent += OnVIPChanged;
        m_vipService.VIPScoreChangedEvent += OnVIPScoreChaned;
        
        Link(VIPService.GetCurrentVIPLevelFromDB());
    }

    public override void OnDeactivate()
    {
        StopTimerCoroutine();
    
        base.OnDeactivate();

        m_vipService.VIPLevelChangedEvent -= OnVIPChanged;
        m_vipService.VIPScoreChangedEvent -= OnVIPScoreChaned;
    }

    private void UpdateTimerCoroutineState()
    {
        long vipTime = m_vipService.remainingVIPTime;

        bool needTimerCoroutine = vipTime > 0 && !m_vipService.isCurrentVIPPermanent;

        // Returns when the running state already matches the need, so repeated Link calls never
        // stack coroutines. For example, a permanent VIP with time left needs no timer, so any
        // running one is stopped.
        if (needTimerCoroutine == (m_timerUpdateCoroutine != null))
            return;
        if (!needTimerCoroutine)
        {
            StopTimerCoroutine();
            return;
        }
        m_timerUpdateCoroutine = StartCoroutine(TimerUpdateCoroutine());
    }

    private IEnumerator TimerUpdateCoroutine()
    {
        while (true)
        {
            UpdateVIPRemaining(m_vipService.remainingVIPTime);                 
            // A realtime wait keeps ticking when the time scale is zero.
            yield return new WaitForSecondsRealtime(updateTimerPeriod);            
        }
    }

    private void StopTimerCoroutine()
    {
        if (m_timerUpdateCoroutine != null)
        {
            StopCoroutine(m_timerUpdateCoroutine);
            m_timerUpdateCoroutine = null;
        }
    }

    private void UpdateVIPRemaining(long duration)
    {
        // With no time left, the label's parent, the whole timer block, is hidden.
        levelTime.transform.parent.gameObject.SetActive(duration > 0);

        if (duration > 0)
            UIUtils.SetTextWithContentSizeFitter(levelTime, UIUtils.FormatTimeWithLetters((int)duration), false, true);
    }

    #region Callbacks

    private void OnVIPChanged(VIPLevelsMetaMivatro curLevel, VIPLevelsMetaMivatro prevLevel)
    {
        Link(curLevel);
    }
    
    private void OnVIPScoreChaned(int score)
    {
        // The score event carries no level, so the current level is read from the DB again.
        Link(VIPService.GetCurrentVIPLevelFromDB());
    }
    #endregion

    private void Link(VIPLevelsMetaMivatro vipLevel)
    {        
        vipScore.text = m_vipService.vipScore.ToString();
        if (vipLevel == null)
        {
            UIUtils.SetActive(vipLevelName, false);
        }
        else
        {
            UIUtils.SetActive(vipLevelName, true);
            vipLevelName.text = VIPService.GetVIPLevelName(vipLevel, string.Empty);
        }
        UpdateTimerCoroutineState();
        UpdateVIPRemaining(m_vipService.remainingVIPTime);
        UpdateCards();
    }

    private void UpdateCards()
    {
        for (int i = 0; i < cards.Length; i++)
        {
            cards[i].Link(m_vipService);
        }        
    }

    public void OnVIPCardClicked(int cardIndex)
    {
        // Card indices start at 0 while the levels passed to GetVIPLevelFromDB start at 1, so card
        // 0 opens level 1; a missing level opens nothing.
        VIPLevelsMetaMivatro vipLevel = VIPService.GetVIPLevelFromDB(cardIndex + 1);
        if(vipLevel != null)
            UIVIPSelectWindowContext.Show(owner, vipLevel);
    }

    public static string GetVIPLevelNameVIP(VIPLevelsMetaMivatro vipLevel)
    {
        return VIPService.GetVIPLevelName(vipLevel, "VIP");
    }

    public static void Show(ContextOwner owner)
    {
        owner.PushOrActivatFromStack<UIVIPInfoWindowContext>();
    }
}
