/*
 * Shows a finish message. The background flashes once, the contents scale in and then drift
 * endlessly between small random positions, and a highlight flashes at random intervals. Both
 * endless chains restart from their own OnComplete; Kill stops them by killing tweens on the
 * component, background, contents and highlight, then hides the object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Animation.TweenedComponents
{
    public class FinishMessageAnimator : MonoBehaviour
    {
        public float bgFadeTime = 0.3f;
        public float jitterStrength = 5;
        public CanvasGroup doubleBg;
        public Image highlight;

        public RectTransform mainContents;
        private TweenCallback animateNextRandomPositionAction;
        private TweenCallback startHighlightSequenceAction;

        public void PlaySequence()
        {
            gameObject.SetActive(true);

            animateNextRandomPositionAction = AnimateNextRandomPosition;
            startHighlightSequenceAction = StartHighlightSequence;

            Color color = Color.white;
            color.a = 0;
            highlight.color = color;

            doubleBg.alpha = 0;
            doubleBg.DOFade(0.15f, bgFadeTime).SetLoops(2, LoopType.Yoyo);

            mainContents.localScale = Vector3.zero;
            // Jitter starts only after the scale-in, which begins at 0.5 × bgFadeTime and lasts 2
            // × bgFadeTime.
            mainContents.DOScale(1, bgFadeTime * 2).SetDelay(bgFadeTime * 0.5f).SetEase(Ease.OutElastic)
                .OnComplete(animateNextRandomPositionAction);

            StartHighlightSequence();
        }

        public void Kill()
        {
            DOTween.Kill(this);
            DOTween.Kill(doubleBg);
            DOTween.Kill(mainContents);
            DOTween.Kill(highlight);
            gameObject.SetActive(false);
        }

        private void AnimateNextRandomPosition()
        {
            // Each move takes 0.4 to 1 times bgFadeTime.
            mainContents.DOLocalMove(GiveRandomOffsetPosition(), bgFadeTime * Random.Range(0.4f, 1f)).SetEase(Ease.InOutCubic)
                .OnComplete(animateNextRandomPositionAction);
        }

        private void StartHighlightSequence()
        {
            highlight.DOFade(1, bgFadeTime * 0.7f).SetLoops(2, LoopType.Yoyo)
                .SetDelay(Random.Range(0.5f, 2f)).OnComplete(startHighlightSequenceAction);
        }

        private Vector3 GiveRandomOffsetPosition()
        {
            // Positions are absolute local coordinates around the parent's origin, not offsets
            // from where the contents started. A jitterStrength of 5 gives x and y within −5..5,
            // with z at zero.
            return new Vector3(Random.Range(-jitterStrength, jitterStrength), Random.Range(-jitterStrength, jitterStrength));
        }
    }
}
