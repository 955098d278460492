/*
 * Blinks a CanvasGroup while enabled: enabling starts an endless fade between full and zero alpha,
 * and disabling kills that tween and restores full alpha.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.Animation.TweenedComponents {
    public class BlinkAnimator : MonoBehaviour {
        // basic elements
        public CanvasGroup target;
        public float duration = 1f;
        public Ease ease = Ease.Linear;

        Tweener m_tween;
        void OnEnable() {
            if (target == null) {
                target = gameObject.GetComponent<CanvasGroup>();
                if (target == null)
                    return;
            }

            target.alpha = 1;
            // Loops of -1 with Yoyo go 1→0→1 forever, and SetUpdate(true) keeps the tween running
            // while Time.timeScale is 0.
            m_tween = target.DOFade(0, duration).SetEase(ease).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
        }
        void OnDisable() {
            if (m_tween != null) {
                m_tween.Kill(true);
                m_tween = null;
            }
            if (target != null)
                target.alpha = 1;
        }
    }
}
