/*
 * Shows a failure message. The background flashes once, the contents pop in with an elastic scale,
 * and a highlight keeps flashing at random intervals. After the intro flash the background repeats
 * a random jump-and-fade forever, each run scheduling the next from its completion; Kill ends
 * every chain and hides the object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Animation.TweenedComponents
{
    public class FailedMessageAnimator : MonoBehaviour
    {
        public float bgFadeTime = 0.3f;
        public CanvasGroup doubleBg;
        public Image highlight;

        public RectTransform mainContents;
        private TweenCallback m_animateNextFadedJump;
        private TweenCallback m_startHighlightSequenceAction;
        private Sequence m_sequense;

        /// <summary>
        /// Reflects only the jump sequence, which exists once the intro flash of 2 × bgFadeTime has
        /// finished.
        /// </summary>
        public bool isPlaying => m_sequense != null ? m_sequense.IsPlaying() : false;

        public void PlaySequence()
        {
            if (isPlaying)
            {
                return;
            }

            gameObject.SetActive(true);

            m_animateNextFadedJump = new TweenCallback(AnimateNextFadedJump);
            m_startHighlightSequenceAction = new TweenCallback(StartHighlightSequence);

            Color color = Color.white;
            color.a = 0;
            highlight.color = color;

            doubleBg.alpha = 0;
            doubleBg.DOFade(0.15f, bgFadeTime).SetLoops(2, LoopType.Yoyo).OnComplete(AnimateNextFadedJump);

            mainContents.localScale = Vector3.zero;
            // With bgFadeTime 0.3, the contents start scaling at 0.15 s and take 0.51 s to reach
            // full size.
            mainContents.DOScale(1, bgFadeTime * 1.7f).SetDelay(bgFadeTime * 0.5f).SetEase(Ease.OutElastic);

            StartHighlightSequence();
        }

        public void Kill()
        {
            if (m_sequense != null)
            {
                m_sequense.Kill();
                m_sequense = null;
            }
            DOTween.Kill(doubleBg);
            DOTween.Kill(doubleBg.transform);
            DOTween.Kill(highlight);
            DOTween.Kill(mainContents);
            gameObject.SetActive(false);
        }

        private void AnimateNextFadedJump()
        {
            // Each jump waits 1–3 s, then over 0.1–0.3 s grows the background from 1.3 to 1.7
            // times while fading it to 0.25, since the fade is inserted at the same delay. The
            // final fade to zero then starts the next jump.
            float delay = Random.Range(1f, 3f);
            float time2 = Random.Range(0.1f, 0.3f);

            doubleBg.transform.localScale = new Vector3(1.3f, 1.3f);
            m_sequense = DOTween.Sequence()
                .Append(doubleBg.transform.DOScale(1.7f, time2).SetDelay(delay).SetEase(Ease.InOutCubic))
                .Insert(delay, doubleBg.DOFade(0.25f, time2).SetEase(Ease.InOutCubic))
                .Append(doubleBg.DOFade(0, bgFadeTime).SetEase(Ease.InOutCubic).OnComplete(m_animateNextFadedJump));
        }

        private void StartHighlightSequence()
        {
            // Flashes to full alpha and back after a 0.5–2 s wait, then restarts itself, so the
            // highlight loops until it is killed.
            highlight.DOFade(1, bgFadeTime * 0.7f).SetLoops(2, LoopType.Yoyo)
                .SetDelay(Random.Range(0.5f, 2f)).OnComplete(m_startHighlightSequenceAction);
        }
    }
}
