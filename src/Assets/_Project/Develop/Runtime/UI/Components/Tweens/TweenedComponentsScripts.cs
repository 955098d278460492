/*
 * DOTween entrance and blink animations for UI: a monologue (avatar, optional message box,
 * tap-to-continue bar), banners for race start and a rival dropping out, and a tutorial blink.
 * MonologueAnimator is a plain class that shows or hides the three monologue objects and starts
 * each one's own animator component at the same time. The monologue and tutorial animators use
 * SetUpdate(true), so they run on unscaled time, and they kill their running tweens before a
 * restart and in OnDisable. The two banners tag their tweens with SetId(this), so Kill stops them
 * by that id and hides the object.
 */
namespace UI.Animation.TweenedComponents
{
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    public class MonologueAnimator
    {
        GameObject m_tapBox, m_messageBox, m_characterAvatar;

        /// <summary>
        /// messageBox may be null, but tapBox and characterAvatar are used without checks. The
        /// objects start hidden.
        /// </summary>
        public MonologueAnimator(GameObject tapBox, GameObject messageBox, GameObject characterAvatar)
        {
            m_tapBox = tapBox;
            m_messageBox = messageBox;
            m_characterAvatar = characterAvatar;
            SetActive(false);
        }

        /// <summary>
        /// Reports only the tap bar's sequence and ignores the avatar and message tweens.
        /// </summary>
        public bool IsPlaying() => m_tapBox.GetComponent<TapToContinueBarAnimator>().IsPlaying();

        public void SetActive(bool active)
        {
            m_tapBox.SetActive(active);
            m_characterAvatar.SetActive(active);

            if(m_messageBox != null)
            {
                m_messageBox.SetActive(active);
            }
        }

        /// <summary>
        /// The objects are shown before their animators start, so each sequence plays on a visible
        /// object.
        /// </summary>
        public void PlaySequence()
        {
            SetActive(true);
            m_tapBox.GetComponent<TapToContinueBarAnimator>().PlaySequence();
            m_characterAvatar.GetComponent<MonologueCharacterAnimator>().PlaySequence();

            if(m_messageBox != null)
            {
                m_messageBox.GetComponent<MonologueMessageAnimator>().PlaySequence();
            }
        }
    }


    public class MonologueCharacterAnimator : MonoBehaviour
    {
        public float delay = 0.1f;

        public float rightSlideDuration = 0.1f;
        public float leftSlideDuration = 5f;

        public float offsetDistance = -320f;
        public float slideDistance = 25f;

        public Ease rightSlideEase = Ease.Linear;
        public Ease leftSlideEase = Ease.Linear;

        Sequence m_seq;

        /// <summary>
        /// Free completes any running sequence first, which snaps the avatar back to its resting x
        /// before that x is read. With the defaults and x = 0, the avatar jumps to -320, waits 0.1
        /// s, reaches 25 at 0.2 s, then eases back to 0 by 5.2 s.
        /// </summary>
        public void PlaySequence()
        {
            Free();
            RectTransform rt = this.gameObject.GetComponent<RectTransform>();
            float x = rt.localPosition.x;
            rt.localPosition = new Vector3(x + offsetDistance, rt.localPosition.y, rt.localPosition.z);
            m_seq = DOTween.Sequence()
                .AppendInterval(delay)
                .Append(rt.DOLocalMoveX(x + slideDistance, rightSlideDuration).SetEase(rightSlideEase))
                .Append(rt.DOLocalMoveX(x, leftSlideDuration).SetEase(leftSlideEase))
                .SetUpdate(true);
        }

        void Free()
        {
            if(m_seq != null)
            {
                m_seq.Kill(true);
                m_seq = null;
            }
        }

        private void OnDisable()
        {
            Free();
        }
    }


    public class MonologueMessageAnimator : MonoBehaviour
    {
        public Image highlightImage;

        public float tweenDuration = 0.5f;

        Sequence m_moveSeq;
        Sequence m_fadeSeq;

