/*
 * Shows a 3-2-1 countdown over a paused game and then resumes play. Activation locks the UI,
 * pauses the game and starts the countdown. Each number animates on unscaled time and is held for
 * 0.6 real seconds. After the last step the context removes itself, and OnDeactivate kills the
 * tweens, unlocks the UI and unpauses. Losing focus or pausing the application stops the
 * countdown, and regaining focus restarts it from 3.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class UIRaceResumeCounterContext : BaseContext
{
    /// <summary>
    /// Three steps give about 1.8 seconds of real time before resuming.
    /// </summary>
    private const float COUNTER_STEP_DURATION = 0.6f;
    
    public override bool shouldPauseMainRender
    {
        get { return true; }
    }

    public Image fade;

    public TextMeshProUGUI counter;

    [DI.Dependency]
    protected GameManager m_gameManager;

    public override bool IsBlockingGoingBack(bool isPhysicalKey)
    {
        // Back navigation is refused for the whole countdown.
        return true;
    }

    private Coroutine m_counterCoroutine;
    
    public override void OnActivate()
    {
        base.OnActivate();
        
        GameUI.Lock(owner);
        m_gameManager.SetGamePause(true);
        
        Recount(false);
    }

    public override void OnDeactivate()
    {
        KillAllTweens();
        
        GameUI.Unlock(owner);
        m_gameManager.SetGamePause(false);
        
        base.OnDeactivate();
    }

    private IEnumerator CountdownAndResume()
    {
        for (int i = 3; i >= 1; i--)
        {
            ShowCounterWithFx(i);
            
            // Real-time waiting keeps the countdown running while the game is paused.
            yield return new WaitForSecondsRealtime(COUNTER_STEP_DURATION);
        }
        owner.UnsafeRemove<UIRaceResumeCounterContext>();
        m_counterCoroutine = null;
    }

    private void ShowCounterWithFx(int value)
    {
        counter.text = UIUtils.IntToStringNonAlloc(value);
        counter.alpha = 0;
        
        // SetUpdate(true) lets the tween advance even when Time.timeScale is zero.
        counter.DOFade(1f, 0.18f).SetUpdate(true);
        
        counter.transform.localScale = Vector3.one * 0.01f;
        // Pops in over 0.18s, then after a 0.15s delay fades out and grows to 2x over 0.18s. That
        // totals 0.51s, which fits inside one 0.6s step.
        counter.transform.DOScale(1f, 0.18f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            counter.DOFade(0, 0.18f).SetUpdate(true).SetDelay(0.15f);
            counter.transform.DOScale(2f, 0.18f).SetUpdate(true).SetDelay(0.15f);
        }).SetUpdate(true);
    }

    private void OnApplicationPause(bool paused)
    {
        Recount(paused);
    }

    private void OnApplicationFocus(bool focus)
    {
        // Losing focus counts as a pause.
        Recount(!focus);
    }
    
    private void KillAllTweens()
    {
        counter.DOKill();
        counter.transform.DOKill();
    }

    /// <summary>
    /// Any running countdown and its tweens are stopped first. A new one starts from 3 only when
    /// not paused.
    /// </summary>
    private void Recount(bool paused)
    {
        if (m_counterCoroutine != null)
        {
            KillAllTweens();
            
            StopCoroutine(m_counterCoroutine);
            m_counterCoroutine = null;
        }

        if (!paused)
        {
            m_counterCoroutine = StartCoroutine(CountdownAndResume());
        }
    }
}
