/*
 * Renders one stage card in a race chain from an IRaceMetaWrapper, covering the stage type images,
 * number, lock, new badge, completion badge, timer, car image and attempt indicators.
 * LinkToStageMeta fully rebuilds the card: it unhooks the previous wrapper, resets styles,
 * subscribes Refresh to the wrapper's RefreshEvent and derives completion from the saved finish
 * rank. Refresh keeps the timer and attempts current whenever the wrapper raises its event, and
 * OnEnable and OnDisable add and remove that subscription in step with the object's activity. A
 * click selects the stage and raises a global StageSelectedEvent unless the card is locked.
 */
using System;
using Assets.Scripts.UI.SmallComponents;
using DB;
using DB.Globals;
using DB.Meta;
using Custom;
using Custom.Helpers;
using UI.Helpers.Wrappers;
using UI.Templates;
using UnityEngine;
using TMPro;
using UI;
using UI.SmallComponents;
using UnityEngine.UI;
using Utils.CustomEvents;

namespace UI.Templates
{
    public class RaceChainTemplate : MonoBehaviour
    {
        public StageTypeImage stageTypeImage;
        public StageTypeDetails stageTypeCaption;
        public StageTypeImage raceImage;
        public GameObject timer;

        [Header("Card Frame")]
        public GameObject frameParent;
        public Image thinFrame;
        public Image glowFrame;
        public Image frameBottomGlow;
        public GameObject newBadge;

        [Header("Complete badge")]
        public GameObject completedBadge;
        public Image completeBadgeImage;
        public TMPro.TextMeshProUGUI completeBadgeText;

        [Header("Race Number")]
        public Transform raceNumberBadge;
        public Image raceNumberIcon;
        public TextMeshProUGUI raceNumberText;

        [Header("Lock")]
        public Image lockBadge;
        public Image lockImage;
        public Image lockImageFx;

        [Header("Car")]
        public CarHardcodedImage carHardcodedImage;

        [Header("Attempts")] 
        public SpecalRaceAttemptIndicator attempt1;
        public SpecalRaceAttemptIndicator attempt2;
        public SpecalRaceAttemptIndicator attempt3;

        [Header("Rating")] 
        public TextMeshProUGUI rating;
        public GameObject ratingStar;
        
        [HideInInspector]
        public IRaceMetaWrapper linkedStageMeta;

        private bool m_isCurrentlyLocked;
        private TextMeshProUGUI m_timeText;

        public StageCarPartRewardPreview carPartPreview = null;

        private void Cleanup()
        {
            if (linkedStageMeta != null)
            {
                linkedStageMeta.RefreshEvent -= Refresh;
                // Besides unsubscribing, the old wrapper is told to clean up, so relinking
                // releases the previous stage.
                linkedStageMeta.Cleanup();
            }
        }
        private void OnDestroy()
        {
            Cleanup();
        }

        private void OnDisable()
        {
            if(linkedStageMeta != null) linkedStageMeta.RefreshEvent -= Refresh;
        }

        private void OnEnable()
        {
            if (linkedStageMeta != null) linkedStageMeta.RefreshEvent += Refresh;
        }

        public void RefreshAll()
        {
            // Relinking the same wrapper recomputes every badge from the current save data.
            if(linkedStageMeta != null) LinkToStageMeta(linkedStageMeta);
        }

        // сброс стилей карточки, которые могла поменять RaceCompletedWindow при закрытии
        private void RestoreDefaultCardState()
        { 
            if (completeBadgeText != null)
                completeBadgeText.alpha = 1f;

            if (lockBadge != null)
                lockBadge.SetAlpha(0.5f);

            if (lockImage != null)
                lockImage.SetAlpha(1f);

            if (stageTypeImage != null)
            {
                stageTypeImage.SetAlpha(1f);
                stageTypeImage.transform.localScale = Vector3.one;
                stageTypeImage.SetActive(true);
            }
        }