        /// <summary>
        /// The box starts three screen heights above its resting y and drops back with OutBack over
        /// tweenDuration. With the default 0.5 s, the highlight fades in from 0.25 s to 0.5 s and,
        /// through the second yoyo loop, fades out again by 0.75 s.
        /// </summary>
        public void PlaySequence()
        {
            Free();
            RectTransform rt = this.gameObject.GetComponent<RectTransform>();

            CanvasGroup cg = highlightImage.GetOrAddComponent<CanvasGroup>();
            cg.gameObject.SetActive(true);
            cg.alpha = 0;

            float y = rt.localPosition.y;
            rt.localPosition = new Vector3(rt.localPosition.x, y + 3 * Screen.height, rt.localPosition.z);

            m_moveSeq = DOTween.Sequence()
                .Append(rt.DOLocalMoveY(y, tweenDuration).SetEase(Ease.OutBack))
                .SetUpdate(true);

            m_fadeSeq = DOTween.Sequence()
                .AppendInterval(tweenDuration / 2)
                .Append(cg.DOFade(1, tweenDuration / 2).SetLoops(2, LoopType.Yoyo))
                .SetUpdate(true);
        }

        /// <summary>
        /// The move is killed with completion, so the box snaps to its resting y before
        /// PlaySequence reads y again. The fade just stops, and PlaySequence resets its alpha to 0.
        /// </summary>
        void Free()
        {
            if(m_moveSeq != null)
            {
                m_moveSeq.Kill(true);
                m_moveSeq = null;
            }

            if(m_fadeSeq != null)
            {
                m_fadeSeq.Kill();
                m_fadeSeq = null;
            }
        }

        private void OnDisable()
        {
            Free();
        }
    }


    public class RaceStartingAnimator : MonoBehaviour
    {
        public RectTransform mainTransform;
        public CanvasGroup alphaFader;

        public TextMeshProUGUI postfixText;

        public float fadeDuration;

        /// <summary>
        /// The delays on the six blink steps add up to 1.3 s after the fade-in.
        /// </summary>
        public float duration => fadeDuration + 2.3f;

        /// <summary>
        /// The box slides in from x = -400 and fades in over fadeDuration. The move is inserted at
        /// time 0, so it runs alongside the first fade. Instant fades then blink the group off and
        /// on three times, ending visible. This sequence has no SetUpdate(true), so it follows
        /// scaled time.
        /// </summary>
        public void PlaySequence(TweenCallback completeActioin)
        {
            gameObject.SetActive(true);
            mainTransform.localPosition = new Vector3(-400, mainTransform.localPosition.y, 0);
            var sequence = DOTween.Sequence()
                .Append(alphaFader.DOFade(1, fadeDuration))
                .Insert(0, mainTransform.DOLocalMoveX(0, fadeDuration).SetEase(Ease.OutBack))
                .Append(alphaFader.DOFade(0, 0).SetDelay(0.5f))
                .Append(alphaFader.DOFade(1, 0).SetDelay(0.1f))
                .Append(alphaFader.DOFade(0, 0).SetDelay(0.25f))
                .Append(alphaFader.DOFade(1, 0).SetDelay(0.1f))
                .Append(alphaFader.DOFade(0, 0).SetDelay(0.25f))
                .Append(alphaFader.DOFade(1, 0).SetDelay(0.1f))
                .SetId(this);

            if (completeActioin != null)
            {
                sequence.OnComplete(completeActioin);
            }
        }

        public void PlaySequence(string postfix, TweenCallback completeActioin)
        {
            SetPostfix(postfix);
            PlaySequence(completeActioin);
        }

        public void SetPostfix(string value)
        {
            UIUtils.SetText(postfixText, value, true);
        }

        /// <summary>
        /// Kill does not complete the tweens, so a callback passed to PlaySequence does not run
        /// after Kill.
        /// </summary>
        public void Kill()
        {
            DOTween.Kill(this);
            gameObject.SetActive(false);
        }
    }


    public class RivalDroppedOutAnimator : MonoBehaviour
    {
        public RectTransform mainTransform;
        public CanvasGroup alphaFader;

        public float fadeDuration;

