/*
 * Plays the unlock animation on the next stage's item in two parts. First the lock opens and the
 * race number flips; then a frame pops in, a new badge fades in and the bottom glow pulses.
 * Prepare puts the item into the locked look, with the frame hidden and the new badge transparent.
 * DoAnimate runs both parts after the shared delay and raises AnimationCompletedEvent. Cancel
 * kills every tween and sets the unlocked end state.
 */
using System;
using System.Collections;
using DG.Tweening;
using UI;
using UnityEngine;

namespace UI.Templates.Animations
{
    public class RaceChainItemUnlockAnimator : RaceChanItemAnimator
    {
        private const float UNLOCK_DURATION = 0.15f;
        private const float NUMBER_SCALE_DURATION = 0.1f;
        private const float NUMBER_ROTATION_DURATION = 0.2f;
        private const float NUMBER_ROTATION_DELAY = 0.05f;
        private const float FRAME_FADEOUT_DURATION = 0.1f;
        private const float FRAME_SCALE_DURATION = 0.2f;
        private const float FRAME_BOTTOM_GLOW_PERIOD = 0.6f;

        /// <summary>
        /// Added or fetched only when the new-badge part starts, so it is still null if Cancel runs
        /// earlier.
        /// </summary>
        private CanvasGroup m_frameCanvas;
        private CanvasGroup m_newBadgeCanvas;

        public override event Action AnimationCompletedEvent;

        public RaceChainItemUnlockAnimator(RaceChainTemplate item, RaceChainAnimationSounds sounds) : base(item, sounds)
        {
        }

        public override void Prepare()
        {
            base.Prepare();
            m_item.lockBadge.SetAlpha(0.5f);
            m_item.lockImage.SetAlpha(1);
            m_item.lockImageFx.SetAlpha(1);
            m_item.lockImage.transform.localScale = Vector3.one;
            m_item.lockImageFx.transform.localScale = Vector3.one;
            m_item.raceNumberBadge.localScale = Vector3.one;
            m_item.raceNumberIcon.transform.rotation = Quaternion.identity;
            m_item.frameParent.transform.localScale = Vector3.one;
            m_item.glowFrame.SetAlpha(0);
            m_item.frameBottomGlow.SetAlpha(0);
            // GetOrAddComponent guarantees a CanvasGroup, so the whole badge, children included,
            // can fade as one.
            m_newBadgeCanvas = m_item.newBadge.GetOrAddComponent<CanvasGroup>();
            m_newBadgeCanvas.alpha = 0;
            UIUtils.SetActive(m_item.lockBadge, true);
            UIUtils.SetActive(m_item.frameParent, false);
            UIUtils.SetActive(m_item.frameBottomGlow, true);
        }

        protected override IEnumerator DoAnimate()
        {
            yield return new WaitForSecondsRealtime(ANIMATION_DELAY);

            yield return DoAnimateUnlock();

            yield return null;

            yield return DoAnimateNewBadge();

            yield return null;
            
            AnimationCompletedEvent.Call();
        }

        /// <summary>
        /// The awaited steps run in sequence for 0.15 + 0.1 + 0.25 + 0.15 = 0.65 s. The fades
        /// started here are not awaited; they run alongside the lock effect's scale, and the lock
        /// image fades out in half the time, 0.075 s.
        /// </summary>
        private IEnumerator DoAnimateUnlock()
        {
            const Ease lockOpenEasing = Ease.OutExpo;
            m_item.lockBadge.DOFade(0, UNLOCK_DURATION);
            m_item.lockImageFx.DOFade(0, UNLOCK_DURATION);
            m_item.lockImage.DOFade(0, UNLOCK_DURATION * 0.5f).SetEase(lockOpenEasing);
            m_item.lockImage.transform.DOScale(1.05f, UNLOCK_DURATION).SetEase(lockOpenEasing);

            PlaySound(m_sounds.unlockStageSfx_Part1);
            yield return m_item.lockImageFx.transform.DOScale(1.5f, UNLOCK_DURATION).SetEase(lockOpenEasing).WaitForCompletion();
            // The lock badge is hidden only after the effect tween has finished.
            UIUtils.SetActive(m_item.lockBadge, false);

            yield return m_item.raceNumberBadge.DOScale(1.2f, NUMBER_SCALE_DURATION).SetEase(Ease.OutBack).WaitForCompletion();

            PlaySound(m_sounds.unlockStageSfx_Part2);
            // A rotation of -180 degrees about the z axis flips the number icon, starting 0.05 s
            // after the sound.
            yield return m_item.raceNumberIcon.transform
                .DORotateQuaternion(Quaternion.AngleAxis(-180f, Vector3.forward), NUMBER_ROTATION_DURATION).SetDelay(NUMBER_ROTATION_DELAY)
                .WaitForCompletion();
            yield return m_item.raceNumberBadge
                .DOScale(Vector3.one, NUMBER_SCALE_DURATION).SetDelay(NUMBER_ROTATION_DELAY).WaitForCompletion();
        }

