/*
 * Runs the post-race results screen. On activation it picks the win, fail or free-race panel and
 * its finish animation, queues follow-up game events, and starts one coroutine chain. That chain
 * plays the finish picture, slides in cash bonus lines with counting tweens, reveals gacha loot,
 * animates the experience bar, and then enables the buttons. The nested TotalRewardValue keeps the
 * running cash total, keyed by line label, so that repeated tween updates add only their increase.
 * Skipping raises Unity's Time.timeScale and makes DOTween follow it, and OnEndAnimation restores
 * both; a static flag lets the next activation fast-forward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Custom;
using DB;
using DB.Globals;
using DB.Meta;
using DG.Tweening;
using DI;
using DynamicModels.Data;
using Facebook.Unity;
using General;
using General.Analytics;
using Source.Popups;
using TMPro;
using UI.Context.Finish.Animations;
using UI.Context.Finish.Animations.Gacha;
using UI.Context.Helpers;
using UI.Helpers;
using UI.Popups;
using UI.SmallComponents.RaceResults;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Context
{
    public class UIRaceResultsDetailed : BaseContext
    {
        [Header("Sub-Animations")]
        public FinishWinAnimation finishWinAnimation;
        public FinishFailAnimation finishFailAnimation;
        public FinishWinAnimation finishFreeRaceAnimation;

        /// <summary>
        /// Static, so it outlives this instance: OnClickToGarage sets it, OpenNextWindow and
        /// OnReplay clear it, and OnActivate reads it after starting the show.
        /// </summary>
        private static bool s_skipAnimationsOnActivate = false;

        [Header("UI bonuses elements")]
        public RaceResultLine raceBonusLine;
        public GameObject raceBonusSeparator;

        public RaceResultLine bonusLineTemplate;

        /// <summary>
        /// Global Time.timeScale used while skipping; at 100 a one-second WaitForSeconds ends after
        /// about 0.01 real seconds.
        /// </summary>
        public float skipTimeScale = 100f;

        [Serializable]
        public class ResultPanel
        {
            public GameObject root;
            public Image image;
            public TextMeshProUGUI text;
            public Button restartButton;
            public GameObject buttonsPanel;
        }
        [Header("Sounds")]
        public AudioSource countSoundSource;
        public AudioClip vipSoundClip;

        [Header("Result Panels")]
        public ResultPanel winPanel;
        
        public ResultPanel failPanel;
        public ResultPanel freeRacePanel;

        [Header("Groups")]
        public CanvasGroup expGroup;
        public CanvasGroup bonusGroup;
        public CanvasGroup gachaGroup;

        [Header("Reward")]
        public TextMeshProUGUI rewardExpValue;
        public TextMeshProUGUI totalMoneyValue;
        public TextMeshProUGUI totalGoldVallue;
        public AnimatedGachaViewer gachaItems;

        /// <summary>
        /// Running cash total shown in totalMoneyValue, fed by every counter tween and finally
        /// snapped to the summary by Fix.
        /// </summary>
        private TotalRewardValue m_totalReward = new TotalRewardValue();

        /// <summary>
        /// Pairs a spawned bonus line with the amount its counter should reach, so all collected
        /// lines can count up together later.
        /// </summary>
        private class RaceResultLineBonus
        {
            public RaceResultLine line;
            public int addBonus;
            public RaceResultLineBonus(RaceResultLine line, int addBonus)
            {
                this.line = line;
                this.addBonus = addBonus;
            }
        }

        [Header("Bonuses")]
        public float referenceBonusHeight;
        public RectTransform bonusPanelTransform;
        public RaceResultLine VIPScoreBonus;
        public RaceResultLine driftVIPScoreBonus;
        public RaceResultLine specRaceVIPScoreBonus;
        [Space]
        public TextMeshProUGUI currentVIPBonusProcent;

        [Header("Experience")]
        public TextMeshProUGUI level;
        public TextMeshProUGUI nextLevelExp;
        public TextMeshProUGUI currentExp;
        public RectTransform expProgressBar;
        public RectTransform expProgressBarBg;

        [Header("Free Race")]
        public FreeRaceCardPanel freeRaceCardPanel;
        public GameObject newRecordBadge;

        [DI.Dependency]
        private DB.BaseModel m_model;

        [DI.Dependency]
        private PlayerManager m_playerManager;

        private bool m_isFreeRace;

        /// <summary>
        /// Also serves as a guard: once set, OnActivate returns early, so reactivating the same
        /// instance does not restart the show.
        /// </summary>
        private RaceSummary m_summary;

        private ResultPanel m_curPanel;

        /// <summary>
        /// Experience before this race's reward, clamped at zero; UpdateXPBar subtracts it to get
        /// the gained-XP readout.
        /// </summary>
        private int m_startExpValue;

        private List<RaceResultLine> bonusLines = new List<RaceResultLine>();

        [Header("Animation Pic Params")]
        public float animPic_showDataTime = 1f;

        [Header("Animation rewards")]
        public float animRew_showOneLineTime = 1f;

        public float animRew_resLineSlideOffset = 1000f;
        public float animRew_showOneLinePause = 0.2f;
        public float animRew_fadeOutLineTime = 1f;

        [Header("Animation XP")]
        public float animRew_showXPSpeed = 80;
        public float animRew_showXPMaxTime = 3;

        public float animRew_endShowPause = 1;

        [Header("Animation speedups")]
        public float anim_failSpeedup = 0.6f;
        public float anim_winSpeedup = 1;

        /// <summary>
        /// Multiplier applied by ApplyTimeScale; on a fail with anim_failSpeedup 0.6, a one-second
        /// step becomes 0.6 seconds.
        /// </summary>
        private float m_effectTimeScale = 1f;

        private LayoutGroup m_bonusLayout;
        private bool m_isAnimationSkipped;
        /// <summary>
        /// Captured in Awake and written back in OnEndAnimation, because SkipAllAnimation changes
        /// the global DOTween default.
        /// </summary>
        private bool m_savedDoTweedScaleIndependetFlag;

        public override bool shouldPauseMainRender => false;

        public override bool IsBlockingGoingBack(bool isPhysicalKey)
        {
            // Blocks going back only when the request comes from a physical key; other back
            // requests pass.
            return isPhysicalKey;
        }

        /// <summary>
        /// Becomes true only in OnEndAnimation, after the buttons are shown and the VIP gift check
        /// has run.
        /// </summary>
        public bool isAnimationFinished { get; private set; }

        
        private void Awake()
        {
            isAnimationFinished = false;
            
            // The template stays hidden; InitOtherResultLine clones it under the same parent and
            // activates each clone.
            bonusLineTemplate.gameObject.SetActive(false);
            
            // Prevent problems with SkipAllAnimations when DOTween.defaultTimeScaleIndependent is true because of previous scene disappear animations
            m_bonusLayout = bonusPanelTransform.GetComponent<LayoutGroup>();
            m_savedDoTweedScaleIndependetFlag = DOTween.defaultTimeScaleIndependent;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Summary already captured means the show ran for this instance; skip re-initialising.
            if (m_summary != null)
                return;
            
            m_summary = RaceSummary.current;
            m_isFreeRace = RaceContextData.IsFreeRace();

            // The badge is hidden first and re-shown only for a free race that set a new record.
            UIUtils.SetActive(newRecordBadge, false);
            
            if (m_isFreeRace) {
                FreeRaceInfo freeRaceInfo = RaceContextData.freeRaceInfo;
                freeRaceCardPanel.Set(freeRaceInfo);
                newRecordBadge.SetActive(freeRaceInfo.isNewRecord);
            }

            // Events are queued before the show; OnEndAnimation calls ForceUpdateEvents once the
            // animation ends.
            EnqueueFutureGameEvents(m_summary.isCompletionSuccessful);

            InitShowProcess();

            // StartCoroutine runs ShowStartPic up to its first wait, so the finish animation is
            // already active when SkipAllAnimation force-finishes it below.
            StartCoroutine(ShowProcess());
            
            if (s_skipAnimationsOnActivate)
                SkipAllAnimation();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            
            // Free-race info is reset on leaving, and only when present.
            if (RaceContextData.IsFreeRace()) {
                var freeRaceInfo = RaceContextData.freeRaceInfo;
                if (freeRaceInfo != null)
                    freeRaceInfo.ResetForRace();
            }
        }

        public void OnShowAgain()
        {
        }

        /// <summary>
        /// Need to show window or quests if win race
        /// </summary>
        private void EnqueueFutureGameEvents(bool isWin)
        {
            // A mono race on the last chapter stage queues nothing: neither the chain window nor
            // story processing.
            if (RaceContextData.lastRaceType == RaceType.MonoRace && DependencyInjector.Resolve<ChapterManager>().IsLastStage())
                return;

            if (isWin) {
                GameEvent_ShowRaceChainWindow raceChainWindowEvent = new GameEvent_ShowRaceChainWindow();
                raceChainWindowEvent.Init(RaceContextData.lastStage.id, RaceContextData.lastCampaignId);
                GameNotifyManager.instance.AddGameEvent(raceChainWindowEvent);
            }
            
            DI.DependencyInjector.Resolve<GameStoryManager>().ProcessCampaignRaceFinished(RaceContextData.lastStage, isWin);
        }

        /// <summary>
        /// Only durations wrapped here follow the win/fail speedup; raw waits such as
        /// animRew_showOneLinePause and the gold counter do not.
        /// </summary>
        private float ApplyTimeScale(float time) { return time * m_effectTimeScale; }

        private void OnEnabledBonusLine(Transform transform)
        {
            // Moving the line to the end keeps lines in the order they were enabled.
            transform.SetAsLastSibling();

            // Forces the layout now so sizeDelta already includes the new line when the scale is
            // computed.
            LayoutRebuilder.ForceRebuildLayoutImmediate(bonusPanelTransform);

            // Example: reference 400 and panel height 500 give scale 0.8; scale only shrinks here,
            // and InitShowProcess resets it to one.
            var scale = referenceBonusHeight / bonusPanelTransform.sizeDelta.y;
            if (scale < 1) {
                bonusPanelTransform.localScale = new Vector3(1, scale, 1);
            }
        }

        private void InitShowProcess()
        {
            // Clears any acceleration left from an earlier skip.
            Time.timeScale = 1;

            this.isAnimationFinished = false;

            m_isAnimationSkipped = false;
            
            bonusPanelTransform.localScale = Vector3.one;

            if (m_isFreeRace) {
                m_curPanel = freeRacePanel;
                m_effectTimeScale = anim_winSpeedup;
            }
            else {
                m_curPanel = m_summary.isCompletionSuccessful ? winPanel : failPanel;
                m_effectTimeScale = m_summary.isCompletionSuccessful ? anim_winSpeedup : anim_failSpeedup;
            }

            UIUtils.SetActive(freeRacePanel.root, m_isFreeRace);
            UIUtils.SetActive(winPanel.root, !m_isFreeRace && IsWin());
            UIUtils.SetActive(failPanel.root, !m_isFreeRace && !IsWin());

            ShowButtons(false);

            expGroup.alpha = 0;
            bonusGroup.alpha = 0;
            gachaGroup.alpha = 0;

            totalGoldVallue.text = 0.IntToStringNonAlloc();
            totalMoneyValue.text = 0.IntToStringNonAlloc();
            rewardExpValue.text = 0.IntToStringNonAlloc();

            ShowCurrenVIP(false);

            UIUtils.SetActive(raceBonusSeparator, false);
            
            // Zeroing through the total path registers the race bonus line in m_totalReward; it is
            // then laid out and hidden until ShowGrowTotalCoins re-shows it.
            UpdateRaceResultLineWithTotal(raceBonusLine, 0, 0);
            raceBonusLine.ActivateWithParent(true);
            OnEnabledBonusLine(raceBonusLine.transform);

            UIUtils.SetActive(VIPScoreBonus, false);
            UIUtils.SetActive(specRaceVIPScoreBonus, false);
            UIUtils.SetActive(driftVIPScoreBonus, false);

            UIUtils.SetActive(raceBonusLine, false);

            // The gold total appears only when the race awarded gold.
            UIUtils.SetActive(totalGoldVallue, m_summary.goldReward > 0);

            InitExpBar();
        }

        private void SkipAllAnimation()
        {
            // Repeated skip requests after the first are ignored.
            if ( m_isAnimationSkipped )
                return;
            
            m_isAnimationSkipped = true;

            // Raising global time speeds every WaitForSeconds; turning the DOTween default off
            // makes tweens created afterwards follow that scale too.
            Time.timeScale = skipTimeScale;
            DOTween.defaultTimeScaleIndependent = false;

            // Force-finishes the same animation that ShowStartPic chose, using the same win and
            // free-race inputs.
            FinishAnimationBase animation = GetFinishAnimation(m_summary.isCompletionSuccessful, m_isFreeRace);
            animation.ForceFinish();
        }
        
        private FinishAnimationBase GetFinishAnimation(bool isWin, bool isFreeRace)
        {
            if (isFreeRace)
                return finishFreeRaceAnimation;

            return isWin ? (FinishAnimationBase)finishWinAnimation : finishFailAnimation;
        }

        /// <summary>
        /// Steps run strictly one after another; each waits for the previous coroutine to finish.
        /// </summary>
        private IEnumerator ShowProcess()
        {
            yield return StartCoroutine(ShowStartPic());

            yield return StartCoroutine(ShowRaceScoreAndFinalReward());

            yield return StartCoroutine(ShowGachaLoot());

            yield return StartCoroutine(ShowExpierienceGain());

            ShowButtons(true);

            yield return new WaitForSeconds(this.animRew_endShowPause);

            // The VIP gift check runs only after the buttons appear and the end pause has elapsed.
            CheckVIPGiftForWin();

            OnEndAnimation();
        }

        private void OnEndAnimation()
        {
            // Restore state for smooth next activate
            DOTween.defaultTimeScaleIndependent = m_savedDoTweedScaleIndependetFlag;
            Time.timeScale = 1;
            this.isAnimationFinished = true;
            GameNotifyManager.instance.ForceUpdateEvents();
        }

        private void OnDestroy()
        {
            // Resets global time so destroying the screen mid-skip does not leave the game running
            // at skipTimeScale.
            Time.timeScale = 1;
        }

        private bool IsWin()
        {
            return m_summary.isCompletionSuccessful;
        }

        /// <summary>
        /// Free races can always restart; wins never can; fails only when RaceExitHelper allows it.
        /// </summary>
        private bool IsCanRestart()
        {
            if (m_isFreeRace)
                return true;
            
            var isWin = m_summary.isCompletionSuccessful;
            return !isWin && RaceExitHelper.CanRestartLastRace();
        }

        private IEnumerator ShowStartPic()
        {
            var isWin = m_summary.isCompletionSuccessful;

            finishWinAnimation.gameObject.SetActive(false);
            finishFailAnimation.gameObject.SetActive(false);
            finishFreeRaceAnimation.gameObject.SetActive(false);
            FinishAnimationBase finishAnimation = GetFinishAnimation(isWin, m_isFreeRace);

            finishAnimation.gameObject.SetActive(true);

            yield return new WaitForSeconds(0.1f);
            
            yield return finishAnimation.Animate();

            // The experience group fades in over 60% of the time without being awaited, while the
            // bonus group fade is awaited; with 1 second that is 0.6 versus 1 second.
            expGroup.DOFade(1, this.animPic_showDataTime * 0.6f).SetEase(Ease.Linear);

            yield return bonusGroup.DOFade(1, animPic_showDataTime).SetEase(Ease.Linear).WaitForCompletion();
        }

        /// <summary>
        /// Converts a count to text; overtakesCount 7 becomes "7".
        /// </summary>
        private IEnumerator WaitForNextOtherLine(string locKey, int value, int secondValue, List<RaceResultLineBonus> otherLines)
        {
            return WaitForNextOtherLine(locKey, value, secondValue.ToString(), otherLines);
        }
        
        private IEnumerator WaitForNextOtherLine(string locKey, int value, string secondValue, List<RaceResultLineBonus> otherLines) {
            // Only positive values produce a line; others add nothing to otherLines. Lines slide
            // in one by one, but their counters run later, all together.
            if (value > 0) {
                var line = InitOtherResultLine(LocDB.Get(locKey), secondValue);
                otherLines.Add(new RaceResultLineBonus(line, value));

                yield return ShowGrowTotalCoins(line, value);
            }
        }

        private IEnumerator ShowRaceScoreAndFinalReward()
        {
            // RichRaceSummaryCheat.SetupSummary runs on the summary before any of its values are
            // read below.
            Cheats.RichRaceSummaryCheat.SetupSummary(m_summary);

            RaceSummary raceSummary = m_summary;

            // fill bonuses

            VIPLevelsMetaMivatro curVipLevel = VIPService.GetCurrentVIPLevelFromDB();

            // The VIP percentage appears only when a current VIP level exists; softIncomeBoost 15
            // shows "+15%".
            if (curVipLevel != null) {
                UIUtils.SetText(currentVIPBonusProcent, string.Format("+{0}%", curVipLevel.softIncomeBoost), true);
                yield return new WaitForSeconds(0.5f);

                ShowCurrenVIP(true);
            }


            // The race bonus line counts up on its own, and its counter is awaited, before the
            // other lines start.
            if (raceSummary.raceBonusValue > 0) {
                StartCountSound();
                yield return ShowGrowTotalCoins(raceBonusLine, raceSummary.raceBonusValue, true);
                EndCountSound();
            }

            List<RaceResultLineBonus> otherLines = new List<RaceResultLineBonus>(6);

            yield return WaitForNextOtherLine("#ui_eRacePointsBonus", raceSummary.racePointsValue, raceSummary.racePointsGathered, otherLines);
            yield return WaitForNextOtherLine("#ui_eRisks", raceSummary.overtakesValue, raceSummary.overtakesCount, otherLines);
            yield return WaitForNextOtherLine("#ui_eRisksX2", raceSummary.overtakesX2Value, raceSummary.overtakesX2Count, otherLines);
            // Drift shows its seconds as a second column, e.g. 12 becomes "12 SEC"; nitro and
            // clean ride pass null, so that column is hidden.
            yield return WaitForNextOtherLine("#ui_eDriftBonus", raceSummary.driftBonusValue, $"{raceSummary.driftBonusSeconds} SEC", otherLines);
            yield return WaitForNextOtherLine("#ui_eNitroBonus", raceSummary.nitroBonusValue, null, otherLines);
            yield return WaitForNextOtherLine("#ui_eCleanRide", raceSummary.cleanBonusValue, null, otherLines);
            yield return WaitForNextOtherLine("#ui_free_race_checkpoints", raceSummary.checkpointsReachedValue, raceSummary.checkpointsReachedCount, otherLines);

            yield return new WaitForSeconds(0.1f);

            if (otherLines.Count > 0) {
                StartCountSound();
                // All collected counters start at once; the scaled wait equals each tween's scaled
                // duration, so the sound stops as they finish.
                AnimateOtherLinesCountersSimultaneously(otherLines);
                yield return new WaitForSeconds(ApplyTimeScale(animRew_showOneLineTime));
                EndCountSound();
                
                yield return new WaitForSeconds(0.1f);
            }

            // Snaps the displayed total to summary.totalCoinsReward when it differs from the sum
            // built up by the counters.
            if ( m_totalReward.Fix(m_summary) )
                UIUtils.SetText(totalMoneyValue, m_totalReward.FormatCash(), true);

            // The plain VIP score line appears with no pause or sound; the drift and special-race
            // VIP lines below each get a pause and the VIP sound.
            if (raceSummary.vipScore > 0) {
                UIUtils.SetActive(VIPScoreBonus, true);
                OnEnabledBonusLine(VIPScoreBonus.transform);
                VIPScoreBonus.SetPlusValue(raceSummary.vipScore);
            }

            if (raceSummary.driftVIPBonusScore > 0) {
                yield return new WaitForSeconds(animRew_showOneLinePause);

                SoundFxManager.PlayUI(vipSoundClip, false);

                UIUtils.SetActive(driftVIPScoreBonus, true);
                OnEnabledBonusLine(driftVIPScoreBonus.transform);
                driftVIPScoreBonus.SetLabelValue("#vipReasonDriftSeconds", raceSummary.driftVIPBonusTargetSeconds);
                driftVIPScoreBonus.SetPlusValue(raceSummary.driftVIPBonusScore);
            }

            if (raceSummary.specRaceWinVIPBonus != null) 
            {
                yield return new WaitForSeconds(animRew_showOneLinePause);
                
                SoundFxManager.PlayUI(vipSoundClip, false);

                UIUtils.SetActive(specRaceVIPScoreBonus, true);
                OnEnabledBonusLine(specRaceVIPScoreBonus.transform);

                string formattedMessage = UIVIPGetWindowContext.GetForReasonLocalized(raceSummary.specRaceWinVIPBonus.reason, raceSummary.specRaceWinVIPBonus.specialRaceType);
                // The localized format receives curRaceWins as its first argument.
                UIUtils.SetText(specRaceVIPScoreBonus.label, string.Format(formattedMessage, raceSummary.specRaceWinVIPBonus.curRaceWins), true);
                specRaceVIPScoreBonus.SetPlusValue(raceSummary.specRaceWinVIPBonus.vipScore);
            }

            int gold = 0;

            if (raceSummary.goldReward > 0) {
                // Gold counts from 0 to goldReward over an unscaled animRew_showOneLineTime.
                var coinsCounter = DOTween.To(() => gold, val => {
                    gold = val;
                    totalGoldVallue.text = val.FormatCash();
                }, raceSummary.goldReward, animRew_showOneLineTime);

                yield return coinsCounter.WaitForCompletion();
            }

            yield return new WaitForSeconds(animRew_showOneLinePause);
        }

        /// <summary>
        /// Returns the sum of the added values
        /// </summary>
        private int AnimateOtherLinesCountersSimultaneously(List<RaceResultLineBonus> otherLines)
        {
            // Starts every line's counter without waiting and sums the target amounts.
            var total = 0;
            foreach (RaceResultLineBonus otherLine in otherLines) {
                total += otherLine.addBonus;
                AnimateGrowTotalCoinsCounter(otherLine.line, otherLine.addBonus);
            }
            
            return total;
        }

        private IEnumerator ShowGachaLoot()
        {
            // Loot is shown only when a viewer is assigned.
            if (gachaItems != null) {
                gachaItems.Link(owner, m_summary.inventoryItems);
                yield return gachaItems.PlayAppearAnimation(gachaGroup, ApplyTimeScale(animRew_fadeOutLineTime));
            }
        }

        private IEnumerator ShowExpierienceGain()
        {
            // Animates from the pre-race baseline to the player's current experience.
            yield return StartCoroutine(ShowXPGrow(m_startExpValue, m_playerManager.GetCurrentExperience()));
        }

        private IEnumerator ShowXPGrow(int fromXP, int toXP)
        {
            var speed = animRew_showXPSpeed; //experience count per second
            // Example: speed 80 and 400 XP gained give 5 seconds, capped to 3 by
            // animRew_showXPMaxTime, then scaled by ApplyTimeScale.
            var time = (toXP - fromXP) / speed;
            if (time > animRew_showXPMaxTime) {
                time = animRew_showXPMaxTime;
            }

            StartCountSound();

            int curXP = fromXP;
            Tweener curExpRewardTween = DOTween.To(() => curXP, v => {
                curXP = v;
                UpdateXPBar(curXP);
            }, toXP, ApplyTimeScale(time));
            
            yield return curExpRewardTween.WaitForCompletion();
            EndCountSound();
        }

        private RaceResultLine InitOtherResultLine(string label, string secondString)
        {
            var line = Instantiate<RaceResultLine>(bonusLineTemplate, bonusLineTemplate.transform.parent, false);
            line.gameObject.SetActive(true);

            line.label.text = label;
            line.SetValue(0);
            line.SetBonusAdd(0);

            // The second column is hidden for null or empty text.
            if (!string.IsNullOrEmpty(secondString)) {
                line.secondValue.text = secondString;
                UIUtils.SetActive(line.secondValue, true);
            } else
                UIUtils.SetActive(line.secondValue, false);

            bonusLines.Add(line);

            return line;
        }

        private void StartCountSound()
        {
            // Volume is reset to full because EndCountSound leaves it faded to zero.
            countSoundSource.volume = 1;
            countSoundSource.Play();
        }

        private void EndCountSound()
        {
            countSoundSource.DOFade(0, 0.1f);
        }

        private IEnumerator ShowGrowTotalCoins(RaceResultLine resultLine, int addBonus, bool animateCounter = false)
        {
            UIUtils.SetActive(resultLine, true);
            OnEnabledBonusLine(resultLine.transform);

            // The CanvasGroup is reused on later calls because GetOrAddComponent adds it only
            // once.
            var canvas = resultLine.GetOrAddComponent<CanvasGroup>();

            canvas.alpha = 0;
            canvas.DOFade(1, ApplyTimeScale(0.15f)).SetEase(Ease.Linear);

            // The layout group is disabled during the slide so it cannot reposition the line, and
            // re-enabled once the slide ends.
            m_bonusLayout.enabled = false;

            RectTransform rt = resultLine.transform as RectTransform;
            Vector2 pos = rt.anchoredPosition;
            // The line starts animRew_resLineSlideOffset units to the right (1000 by default) and
            // slides to x 0.
            pos.x += animRew_resLineSlideOffset;
            rt.anchoredPosition = pos;

            yield return rt.DOAnchorPosX(0, ApplyTimeScale(0.25f), false).SetEase(Ease.Linear).WaitForCompletion();

            m_bonusLayout.enabled = true;

            if ( animateCounter )
                yield return AnimateGrowTotalCoinsCounter(resultLine, addBonus).WaitForCompletion();
        }
        
        /// <summary>
        /// Registers the line in the total, then tweens from 0 to addBonus; each step adds the VIP
        /// bonus for the current value and pushes the sum through Increase, which adds only the
        /// growth, e.g. 40+4 then 60+6 raises the total by 22.
        /// </summary>
        private Tweener AnimateGrowTotalCoinsCounter(RaceResultLine resultLine, int addBonus)
        {
            int currAddBonus = 0;
            var adBonusVip = VIPService.GetCurrentCashWinBonus(addBonus);
            
            m_totalReward.AddRewardSource(resultLine, addBonus, adBonusVip);
            
            return DOTween.To(() => currAddBonus, val => {
                currAddBonus = val;
                
                var vipBonus = VIPService.GetCurrentCashWinBonus(val);
                UpdateRaceResultLineWithTotal(resultLine, val, vipBonus);
            }, addBonus, ApplyTimeScale(animRew_showOneLineTime));
        }

        private void UpdateRaceResultLine(RaceResultLine resultLine, int curValue, int vipValue)
        {
            resultLine.SetValue(curValue);
            resultLine.SetBonusAdd(vipValue);
        }
        
        private void UpdateRaceResultLineWithTotal(RaceResultLine resultLine, int curValue, int vipValue)
        {
            // The total is updated before the line, and the total text is refreshed on every step.
            m_totalReward.Increase(resultLine, curValue + vipValue);
            UpdateRaceResultLine(resultLine, curValue, vipValue);
            UIUtils.SetText(totalMoneyValue, m_totalReward.FormatCash(), true);
        }

        private void ShowCurrenVIP(bool flag)
        {
            // Toggles the parent object holding the VIP percentage text.
            UIUtils.SetActive(currentVIPBonusProcent.transform.parent.gameObject, flag);
        }

        private void ShowButtons(bool show)
        {
            // Hiding covers the win and fail panels; showing affects only the current panel.
            if (!show) {
                UIUtils.SetActive(winPanel.restartButton, false);
                UIUtils.SetActive(winPanel.buttonsPanel, false);

                UIUtils.SetActive(failPanel.restartButton, false);
                UIUtils.SetActive(failPanel.buttonsPanel, false);
            } else {
                UIUtils.SetActive(m_curPanel.restartButton, IsCanRestart());
                UIUtils.SetActive(m_curPanel.buttonsPanel, true);
            }
        }

        private void CheckVIPGiftForWin()
        {
            // Reads RaceSummary.current directly rather than the captured m_summary.
            RaceSummary raceSummary = RaceSummary.current;

            if (raceSummary.isCompletionSuccessful && RaceContextData.IsLastRaceSpecial()) {
                VIPService vipService = DI.DependencyInjector.Resolve<VIPService>();

                vipService.OnSpecialRaceWin(RaceContextData.lastRaceType);
            }
        }

        private void InitExpBar()
        {
            // Example: current 1250 and reward 300 give a baseline of 950; negative results clamp
            // to 0.
            m_startExpValue = m_playerManager.GetCurrentExperience() - m_summary.experienceReward;
            if (m_startExpValue < 0)
                m_startExpValue = 0;
            UpdateXPBar(m_startExpValue);
        }

        private void UpdateXPBar(int xpValue)
        {
            var rewardXPValue = xpValue - m_startExpValue;
            rewardExpValue.text = rewardXPValue.ToString();

            var curLevel = m_playerManager.GetCurrentLevel(xpValue);
            level.text = curLevel.ToString();

            var nextLevelExp = m_playerManager.GetRequiredExperienceForLevel(curLevel + 1);
            // With no next level the text is empty and progress stays at 1, a full bar.
            this.nextLevelExp.text = nextLevelExp.HasValue ? nextLevelExp.Value.FormatExp() : string.Empty;

            float progressBarValue = 1;
            var curLevelExp = m_playerManager.GetRequiredExperienceForLevel(curLevel);
            if (curLevelExp.HasValue && nextLevelExp.HasValue)
                progressBarValue = Mathf.InverseLerp(curLevelExp.Value, nextLevelExp.Value, xpValue);

            UpdateExpBarProgress(xpValue, progressBarValue);
        }
        
        private void UpdateExpBarProgress(int expValue, float progress)
        {
            currentExp.text = expValue.FormatExp();
            // Bar width is background width times progress; 400 times 0.5 sets the right offset to
            // 200.
            expProgressBar.offsetMax = new Vector2(expProgressBarBg.rect.width * progress, expProgressBar.offsetMax.y);
        }

        public void OnTapToContinue()
        {
            if (gachaItems != null)
                gachaItems.Hide();

            var stage = RaceContextData.lastStage;
            var sumarry = RaceSummary.current;
            
            // The end monologue plays only for a finish rank within raceMaxSuccessPosition and a
            // stage with a monologue; OpenNextWindow then runs as its callback.
            if ( sumarry.finishRank <= GlobalParams.instance.general.raceMaxSuccessPosition && stage.endMonologueId > 0 )
            {
                MonologueManager.ShowMonologue(owner, stage.endMonologueId, OpenNextWindow, false, MonologueCharacterOrientation.Right);
                return;
            }

            OpenNextWindow();
        }

        private void OpenNextWindow()
        {
            s_skipAnimationsOnActivate = false;
            // The tutorial state machine handles the race end first; the world map opens only when
            // it returns false.
            if (!Tutors.TutorialHelper.GetFSM().ProcessEndRace(owner, RaceSummary.current.isCompletionSuccessful))
                States.Change<WorldMapState>();
        }

        public void OnSkipAnimations()
        {
            SkipAllAnimation();
        }

        public void OnReplay()
        {
            s_skipAnimationsOnActivate = false;
            UIRacePreviewPanelContext uiRacePreviewPanelContext = owner.Push<UIRacePreviewPanelContext>();
            uiRacePreviewPanelContext.LinkRestart(RaceContextData.raceMetaWrapper, RaceContextData.lastCampaignId, false);
        }
        public void OnClickToGarage()
        {
            // The next activation of this screen will fast-forward straight through its
            // animations.
            s_skipAnimationsOnActivate = true;
            States.Change<GarageGUIState>();
        }

        /// <summary>
        /// Keeps the cash total and the last value counted per line, keyed by the line's label
        /// text, so lines sharing a label share one entry.
        /// </summary>
        private class TotalRewardValue
        {
            private int m_total;
            private readonly Dictionary<string, int> m_vals = new Dictionary<string, int>(4);

            public void AddRewardSource(RaceResultLine line, int addBonus, int addVipBonus)
            {
                var key = LineKey(line);
                // New keys start at 0; existing entries keep their value.
                if ( !m_vals.ContainsKey(key) )
                    m_vals.Add(key, 0);
            }

            public bool Fix(RaceSummary summary)
            {
                // Returns true only when the total changed, so the caller can skip refreshing the
                // text.
                if ( summary.totalCoinsReward != m_total ) {
                    m_total = summary.totalCoinsReward;
                    return true;
                }
                return false;
            }

            private static string LineKey(RaceResultLine line)
            {
                return line.label.text;
            }

            public void Increase(RaceResultLine line, int newValue)
            {
                var key = LineKey(line);
                AddRewardSource(line, 0, 0);
                // Only growth counts: stored 50 and new 80 add 30, while a smaller value changes
                // nothing, so the total never drops here.
                var delta = newValue - m_vals[key];
                if ( delta > 0 ) {
                    m_total += delta;
                    m_vals[key] = newValue;
                }
            }

            public string FormatCash()
            {
                return m_total.FormatCash();
            }
        }
    }
}
