/*
 * Drives the free race HUD. OnActivate subscribes to the time and checkpoint events of
 * FreeRace.instance, and OnDeactivate unsubscribes. Update refreshes the checkpoint counters and
 * distance through a RareUpdate throttle. Time changes drive a fill bar, its colour and a timer.
 * When time runs out, the fuel icon starts blinking, a gold purchase of extra seconds may be
 * offered, and the end-race delay counts down; time rising above zero cancels all three. Each
 * reached checkpoint plays a banner and briefly fades in its reward.
 */
using System.Collections;
using TMPro;
using UI.Animation.TweenedComponents;
using UI.SmallComponents;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Assertions;

using Utils.Timers;
using DG.Tweening;
using DI;

using DB;
using Races;
using Utils.Extensions;

using DB.Meta;
using DB.Meta.SmallSerializables;

public class UIFreeRaceContext : BaseContext
{
    /* Начальная инициализация */
    public CanvasGroup      panelCanvasGroup;


    [Header("Checkpoints")]
    public TextMeshProUGUI  currentCheckpointsText;
    public TextMeshProUGUI  totalCheckpointsText;
    public TextMeshProUGUI  nextDistanceText;     // дистанция до чекпоинта


    [Header("Checkpoint reward")]
    public CanvasGroup      checkpointRewardCanvasGroup;
    public DropRewardPanel  checkpointRewardPanel;


    [Header("Checkpoints progress")]
    public CheckPointReachedAnimator checkPointReachedAnimator;

    [Header("Limit")]
    public NonAllocCountdownTimer limitTimer;    // таймер  в минутсекундах
    public Image        limitImage;             // цветовая полоска
    public Color        limitColorMin = Color.red;
    public Color        limitColorMax = Color.green;

    [Header("Fuel Blinking")]
    public CanvasGroup  fuelCanvasGroup;        // бегающая бочка кидающая искры

    [Header("Additional time")]
    public TextBadge    additionalTextBadge;
    public GameObject   buySecondsRoot;
    public Animation    buySecondsAnimation;
    public TextMeshProUGUI buySecondsButton;        //кнопка +5 сек за золото

    /* Поля и методы */
    FreeRace            m_freeRace;
    /// <summary>
    /// Throttles UpdateStates: Update feeds it the frame delta and refreshes only when IsReady
    /// reports true.
    /// </summary>
    RareUpdate          m_rareUpdate = new RareUpdate(0.25f);
    /// <summary>
    /// Non-null while the out-of-time blinking runs; it also keeps that setup from starting again
    /// on later zero-time events.
    /// </summary>
    Tweener             m_fuelTweener;

    /// <summary>
    /// Non-null while the end-race countdown runs, so a returning time can stop it.
    /// </summary>
    Coroutine           m_counterCoroutine;
    Coroutine           m_rewardCoroutine;


    /* Начальная инициализация */

    public override bool IsBlockingGoingBack(bool isPhysicalKey) { return true; }

    public override void OnActivate()
    {
        base.OnActivate();

        DependencyInjector.MakeDependenciesInjected(this);

        // Kills tweens left over from an earlier activation before the new fade starts.
        panelCanvasGroup.DOKill();
        fuelCanvasGroup.DOKill();
        checkpointRewardCanvasGroup.DOKill();
        checkPointReachedAnimator.Kill();

        panelCanvasGroup.DOFade(1f, 1f);

        m_freeRace = FreeRace.instance;
        m_freeRace.TimeChangedEvent += OnTimeChanged;
        m_freeRace.CheckPointReachedEvent += OnCheckPointReached;

        // Syncs the bar with the current time at once, rather than waiting for the next event.
        OnTimeChanged(m_freeRace.playerTime, m_freeRace.timeLimit);

        UpdateStates();

        additionalTextBadge.gameObject.SetActive(false);
        buySecondsRoot.gameObject.SetActive(false);
        checkpointRewardCanvasGroup.gameObject.SetActive(false);
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();

        m_freeRace.TimeChangedEvent -= OnTimeChanged;
        m_freeRace.CheckPointReachedEvent -= OnCheckPointReached;
    }

    void Update()
    {
        if (m_rareUpdate.IsReady(Time.deltaTime))
        {
            UpdateStates();
        }
    }

    private void UpdateStates()
    {
        UpdateCheckpoints();
        UpdateNextDistance();
    }

    private void OnTimeChanged(float value, float maxValue)
    {
        // Fraction of time left: 30 of 60 gives a half-filled bar tinted halfway between
        // limitColorMin and limitColorMax.
        float val = value / maxValue;

        limitImage.fillAmount = val;
        limitImage.color = Color.Lerp(limitColorMin, limitColorMax, val);

        limitTimer.SetTime(value);

        // Out-of-time effects start only on the first zero report, since m_fuelTweener stays set
        // afterwards.
        if (value <= 0f && m_fuelTweener == null)
        {
            fuelCanvasGroup.DOKill();
            fuelCanvasGroup.alpha = 1f;

            // Blinking, the purchase offer and the countdown start only when the race has a
            // positive limit.
            if (maxValue > 0)
            {
                // Endless yoyo fade of 0.5 s each way; SetUpdate(true) runs it on unscaled time,
                // so it keeps blinking at a time scale of zero.
                m_fuelTweener = fuelCanvasGroup.DOFade(0f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);

                if (m_counterCoroutine != null)
                {
                    StopCoroutine(m_counterCoroutine);
                }

                InitBuyAddSecondsButton();
                // Any existing countdown was stopped above. endRaceDelay is truncated to whole
                // seconds, so 5.9 becomes 5.
                m_counterCoroutine = StartCoroutine(CountdownCoroutine((int)(DB.Globals.GlobalParams.instance.freeRaceParams.endRaceDelay)));
            }
        }
        else if (value > 0f)
        {
            // Time came back above zero, so the blinking stops and the icon returns to full
            // opacity.
            if (m_fuelTweener != null)
            {
                fuelCanvasGroup.DOKill();
                m_fuelTweener = null;

                fuelCanvasGroup.alpha = 1f;
            }

            // Removes the countdown badge and the purchase offer together with the countdown.
            if (m_counterCoroutine != null)
            {
                StopCoroutine(m_counterCoroutine);
                m_counterCoroutine = null;

                buySecondsRoot.gameObject.SetActive(false);
                additionalTextBadge.SetActive(false);
            }
        }
    }

