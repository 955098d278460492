/*
 * Draws one checkpoint on a free race progress track: a point sprite for its state, the distance
 * to it when it is the next one, and a reward badge with a card that cycles through the
 * checkpoint's rewards. Link caches the card's parent RectTransform and a CanvasGroup, then sets
 * the state and generates the rewards; SetState and UpdateRewards depend on those cached fields.
 * The reward tweens use independent updates so they keep playing while time is paused, and they
 * are killed on disable, on destroy and before each restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DB.Meta.SmallSerializables;
using TMPro;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace UI.SmallComponents
{
    public class UICheckPoint : MonoBehaviour
    {
        [Header("Distance")]
        public TextMeshProUGUI distanceText;

        [Header("Graph point")]
        public Image graphPoint;
        public Sprite completePointSprite;
        public Sprite currentPointSprite;
        public Sprite lockedPointSprite;

        [Header("Reward")]
        public GameObject     rewardBadge;


        public InventoryItemCard itemCard;
        
        private CheckPointInfo m_checkPointInfo;
        private State          state { get; set; }
        
        private FreeRaceInfo               m_freeRaceInfo;
        private List<InventoryItem>            m_inventoryItems;
        
        private CanvasGroup m_itemCardCanvasGroup;
        private RectTransform m_itemCardRectTransform;
        private Sequence m_sequence;
        public int randomPositionYMin = 220;
        public int randomPositionYMax = 280;
        

        

        private void OnDisable()
        {
            KillTweens();
        }

        private void OnDestroy()
        {
            KillTweens();
        }

        private void KillTweens()
        {
            // Stops the looping sequence and any single fade running on the card's canvas group.
            m_sequence?.Kill();
            DOTween.Kill(m_itemCardCanvasGroup);
        }

        public void Link(CheckPointInfo checkPointInfo, State state, FreeRaceInfo freeRaceInfo)
         {
            // The random height is applied to the card's parent, not to the card itself.
            m_itemCardRectTransform = itemCard.transform.parent.GetComponent<RectTransform>();
            // The card is faded through this canvas group, which is set not to be interactive and
            // not to block raycasts.
            m_itemCardCanvasGroup = itemCard.GetOrAddComponent<CanvasGroup>();
            m_itemCardCanvasGroup.interactable = false;
            m_itemCardCanvasGroup.blocksRaycasts = false;

            m_checkPointInfo = checkPointInfo;
            m_freeRaceInfo = freeRaceInfo;
            // The badge is hidden first; SetState shows it again for the Next and Locked states.
            rewardBadge.gameObject.SetActive(false);
            SetState(state);
            UpdateRewards();
        }

        private void SetState(State state)
        {
            this.state = state; 
            bool stateIsNext = state == State.Next;
            bool stateIsLocked = state == State.Locked;
            rewardBadge.gameObject.SetActive(stateIsNext || stateIsLocked);
            // Locked gets the locked sprite and Next gets the current sprite, while Completed and
            // Current both get the complete sprite.
            graphPoint.sprite = stateIsLocked ? lockedPointSprite : stateIsNext ? currentPointSprite : completePointSprite;

            // The distance is shown only in the Next state, using the race's next distance string.
            UIUtils.SetActive(distanceText, stateIsNext);
            if (stateIsNext)
            {
                UIUtils.SetText(distanceText, m_freeRaceInfo.nextDistanceAsString, true);
            }
        }

        private void UpdateRewards()
        {
            StopAllCoroutines();
            // Only Locked and Next checkpoints show rewards; the others keep the card as it was.
            if (state == State.Locked || state == State.Next )
            {
                // Random.Range with ints excludes the maximum, so the default limits give a height
                // from 220 to 279.
                m_itemCardRectTransform.SetAnchoredY(Random.Range(randomPositionYMin, randomPositionYMax));
                m_inventoryItems = InventoryUtils.GenerateItems(m_checkPointInfo.reward, true);
                // The rewards cycle with a 2-second period.
                AnimateRewards(m_inventoryItems, 2f);
            }
        }

        private void AnimateRewards(List<InventoryItem> items, float time)
        {
            if (itemCard != null && !items.IsNullOrEmtpy())
            {
                // UpdateRewards passes m_inventoryItems in as items, so removing nulls here also
                // shortens items before maxIndex is taken.
                m_inventoryItems.RemoveAll(item => item == null);
                if (m_inventoryItems.Count == 0)
                {
                    return;
                }
                // With time 2 each fade lasts 0.5 s.
                float fade = time / 4;
                int index = 0;
                int maxIndex = items.Count - 1;
                KillTweens();
                // The first item is set fully transparent before any tween runs, so it fades in.
                itemCard.Set(items[index]);
                itemCard.gameObject.SetActive(true);
                m_itemCardCanvasGroup.alpha = 0f;
                // A single reward just fades in once and stays visible, with no loop.
                if (maxIndex == 0)
                {
                    m_itemCardCanvasGroup.DOFade(1f, fade).SetUpdate(true);
                }
                else
                {
                    float delay = time / 2;
                    m_sequence = DOTween.Sequence();
                    m_sequence.timeScale = 1f;
                    m_sequence.SetUpdate(true);
                    m_sequence.Append(m_itemCardCanvasGroup.DOFade(1f, fade));
                    // The delay of time/2 holds the card visible before it fades out; with time 2
                    // one loop is 0.5 s in, 1 s hold and 0.5 s out, and SetLoops(-1) repeats it
                    // without end.
                    m_sequence.Append(m_itemCardCanvasGroup.DOFade(0f, fade).SetUpdate(true).SetDelay(delay));
                    m_sequence.SetLoops(-1);

                    // At the end of each loop the card is swapped while transparent, and index
                    // then advances and wraps back to 0 after the last item.
                    m_sequence.OnStepComplete(() =>
                       {
                           m_itemCardCanvasGroup.alpha = 0f;
                           itemCard.Set(items[index]);

                           index++;
                           if (index > maxIndex)
                           {
                               index = 0;
                           }
                       });
                }


            }
        }

        public override string ToString()
        {
            return $"[UICheckPoint: number: {m_checkPointInfo.number}, state: {state}]";
        }

        /// <summary>
        /// UICheckPointsPanel.GetState assigns these states from the player's progress.
        /// </summary>
        public enum State
        {
            Completed = 0,
            Current = 1,
            Next = 2,
            Locked = 3,
        }
        
    }
}