        /// <summary>
        /// Same entrance and blinking as the race-start banner. On completion, Disappear starts the
        /// exit.
        /// </summary>
        public void PlaySequence()
        {
            gameObject.SetActive(true);
            mainTransform.localPosition = new Vector3(-400, mainTransform.localPosition.y, 0);
            DOTween.Sequence()
                .Append(alphaFader.DOFade(1, fadeDuration))
                .Insert(0, mainTransform.DOLocalMoveX(0, fadeDuration).SetEase(Ease.OutBack))
                .Append(alphaFader.DOFade(0, 0).SetDelay(0.5f))
                .Append(alphaFader.DOFade(1, 0).SetDelay(0.1f))
                .Append(alphaFader.DOFade(0, 0).SetDelay(0.25f))
                .Append(alphaFader.DOFade(1, 0).SetDelay(0.1f))
                .Append(alphaFader.DOFade(0, 0).SetDelay(0.25f))
                .Append(alphaFader.DOFade(1, 0).SetDelay(0.1f))
                .OnComplete(Disappear)
                .SetId(this);
        }

        public void Kill()
        {
            DOTween.Kill(this);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// With fadeDuration 0.4, the box moves out to x = 400 from 0.4 s to 0.8 s and fades from
        /// 0.6 s to 1.0 s, then the object is hidden. Both tweens carry the id, so Kill also stops
        /// the exit.
        /// </summary>
        void Disappear()
        {
            float delay = fadeDuration;
            alphaFader.DOFade(0, fadeDuration).SetDelay(delay * 1.5f).SetId(this).OnComplete(() => { gameObject.SetActive(false); });
            mainTransform.DOLocalMoveX(400, fadeDuration).SetDelay(delay).SetEase(Ease.InBack).SetId(this);
        }
    }


    public class TapToContinueBarAnimator : MonoBehaviour
    {
        public float delay = 1.5f;
        public float duration = 0.3f;
        public Ease ease = Ease.OutBack;

        Sequence m_seq;

        /// <summary>
        /// The bar snaps down by its own rect height at once, waits delay, and then rises back to
        /// its resting y. Free completes any earlier run first, so y is read from the resting
        /// position.
        /// </summary>
        public void PlaySequence()
        {
            Free();
            RectTransform rt = this.gameObject.GetComponent<RectTransform>();
            float y = rt.localPosition.y;
            m_seq = DOTween.Sequence()
                .Append(rt.DOLocalMoveY(y - rt.rect.height, 0))
                .AppendInterval(delay)
                .Append(rt.DOLocalMoveY(y, duration).SetEase(ease))
                .SetUpdate(true);
        }

        public bool IsPlaying() => m_seq != null && m_seq.IsPlaying();

        void Free()
        {
            if(m_seq != null)
            {
                m_seq.Kill(true);
                m_seq = null;
            }
        }

        private void OnDisable()
        {
            Free();
        }
    }


    public class TutorialBlinkAnimator : MonoBehaviour
    {
        public GameObject target;

        public GameObject arrow;

        CanvasGroup m_target;
        CanvasGroup m_arrow;

        Tweener m_targetTween, m_arrowTween;

        /// <summary>
        /// With no target, nothing is animated. The target blinks between alpha 1 and 0 every 0.6 s
        /// without end. The arrow, if set, fades between 0 and 1 over 1.2 s with OutExpo. m_arrow
        /// is cleared first, so a removed arrow is not animated.
        /// </summary>
        private void OnEnable()
        {
            if(target == null)
            {
                return;
            }

            m_target = target.GetOrAddComponent<CanvasGroup>();
            m_arrow = null;

            if (arrow != null)
            {
                m_arrow = arrow.GetOrAddComponent<CanvasGroup>();
            }

            m_target.alpha = 1f;
            m_targetTween = m_target.DOFade(0f, 0.6f)
                .SetLoops(-1, LoopType.Yoyo)
                .SetUpdate(true);

            if(m_arrow != null)
            {
                m_arrow.alpha = 0f;
                m_arrowTween = m_arrow.DOFade(1f, 1.2f)
                    .SetEase(Ease.OutExpo)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetUpdate(true);
            }
        }

        /// <summary>
        /// Besides stopping the endless loops, this restores both alphas to 1, so the objects are
        /// not left partly faded while disabled.
        /// </summary>
        private void OnDisable()
        {
            if(m_targetTween != null)
            {
                m_targetTween.Kill(true);
                m_targetTween = null;
            }

            if(m_arrowTween != null)
            {
                m_arrowTween.Kill(true);
                m_arrowTween = null;
            }

            if(m_target != null)
            {
                m_target.alpha = 1f;
            }

            if(m_arrow != null)
            {
                m_arrow.alpha = 1f;
            }
        }
    }
}
