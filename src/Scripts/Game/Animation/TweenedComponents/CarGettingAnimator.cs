/*
 * Plays a three-stage reward animation: two badges slide in from opposite sides, then the name
 * badge rises and shrinks while the car image fades in, then everything snaps to a final layout
 * with the receive button shown. Each stage is a DOTween sequence whose OnComplete calls SetStep
 * for the next stage, so only Animate needs to be called. Disabling the component kills the
 * running sequence and hides every element.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CarGettingAnimator : MonoBehaviour {
    public GameObject carNameBadge;
    public GameObject completeBadge;
    
    [Header("Received")]
    public Image carImage;
    public GameObject receiveButton;
    
    private Sequence m_animationReceiving;
    /// <summary>
    /// Holds the last stage entered, which SetStep checks to decide which transitions are allowed.
    /// </summary>
    private CarGettingStep m_step = CarGettingStep.None;
    
    [Header("Entering")]
    public float enteringDuration = 2f;
    
    [Header("Receiving")]
    public float receivingDuration = 1f;

    enum CarGettingStep {
        None,
        Entering,
        Receiving,
        Received
    }
    
    void OnDisable() {
        ResetAnimation();
        StopAllCoroutines();
    }

    /// <summary>
    /// Resetting to None first lets Animate restart from the beginning even while a run is in
    /// progress.
    /// </summary>
    public void Animate() {
        m_step = CarGettingStep.None;
        SetStep(CarGettingStep.Entering);
    }

    /// <summary>
    /// Every call first kills the running sequence and hides all elements. Entering only plays from
    /// None and Receiving only from Entering, while Received is built from any stage. A step that
    /// matches no branch leaves everything hidden but is still recorded in m_step.
    /// </summary>
    void SetStep(CarGettingStep step) {
        if (m_step == step) return;

        ResetAnimation();
        if (step == CarGettingStep.Entering && m_step == CarGettingStep.None) {
            UIUtils.SetActive(carNameBadge, true);
            UIUtils.SetActive(completeBadge, true);
            
            carNameBadge.transform.localScale = Vector3.one;
            carNameBadge.transform.SetLocalX(-1300);
            carNameBadge.transform.SetLocalY(100);
            
            completeBadge.transform.SetLocalX(1300);

            m_animationReceiving = DOTween.Sequence();
            m_animationReceiving
                .Append(carNameBadge.transform.DOLocalMoveX(0, enteringDuration).SetEase(Ease.OutBack))
                .Join(completeBadge.transform.DOLocalMoveX(0, enteringDuration).SetEase(Ease.OutBack))
                .OnComplete(() => { SetStep(CarGettingStep.Receiving); });
        } else if (step == CarGettingStep.Receiving && m_step == CarGettingStep.Entering) {
            UIUtils.SetActive(carNameBadge, true);
            UIUtils.SetActive(completeBadge, true);
            UIUtils.SetActive(carImage, true);
            
           carImage.SetAlpha(0);
            
            m_animationReceiving = DOTween.Sequence();
            // Receiving starts 1 second after Entering ends. The complete badge leaves in half the
            // time, for example 0.5 s for the default 1 s.
            m_animationReceiving.SetDelay(1f);
            m_animationReceiving
                .Append(carNameBadge.transform.DOLocalMoveY(250, receivingDuration).SetEase(Ease.Linear))
                .Join(carNameBadge.transform.DOScale(Vector3.one * 0.5f, receivingDuration).SetEase(Ease.Linear))
                .Join(completeBadge.transform.DOLocalMoveX(-1300, receivingDuration / 2).SetEase(Ease.InBack))
                .Join(carImage.DOFade(1, receivingDuration).SetEase(Ease.Linear))
                .OnComplete(() => { SetStep(CarGettingStep.Received); });             
        } else if (step == CarGettingStep.Received) {
            // completeBadge stays hidden here because ResetAnimation has just turned it off.
            UIUtils.SetActive(carImage, true);
            carImage.SetAlpha(1);
            UIUtils.SetActive(carNameBadge, true);
         
            carNameBadge.transform.SetLocalY(250); 
            carNameBadge.transform.localScale = Vector3.one * 0.5f;
            
            UIUtils.SetActive(receiveButton, true);
        }
        m_step = step;
    }    

    void ResetAnimation() {
        if (m_animationReceiving != null) {
            m_animationReceiving.Kill();
            m_animationReceiving = null;
        }

        UIUtils.SetActive(carImage, false);
        UIUtils.SetActive(carNameBadge, false);
        UIUtils.SetActive(completeBadge, false);
        
        UIUtils.SetActive(receiveButton, false);
    }
}
