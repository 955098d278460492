/*
 * Animated popup for one race trick. UpdateState sets the message and trick type label and
 * restarts the intro tween. Update counts down the lifetime and plays the fade-out, after which
 * the object deactivates and raises FadedEvent. Long trick types keep the popup alive by
 * refreshing the lifetime on each call instead of replaying the intro. Both tweens are built once
 * on first use and reused through Restart.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TrickTemplate : MonoBehaviour
{
    public int maxStackIndex = 3;

    public LocalizedTextMeshPro trickTypeText;
    public TextMeshProUGUI trickMessageText;

    [Space(15)]
    public RectTransform textAndSign;

    public RectTransform mainContents;

    public Image doubleBg;
    private Color m_textColor;
    private CanvasGroup m_canvasGroup;
    private Sequence m_sequence;

    public float animationTime = 0.5f;
    public float moveUpBy = 65;
    public float lifetime = 2;
    private float m_currentLifetime;

    public event Action<TrickTemplate> FadedEvent;
    private bool m_alreadyFadedOut;

    /// <summary>
    /// None until a trick is shown and again once the fade-out starts, so any new trick after that
    /// replays the intro.
    /// </summary>
    public TrickDetector.TrickType trickType { get; private set; }

    private Tweener m_tweenerFade;

    private void Awake()
    {
        trickType = TrickDetector.TrickType.None;
    }

    /// <summary>
    /// Built lazily and kept paused with auto-kill off so Restart can replay them any number of
    /// times. The sequence fades alpha to 1, scales the background back to 1 after half of
    /// animationTime and scales the message to 1 alongside. Reset sets the start values these
    /// tweens move from.
    /// </summary>
    private void TryCreateTweeners()
    {
        if(m_sequence != null)
        {
            return;
        }
        
        m_canvasGroup = m_canvasGroup ?? gameObject.GetOrAddComponent<CanvasGroup>();
        m_sequence = DOTween.Sequence();
        m_sequence
            .Append(m_canvasGroup.DOFade(1, animationTime).SetEase(Ease.Linear).SetAutoKill(false))
            .Join(
            doubleBg.transform.DOScale(Vector3.one, animationTime)
            .SetDelay(animationTime * .5f)
            .SetEase(Ease.Linear)
            .SetAutoKill(false))
            .Join(

            trickMessageText.transform.DOScale(Vector3.one, animationTime)
            .SetEase(Ease.InOutSine)
            .SetAutoKill(false)
            )
            .SetLoops(1)
            .SetAutoKill(false)
            .SetRecyclable()
            .Pause();

        m_tweenerFade = m_canvasGroup.DOFade(0, animationTime)
            .SetEase(Ease.Linear)
            .SetAutoKill(false)
            .SetRecyclable()
            .Pause()
            .OnComplete(AnimationFaded);
    }

    public void UpdateState(string message, TrickDetector.TrickType trickType, bool isCombo = false)
    {     
        TryCreateTweeners();

        bool currentIsLongType = UIRaceTricks.IsLongTrickType(this.trickType);
        bool sendedIsLongType = UIRaceTricks.IsLongTrickType(trickType);
        // The text changes on every call, even when the early return below skips the rest.
        ChangeValue(message);

        // Replays the intro when the type changes or when the incoming type is short; a repeated
        // long type only refreshes the text and lifetime.
        if (this.trickType != trickType || !sendedIsLongType)
        {
            // A long trick does not interrupt a short trick's intro that is still playing; the
            // lifetime is not refreshed in that case either.
            if (!currentIsLongType && sendedIsLongType && m_sequence.IsPlaying() && !m_sequence.IsComplete())
            {
                return;
            }

            this.trickType = trickType;
            switch (trickType)
            {
                case TrickDetector.TrickType.SideClose:
                    trickTypeText.SetTag("#trick_risk");
                    break;
                case TrickDetector.TrickType.Drift:
                    trickTypeText.SetTag("#trick_drift");
                    break;
                case TrickDetector.TrickType.SlipStream:
                    trickTypeText.SetTag("#trick_slipstream");
                    break;
            }

            Animate();
        }
   
        // Example: with lifetime 2, a long-type trick reported every frame keeps resetting the
        // countdown to 2, so the popup fades only about two seconds after the last report.
        if (sendedIsLongType)
        {
            m_currentLifetime = lifetime;
        }
    }

    private void Animate()
    {
        Show();
        Reset();
        m_sequence.Restart();
    }

    /// <summary>
    /// Start values for the intro: transparent, background stretched to 1.3 on x, message at 1.3
    /// scale, contents shifted left by 20.
    /// </summary>
    private void Reset()
    {
        m_alreadyFadedOut = false;
        textAndSign.localScale = Vector3.one;
        m_currentLifetime = lifetime;
        doubleBg.transform.localScale = new Vector3(1.3f, 1, 1);
        mainContents.localPosition = new Vector3(-20, 0, 0);
        trickMessageText.transform.localScale = Vector3.one * 1.3f;
        m_canvasGroup.alpha = 0;
    }

    public void ChangeValue(string message, bool isCombo = false)
    {
        trickMessageText.text = message;
    }

    // Update is called once per frame
    void Update()
    {
        m_currentLifetime -= Time.deltaTime;
        // m_alreadyFadedOut makes the fade start only once per show; Reset clears it.
        if (m_currentLifetime < 0 && !m_alreadyFadedOut)
        {
            m_alreadyFadedOut = true;
            trickType = TrickDetector.TrickType.None;
            m_tweenerFade.Restart();
        }
    }

    public void AnimationFaded()
    {
        Hide();
        FadedEvent.Call(this);
    }


    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }
}