        public void LinkToStageMeta(IRaceMetaWrapper stageMeta, bool lockIsCompleted = false)
        {
            // Unhooks the previous wrapper first, so Refresh is never subscribed twice or to a
            // stale stage.
            Cleanup();
            RestoreDefaultCardState();
            
            ratingStar.SetActive(!RatingUtility.IsRatingIgnoredForRaceType(stageMeta.raceType));
            rating.text = stageMeta.requiredRating.IntToStringAvoidAlloc();
            
            linkedStageMeta = stageMeta;
            linkedStageMeta.RefreshEvent += Refresh;

            StageType stageType = stageMeta.stageType;
            stageTypeImage.SetImageByStageType(stageType);
            stageTypeCaption.SetByStageType(stageType);
            raceImage.SetImageByStageType(stageType);
            raceNumberText.text = stageMeta.orderInView.IntToStringAvoidAlloc();

            if (timer != null)
                m_timeText = timer.GetComponentInChildren<TextMeshProUGUI>();

            int briefFinishRank = 0;
            if (stageMeta.HasFinishRank())
            {
                SaveData.StageStatisticsSaveData stageStat = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>().Get<SaveData.StageStatisticsSaveData>();
                briefFinishRank = stageStat.GetFinishRankOnStage(stageMeta.id);

                // A stage with successful tries but no stored rank is given rank 1, and that rank
                // is also written to the save data.
                if (briefFinishRank == 0 && stageStat.GetNumberOfSuccessfullTries(stageMeta.id) > 0)
                {
                    stageStat.SetFinishRankOnStage(stageMeta.id, 1);
                    briefFinishRank = 1;
                }
            }

            m_isCurrentlyLocked = stageMeta.IsLocked();
            lockBadge.SetActive(m_isCurrentlyLocked);

            bool isNew = stageMeta.IsNew();
            newBadge.SetActive(isNew);
            frameParent.SetActive(isNew);

            // Completion needs an unlocked stage and a rank from 1 up to raceMaxSuccessPosition;
            // for example, with a maximum of 3, rank 2 counts as completed and rank 4 does not.
            bool isCompleted = (!m_isCurrentlyLocked &&
                                briefFinishRank > 0 &&
                                briefFinishRank <= GlobalParams.instance.general.raceMaxSuccessPosition);

            completedBadge.SetActive(isCompleted);
            stageTypeImage.SetActive(!isCompleted);

            // lockIsCompleted makes a completed card non-clickable, while the lock badge keeps
            // showing the real lock state.
            if (isCompleted && lockIsCompleted)
                m_isCurrentlyLocked = true;

            Refresh();

            Button btn = GetComponent<Button>();
            // The button's interactable flag mirrors the final lock state, including a lock added
            // by lockIsCompleted.
            if (btn != null)
                btn.interactable = !m_isCurrentlyLocked;

            if (carHardcodedImage != null)
                carHardcodedImage.Set(stageMeta.hardcodedCarId);
            
            UpdateAttempts();
        }

        private void UpdateAttempts()
        {
            if (linkedStageMeta == null || attempt1 == null)
            {
                return;
            }

            // Slots are filled from attempt3 down to attempt1, and the array holds three entries.
            SpecalRaceAttemptIndicator[] attempts = new SpecalRaceAttemptIndicator[] {attempt3, attempt2, attempt1};
            int maxAttempts = XRace.xRaceMaxAttempts;
            int attemptsLeft = linkedStageMeta.attemptsLeft;

            // int.MaxValue stands for an unlimited number of attempts, so every indicator is
            // hidden.
            if (attemptsLeft == int.MaxValue)
            {
                for (int i = 0; i < maxAttempts; i++)
                {
                    attempts[i].Hide();
                }
                return;
            }

            // Remaining attempts show as empty and used ones as failed, except that the slot
            // reached at exactly zero shows won when the stage was won. For example, with 3 slots
            // and 1 attempt left, attempt3 is empty, attempt2 is won or failed, and attempt1 is
            // failed.
            for (int i = 0; i < maxAttempts; i++)
            {
                if (attemptsLeft > 0)
                {
                    attempts[i].SetEmpty();
                }
                else if (attemptsLeft == 0 && linkedStageMeta.IsWon())
                {
                    attempts[i].SetWon();
                }
                else
                {
                    attempts[i].SetFailed();
                }
                attemptsLeft--;
            }
        }

        public void SetTimer(long time)
        {
            if (m_timeText != null)
            {
                timer.SetActive(true);
                // The long value is cast to float before formatting, unlike Refresh, which formats
                // it through a TimeSpan.
                m_timeText.text = ((float)time).TimeToString(roundModificator:true);
            }
        }
        
        private void Refresh()
        {
            if (m_timeText != null)
            {
                // A time of zero or less hides the timer instead of showing an expired value.
                if (linkedStageMeta.timeLeft <= 0)
                {
                    timer.SetActive(false);
                }
                else
                {
                    timer.SetActive(true);
                    m_timeText.text = TimeSpan.FromSeconds(linkedStageMeta.timeLeft).TimeToString(roundModificator:true);
                }
            }
            
            UpdateAttempts();
        }

        // ui events
        public void OnClick()
        {
            // A lock forced by lockIsCompleted also blocks selection here.
            if (m_isCurrentlyLocked) return;

            linkedStageMeta.Select();

            StageSelectedEvent stageSelectedEvent = new StageSelectedEvent();
            stageSelectedEvent.stageMeta = linkedStageMeta;
            GlobalEventSystem.GlobalEventSystem<StageSelectedEvent>.Raise(stageSelectedEvent);
        }
    }
}
