/*
 * Plays a one-shot badge showing the caption for the last stage type. Animate sets the text, makes
 * the group transparent and offsets the badge by half its width. A coroutine then waits 0.5 s of
 * real time, fades in while sliding to x 0, and widens the background to the front part's width
 * plus 3. Finally it slides the badge out to the left by its full width, taking about 3 s in all.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UI.SmallComponents;
using UnityEngine;

namespace UI.SmallComponents.Animations
{
    [RequireComponent(typeof(CanvasGroup))]
    public class RaceTypeBadgeAnimator : MonoBehaviour
    {
        private const float ANIMATION_DELAY = 0.5f;
        private const float APPEAR_DURATION = 0.6f;
        private const float DEMONSTRATION_DURATION = 1.5f;
        private const float DISAPPEAR_DURATION = 0.4f;

        public RectTransform badgeBg;
        public RectTransform badgeFront;
        public TextMeshProUGUI caption;

        private CanvasGroup m_canvas;
        private RectTransform m_transform;

        private void Awake()
        {
            m_canvas = GetComponent<CanvasGroup>();
            m_transform = (RectTransform)transform;
        }

        private void OnDestroy()
        {
            // Stops a running sequence and kills the tweens on these targets so none keep running
            // on a destroyed object.
            StopAllCoroutines();
            DOTween.Kill(m_canvas);
            DOTween.Kill(m_transform);
            DOTween.Kill(badgeBg);
        }

        public void Animate()
        {
            caption.text = StageUtils.GetStageCaption(RaceContextData.lastStageType);
            m_canvas.alpha = 0f;

            var anchoredPosition = m_transform.anchoredPosition;
            anchoredPosition.x = m_transform.GetWidth() / 2f;
            m_transform.anchoredPosition = anchoredPosition;

            //setup coroutine
            StartCoroutine(DoAnimate());
        }

        private IEnumerator DoAnimate()
        {
            // The realtime wait ignores Time.timeScale for the initial delay.
            yield return new WaitForSecondsRealtime(ANIMATION_DELAY);
            m_canvas.DOFade(1f, APPEAR_DURATION).SetEase(Ease.InExpo);
            // Only the slide is awaited; the fade runs alongside it for the same 0.6 s.
            yield return m_transform.DOAnchorPosX(0f, APPEAR_DURATION).WaitForCompletion();

            yield return DOTween.To(() => badgeBg.GetWidth(),
                    width => { badgeBg.SetWidth(width); },
                    badgeFront.GetWidth() + 3f, DEMONSTRATION_DURATION)
                .WaitForCompletion();

            yield return m_transform.DOAnchorPosX(-m_transform.GetWidth(), DISAPPEAR_DURATION)
                .SetEase(Ease.InBack).WaitForCompletion();
        }
    }
}