    private int GetGoldsForAddSeconds()
    {
        return m_freeRace.GetPriceForNextBuyTime();
    }

    private int GetSecondsToAddForGold()
    {
        return m_freeRace.GetSecondsToAddForGold();
    }

    private void InitBuyAddSecondsButton()
    {
        int goldCoast = GetGoldsForAddSeconds();

        // Without enough gold the offer is not shown at all.
        if (!MoneyManager.instance.IsEnoughGold(goldCoast))
        {
            buySecondsRoot.gameObject.SetActive(false);
            return;
        }

        int timeToAdd = GetSecondsToAddForGold();

        buySecondsRoot.gameObject.SetActive(true);

        if (buySecondsAnimation != null)
        {
            buySecondsAnimation.Rewind();
            buySecondsAnimation.Play();
        }

        string tmpl = LocDB.Get("#ui_free_race_buy_time");
        tmpl = UIUtils.ConvertTagsToTextIcons(tmpl);

        // The first argument fills the template's {0} with the seconds, and the second fills {1}
        // with the gold price.
        buySecondsButton.text = string.Format(tmpl, timeToAdd, goldCoast);
    }

    public void OnClickBuySeconds()
    {
        // If FreeRace reports the higher time through TimeChangedEvent, the value > 0 branch of
        // OnTimeChanged stops the countdown.
        m_freeRace.AddBuyedSeconds();
        buySecondsRoot.gameObject.SetActive(false);
    }

    private IEnumerator CountdownCoroutine(int seconds, float stepTime = 1f)
    {
        // Shows seconds down to 1, waiting stepTime of real time each step, so pausing time scale
        // does not stall it. A value of zero or less skips straight to hiding.
        for (int i = seconds; i >= 1; --i)
        {
            additionalTextBadge.Set(UIUtils.IntToStringNonAlloc(i), false);
            yield return new WaitForSecondsRealtime(stepTime);
        }

        buySecondsRoot.gameObject.SetActive(false);
        additionalTextBadge.SetActive(false);

        // Cleared so OnTimeChanged does not try to stop a countdown that has already finished.
        m_counterCoroutine = null;
    }

    private IEnumerator RewardCoroutine()
    {
        checkpointRewardCanvasGroup.DOKill();
        checkpointRewardCanvasGroup.alpha = 0f;

        if (checkpointRewardPanel != null)
        {
            // The reward depends on the order of the last stage and the number of the last
            // checkpoint reached.
            DropReward dropReward = RewardManager.GetFreeRaceCheckPointReward(RaceContextData.lastStage.order, m_freeRace.lastCheckPointNumber);

            checkpointRewardPanel.Link(owner, dropReward.actualCoins, dropReward.actualGold, dropReward.actualExperience, dropReward.GetInventoryItems(true), 0);
        }

        checkpointRewardCanvasGroup.gameObject.SetActive(true);

        // Fade in for 0.5 s, hold for 2 s of real time, then fade out for 0.5 s, about 3 s in all.
        yield return checkpointRewardCanvasGroup.DOFade(1f, 0.5f).WaitForCompletion();
        yield return new WaitForSecondsRealtime(2f);
        yield return checkpointRewardCanvasGroup.DOFade(0f, 0.5f).WaitForCompletion();

        checkpointRewardCanvasGroup.gameObject.SetActive(false);

        if (checkpointRewardPanel != null)
        {
            // Empties the item views filled by Link, so they do not pile up across checkpoints.
            checkpointRewardPanel.itemsViewer.Clear();
        }

        m_rewardCoroutine = null;
    }

    private void OnCheckPointReached(int checkPointNumber, bool isNew)
    {
        string text = LocDB.Get(isNew ? "#ui_free_race_new_checkpoint_reached" : "#ui_free_race_checkpoint_reached");
        checkPointReachedAnimator.PlaySequence(text);

        if (m_rewardCoroutine != null)
        {
            // A new checkpoint restarts the reward display; the new coroutine's DOKill also cuts
            // off any fade the old one left running.
            StopCoroutine(m_rewardCoroutine);
        }

        m_rewardCoroutine = StartCoroutine(RewardCoroutine());
    }

    private void UpdateCheckpoints()
    {
        UIUtils.SetText(currentCheckpointsText, m_freeRace.lastCheckPointNumber.ToString(), true);
        UIUtils.SetText(totalCheckpointsText, m_freeRace.totalCheckPointsCount.ToString(), true);
    }

    private void UpdateNextDistance()
    {
        // Divides by 1000 and formats with "F", which gives two decimals by default, so 1234 is
        // shown as 1.23.
        UIUtils.SetText(nextDistanceText, (m_freeRace.GetDistanceToNextCheckpoint()/1000f).ToString("F"), true);
    }
}
