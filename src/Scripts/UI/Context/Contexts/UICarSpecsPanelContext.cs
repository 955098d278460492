/*
 * Four stat bars with text labels for the current car, refreshed on activate and on every
 * specs-changed event from the car selection. The panel starts fully transparent in Awake and
 * fades in only once specs are available. The event subscription is added on activate and removed
 * on deactivate.
 */
using DG.Tweening;
using DynamicModels;
using DynamicModels.Details;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utils.CustomEvents;

public class UICarSpecsPanelContext : BaseContext
{
    public CanvasGroup commonParent;
    
    [Space]
    public Image maxSpeedSlider;
    public TextMeshProUGUI maxSpeedText;
    
    [Space]
    public Image accelerationSlider;
    public TextMeshProUGUI accelerationText;
    
    [Space]
    public Image powerSlider;
    public TextMeshProUGUI powerText;
    
    [Space]
    public Image handlingSlider;
    public TextMeshProUGUI handlingText;
    
    public CarInfoSetter carInfoSetter;
    
    private CarSelection m_carSelection;

    public override void OnActivate()
    {
        base.OnActivate();
        // Resolved on the first activate and reused after that.
        m_carSelection = m_carSelection ?? DynamicModelManager.Get<CarSelection>();
        m_carSelection.CurrentCarSpecsChangedEvent += OnCurrentCarSpecsChanged;
        
        UpdateCarSpecs();
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
        
        if (m_carSelection != null)
            m_carSelection.CurrentCarSpecsChangedEvent -= OnCurrentCarSpecsChanged;
    }

    private void Awake()
    {
        commonParent.alpha = 0;
    }

    void OnCurrentCarSpecsChanged()
    {
        UpdateCarSpecs();
    }

    void UpdateCarSpecs()
    {
        CarSpecs currentCarSpecs = new CarSpecs();

        // When no specs are returned nothing is updated: bars keep their old values and, before
        // the first success, the panel stays at alpha 0.
        if (m_carSelection.GetCurrentCarSpecs(ref currentCarSpecs))
        {

            commonParent.DOFade(1f, 0.5f).SetEase(Ease.OutSine);  
                           
            DB.Globals.GlobalParams.CarParams carParams = DB.Globals.GlobalParams.instance.car;

            bool isMph = UserSettings.isSpeedMph;

            float speed = currentCarSpecs.topSpeed.ConvertToMphIfNeeded(isMph);
            string speedKind = isMph ? LocDB.Get("#ui_setSpeedUnitMPH") : LocDB.Get("#ui_setSpeedUnitKMH");

            // The bar uses the raw topSpeed against the global limits, so switching mph or km/h
            // changes only the text, not the fill.
            maxSpeedSlider.fillAmount = GenericMathUtils.GetRatioByCurrentMinMax(currentCarSpecs.topSpeed, carParams.minTopSpeed, carParams.maxTopSpeed);        
            maxSpeedText.text = speed.FormatLocalizedNumberWithK() + " " + speedKind; 


      
            // The ratio is inverted with 1 - ratio, so this bar fills in the opposite direction to
            // the 0-100 time.
            accelerationSlider.fillAmount = 1 - GenericMathUtils.GetRatioByCurrentMinMax(currentCarSpecs.accel100, carParams.minZeroToHundred, carParams.maxZeroToHundred);
            // Acceleration shows up to two decimals and handling up to three, through the format
            // strings passed here.
            accelerationText.text = currentCarSpecs.accel100.FormatLocalizedNumberWithK(".##") + " " + LocDB.Get("#ui_zerotohundred"); ;
            
        
            powerSlider.fillAmount = GenericMathUtils.GetRatioByCurrentMinMax(currentCarSpecs.horsePower, carParams.minHorsePower, carParams.maxHorsePower);
            powerText.text = currentCarSpecs.horsePower.FormatLocalizedNumberWithK() + " " + LocDB.Get("#ui_horsepower"); ;
            
       
            handlingSlider.fillAmount = GenericMathUtils.GetRatioByCurrentMinMax(currentCarSpecs.sideAccel, carParams.minSideAccel, carParams.maxSideAccel);
            handlingText.text = currentCarSpecs.sideAccel.FormatLocalizedNumberWithK(".###") + " " + LocDB.Get("#ui_sideaccel"); ;
            
            carInfoSetter.UpdateState();
        }
    }
}
