/*
 * Full-screen, always-on-top overlay that plays a car reveal while pausing the main render and
 * blocking back navigation. Link closes any modal window, starts the animation and fills in the
 * car image and name. OnReceiveClick closes this overlay and the inventory, then shows the
 * received car in the garage.
 */
using TMPro;
using UI.SmallComponents;
using UnityEngine;

public class UICarGettingContext : BaseContext
{
    public CarGettingAnimator carGettingAnimator;
    public CarHardcodedImage carHardcodedImage;
    public TextMeshProUGUI carNameText;

    public override UI.Context.ContextPreferredOrder preferredDisplayOrder { get { return UI.Context.ContextPreferredOrder.AlwaysOnTop; } }
    public override bool shouldPauseMainRender { get { return true; } }
    
    ContextOwner m_owner;
    int m_carId;
    
    public override bool IsBlockingGoingBack(bool isPhysicalKey)
    {
        // Returning true for both physical and on-screen back keeps the player here until
        // OnReceiveClick closes it.
        return true;
    }

    void Awake()
    {
        carGettingAnimator = carGettingAnimator ?? GetComponentInChildren<CarGettingAnimator>();
    }

    public override void OnActivate()
    {
        base.OnActivate();
        UIUtils.SetActive(carGettingAnimator, true);
    }
    
    public void Link(ContextOwner owner, int carId)
    {
        m_owner = owner;
        m_carId = carId;
        m_owner.UnsafeRemove<UIModalWindowContext>();
        carGettingAnimator.Animate();
        carHardcodedImage.Set(m_carId);
        UIUtils.SetText(carNameText, CarDrawingsAndPartsUtils.GetCarName(m_carId));
    }

    public void OnReceiveClick()
    {
        m_owner.UnsafeRemove<UICarGettingContext>();
        m_owner.UnsafeRemove<UIInventoryContext>();

        // Inside the garage the car is switched on the live selection right away; from anywhere
        // else it is stored as a preference and the garage state is entered.
        if (States.IsCurrent<GarageGUIState>())
        {
            DynamicModels.CarSelection carSelection = DynamicModels.DynamicModelManager.Get<DynamicModels.CarSelection>();
            carSelection.SetCurrentCar(m_carId);
            States.State<GarageGUIState>().ToCarViewSubstate();
        }
        else
        {
            DynamicModels.CarSelection.PreferStartWithCar(m_carId);
            States.Change<GarageGUIState>();
        }
    }
}