        private IEnumerator DoAnimateNewBadge()
        {
            // The frame starts 5% larger and eases down to normal size.
            m_item.frameParent.transform.localScale = 1.05f * Vector3.one;
            m_frameCanvas = m_item.frameParent.GetOrAddComponent<CanvasGroup>();

            UIUtils.SetActive(m_item.frameParent, true);

            PlaySound(m_sounds.unlockStageSfx_Part3);
            m_frameCanvas.alpha = 0;
            m_frameCanvas.DOFade(1, FRAME_FADEOUT_DURATION);

            var itemTransform = m_item.transform;
            var frameTransform = m_item.frameParent.transform;
            // Ease.OutBack overshoots past its target, so the frame briefly dips below scale 1.
            // While it does, the whole item copies that scale and squashes with it.
            yield return frameTransform.DOScale(1, FRAME_SCALE_DURATION).SetEase(Ease.OutBack).OnUpdate(
                () =>
                {
                    if(frameTransform.localScale.x < 1)
                        itemTransform.localScale = frameTransform.localScale;
                }).WaitForCompletion();
            // Set to exactly 1 after the tween so no leftover value from the easing remains.
            frameTransform.localScale = Vector3.one;
            // The new badge fade is not awaited; it runs alongside the glow fade.
            m_newBadgeCanvas.DOFade(1, FRAME_FADEOUT_DURATION);
            yield return m_item.glowFrame.DOFade(0.8f, FRAME_FADEOUT_DURATION).SetEase(Ease.OutBack).WaitForCompletion();

            // Four yoyo loops of 0.6 s each, after a 0.1 s delay, pulse the glow up, down, up and
            // down, ending at alpha 0 after 2.5 s.
            yield return m_item.frameBottomGlow.DOFade(1, FRAME_BOTTOM_GLOW_PERIOD).SetDelay(0.1f)
                .SetEase(Ease.InCubic).SetLoops(4, LoopType.Yoyo).WaitForCompletion();
        }

        /// <summary>
        /// Ends in the unlocked look: lock hidden, new badge shown, number icon unrotated, frame at
        /// normal size and glow frame fully visible. The canvas groups are touched only if they
        /// were created.
        /// </summary>
        public override void Cancel()
        {
            if (m_item != null)
            {
                DOTween.Kill(m_item.lockBadge);
                DOTween.Kill(m_item.lockImage);
                DOTween.Kill(m_item.lockImage.transform);
                DOTween.Kill(m_item.lockImageFx);
                DOTween.Kill(m_item.lockImageFx.transform);
                DOTween.Kill(m_item.glowFrame);
                DOTween.Kill(m_item.raceNumberBadge);
                DOTween.Kill(m_item.raceNumberIcon.transform);
                DOTween.Kill(m_item.frameBottomGlow);
                DOTween.Kill(m_item.frameParent.transform);
                UIUtils.SetActive(m_item.newBadge, true);
                UIUtils.SetActive(m_item.lockBadge, false);
                m_item.raceNumberIcon.transform.rotation = Quaternion.identity;
                m_item.frameParent.transform.localScale = Vector3.one;
                m_item.glowFrame.SetAlpha(1);
                m_item.frameBottomGlow.SetAlpha(0);
                m_item.lockBadge.SetAlpha(1);
                if (m_frameCanvas != null)
                {
                    DOTween.Kill(m_frameCanvas);
                    m_frameCanvas.alpha = 1;
                }

                if (m_newBadgeCanvas != null)
                {
                    DOTween.Kill(m_newBadgeCanvas);
                    m_newBadgeCanvas.alpha = 1;
                }
            }

            base.Cancel();
        }
    }
}
