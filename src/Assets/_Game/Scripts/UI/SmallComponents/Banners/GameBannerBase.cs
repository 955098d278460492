/*
 * Slides a clickable banner in from a hidden x position, later slides it back or fades it, and
 * forwards clicks to a UnityEvent. Awake records the laid-out x as the show position. Show(true)
 * snaps the banner to hidePosX and tweens it back after a delay. OnShowInComplete then marks the
 * banner as shown and, when stayShowedTime is not negative, schedules the slide back. Show(false)
 * and clicks fade the banner out, and with fadeOutAfterClick the event fires only after the fade
 * time has passed.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.SmallComponents.Banners
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(Button))]
    public class GameBannerBase : MonoBehaviour
    {
        public UnityEvent onClickEvent;
        public float hidePosX;

        public float showTime = 0.6f;
        public Ease showEase = Ease.OutCubic;
        /// <summary>
        /// Seconds the banner stays shown before it slides back; a negative value keeps it shown
        /// until Show(false) or a click.
        /// </summary>
        public float stayShowedTime = -1f;

        public float hideTime = 0.6f;
        public Ease hideEase = Ease.OutCubic;
        public bool fadeOutAfterClick = true;

        protected float m_delayBeforeShow = 1f;
        protected CanvasGroup m_canvas;
        protected RectTransform m_rectTransform;
        protected Button m_button;
        /// <summary>
        /// True from the end of the slide-in until a slide-out or fade-out; TryShow uses it to
        /// ignore a show request while the banner is already fully shown.
        /// </summary>
        protected bool m_canBeClicked;
        protected const float HIDE_FADE_TIME = 0.1f;
        protected float m_showPosX;

        private void Awake()
        {
            m_canBeClicked = false;
            m_rectTransform = transform as RectTransform;
            m_canvas = GetComponent<CanvasGroup>();
            m_button = GetComponent<Button>();
            m_button.onClick.AddListener(OnButtonClick);
            // The position set in the layout becomes the target of every slide-in, so it must be
            // read before any tween moves the banner.
            m_showPosX = m_rectTransform.anchoredPosition.x;
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
            m_button.onClick.RemoveListener(OnButtonClick);
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            // Killing tweens and coroutines here drops any pending slide, fade or delayed click
            // action when the banner is disabled.
            DOTween.Kill(transform);
            DOTween.Kill(m_canvas);
        }

        public virtual void Show(bool showFlag, float delay = 1f)
        {
            // This reference is null until Awake has run, so calls made before that are ignored.
            if (m_rectTransform == null)
                return;

            m_delayBeforeShow = delay;

            if (showFlag)
            {
                TryShow();
            }
            else
            {
                FadeOut();
            }
        }

        protected virtual void TryShow()
        {
            if (m_canBeClicked)
            {
                return;
            }

            // Alpha is reset to 1 because an earlier FadeOut may have left it at 0.
            m_rectTransform.anchoredPosition = new Vector2(hidePosX, m_rectTransform.anchoredPosition.y);
            m_canvas.alpha = 1f;
            m_rectTransform.DOAnchorPosX(m_showPosX, showTime).SetDelay(m_delayBeforeShow).SetEase(showEase).OnComplete(OnShowInComplete);
        }

        private void OnShowInComplete()
        {
            m_canBeClicked = true;

            if (stayShowedTime < 0f)
                return;

            m_rectTransform.DOAnchorPosX(hidePosX, hideTime).SetDelay(stayShowedTime).SetEase(hideEase).OnComplete(OnHideComplete);
        }

        private void OnHideComplete()
        {
            m_canBeClicked = false;
        }

        protected virtual void FadeOut()
        {
            // Stops any slide-in or scheduled slide-out so neither can move the banner while it
            // fades.
            DOTween.Kill(m_rectTransform);
            m_canBeClicked = false;

            if (m_canvas.alpha > 0f)
                m_canvas.DOFade(0f, HIDE_FADE_TIME);
        }

        private void OnButtonClick()
        {
            // Clicks while alpha is below 1, such as during a fade, are ignored.
            if (m_canvas.alpha < 1f)
            {
                return;
            }

            if (fadeOutAfterClick)
            {
                FadeOut();
                StartCoroutine(DoActionWithDelay(HIDE_FADE_TIME));
            }
            else
            {
                DoAction();
            }
        }

        protected virtual IEnumerator DoActionWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            DoAction();
        }

        protected virtual void DoAction()
        {
            onClickEvent.Invoke();
        }
    }
}
