/*
 * Plays the badge animation on a won stage's item. Prepare hides the badge and shows the stage
 * type image at full size. DoAnimate then shrinks that image away, widens the badge and brings in
 * its text, raising AnimationCompletedEvent at the end. Cancel kills the tweens and puts the item
 * straight into its final look.
 */
using System;
using System.Collections;
using DG.Tweening;
using UI;
using UnityEngine;

namespace UI.Templates.Animations
{
    public class RaceChainItemCompleteAnimator : RaceChanItemAnimator
    {
        private const float RACE_TYPE_SCALE_DOWN_DURATION = 0.15f;
        private const float BADGE_ENLARGE_DURATION = 0.3f;
        private const float TEXT_ENLARGE_DURATION = 0.3f;

        public override event Action AnimationCompletedEvent;

        public RaceChainItemCompleteAnimator(RaceChainTemplate item, RaceChainAnimationSounds sounds) : base(item, sounds)
        {
        }

        public override void Prepare()
        {
            m_item.completeBadgeText.alpha = 0;
            m_item.completeBadgeText.transform.localScale = Vector3.zero;
            m_item.completedBadge.SetActive(false);
            Transform badgeRectTransform = m_item.completeBadgeImage.transform;
            Transform typeImageTransform = m_item.stageTypeImage.transform;
            typeImageTransform.localScale = Vector3.one;
            // The badge starts with zero width and grows horizontally to full size during the
            // animation.
            badgeRectTransform.localScale = new Vector3(0, 1, 1);
            UIUtils.SetActive(typeImageTransform, true);
        }
        
         protected override IEnumerator DoAnimate()
        {
            var badgeRectTransform = m_item.completeBadgeImage.transform;
            var typeImageTransform = m_item.stageTypeImage.transform;

            // Realtime waits are unaffected by Time.timeScale. Counting from here, the steps take
            // 0.3 + 0.15 + 0.3 + 0.3 = 1.05 s, plus one frame.
            yield return new WaitForSecondsRealtime(ANIMATION_DELAY);

            m_item.completedBadge.SetActive(true);
            PlaySound(m_sounds.completeStageSfx_Part1);
            yield return typeImageTransform.DOScale(0.5f, RACE_TYPE_SCALE_DOWN_DURATION).WaitForCompletion();
            UIUtils.SetActive(typeImageTransform, false);
            
            yield return badgeRectTransform.DOScaleX(1, BADGE_ENLARGE_DURATION).WaitForCompletion();

            PlaySound(m_sounds.completeStageSfx_Part2);
            // The text fade is not awaited; it runs alongside the scale tween of the same
            // duration.
            m_item.completeBadgeText.DOFade(1, TEXT_ENLARGE_DURATION).SetEase(Ease.OutExpo);
            yield return m_item.completeBadgeText.transform.DOScale(Vector3.one, TEXT_ENLARGE_DURATION).SetEase(Ease.OutBack).WaitForCompletion();
            yield return null;
            
            AnimationCompletedEvent.Call();
        }

        /// <summary>
        /// Tweens are killed before values are set, so no running tween overwrites them.
        /// base.Cancel then stops the coroutine, so the completion event is not raised, and it
        /// refreshes the item.
        /// </summary>
        public override void Cancel()
        {
            if (m_item != null)
            {
                DOTween.Kill(m_item.completeBadgeText);
                DOTween.Kill(m_item.completeBadgeText.transform);
                DOTween.Kill(m_item.stageTypeImage.transform);
                DOTween.Kill(m_item.completeBadgeImage.transform);
                m_item.completeBadgeText.alpha = 1;
                m_item.completeBadgeText.transform.localScale = Vector3.one;
                m_item.completedBadge.SetActive(true);
                Transform badgeRectTransform = m_item.completeBadgeImage.transform;
                Transform typeImageTransform = m_item.stageTypeImage.transform;
                typeImageTransform.localScale = Vector3.one;
                badgeRectTransform.localScale = Vector3.one;
                m_item.stageTypeImage.SetAlpha(1);
                UIUtils.SetActive(typeImageTransform, true);
            }
            base.Cancel();
        }
    }
}
