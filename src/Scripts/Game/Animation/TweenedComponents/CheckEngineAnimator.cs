/*
 * Shows the object and flashes its CanvasGroup, ending fully visible.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.Animation.TweenedComponents {
    public class CheckEngineAnimator : MonoBehaviour {
        public CanvasGroup canvasGroup;
        public float fadeTime = 0.6f;
        public void PlaySequence() {
            gameObject.SetActive(true);
            canvasGroup.alpha = 0.0f;
            // With fadeTime 0.6, three yoyo loops go 0→1→0→1 in 1.8 s, then alpha dips to 0.5,
            // loops 0.5→1→0.5→1, and holds at 1, for about 4.8 s in total.
            DOTween.Sequence()
                .Append(canvasGroup.DOFade(1f, fadeTime).SetEase(Ease.OutCubic).SetLoops(3, LoopType.Yoyo))
                .Append(canvasGroup.DOFade(0.5f, fadeTime).SetEase(Ease.OutCubic))
                .Append(canvasGroup.DOFade(1f, fadeTime).SetEase(Ease.OutCubic).SetLoops(3, LoopType.Yoyo))
                .Append(canvasGroup.DOFade(1f, fadeTime).SetEase(Ease.OutCubic));
        }
    }
}
