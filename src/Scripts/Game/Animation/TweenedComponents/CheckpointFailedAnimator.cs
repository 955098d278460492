/*
 * Slides a message panel in from the left while fading it in, flickers it, then slides it out to
 * the right and deactivates it. Every tween uses this component as its id, so a replay or Kill
 * stops the whole run.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace UI.Animation.TweenedComponents {
    public class CheckPointReachedAnimator : MonoBehaviour {
        public TextMeshProUGUI messageText;
        public RectTransform mainTransform;
        public CanvasGroup alphaFader;
        public float fadeDuration;

        public void PlaySequence(string message) {
            UIUtils.SetText(messageText, message, true);
            PlaySequence();
        }

        public void PlaySequence() {
            DOTween.Kill(this);
            gameObject.SetActive(true);
            mainTransform.localPosition = new Vector3(-400, mainTransform.localPosition.y);
            // Insert at 0 runs the slide alongside the first fade. The zero-length fades that
            // follow switch alpha after their delays, giving three off/on flickers.
            DOTween.Sequence().SetId(this)
                .Append(alphaFader.DOFade(1f, fadeDuration))
                .Insert(0, mainTransform.DOLocalMoveX(0, fadeDuration).SetEase(Ease.OutBack))
                .Append(alphaFader.DOFade(0f, 0f).SetDelay(0.5f))
                .Append(alphaFader.DOFade(1f, 0f).SetDelay(0.1f))
                .Append(alphaFader.DOFade(0f, 0f).SetDelay(0.25f))
                .Append(alphaFader.DOFade(1f, 0f).SetDelay(0.1f))
                .Append(alphaFader.DOFade(0f, 0f).SetDelay(0.25f))
                .Append(alphaFader.DOFade(1f, 0f).SetDelay(0.1f))
                .OnComplete(Disappear);
        }

        public void Kill() {
            DOTween.Kill(this);
            gameObject.SetActive(false);
        }

        void Disappear() {
            // The slide-out starts after fadeDuration and the fade after 1.5×fadeDuration. With
            // 0.4, the panel starts moving at 0.4 s and is hidden at 1.0 s.
            var time = fadeDuration;
            alphaFader.DOFade(0, fadeDuration)
                .SetDelay(time * 1.5f).SetId(this)
                .OnComplete(() => { gameObject.SetActive(false); });

            mainTransform.DOLocalMoveX(400, fadeDuration).SetEase(Ease.InBack).SetDelay(time).SetId(this);
        }
    }
}
