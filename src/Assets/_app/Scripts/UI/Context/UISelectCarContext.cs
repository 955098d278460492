/*
 * Car selection screen that, on activation, fetches the shared CarSelection model, makes its car
 * slot toggle group always keep one slot selected, hides the preview button and links the police
 * mode toggle to the model. Its next and previous handlers forward to that model.
 */
using DynamicModels;
using DynamicTutorials;
using UI.MainMenu;
using UI.SmallComponents.Cards;
using UI.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UISelectCarContext : BaseContext
{
    public RectTransform carSlotsParent;
    public RectTransform carSlotsViewPanel;
    public GameObject makePreviewButton;
    public PoliceModeToggle policeModeToggle;
    
    private CarSelection m_carSelection;

    private ToggleGroup m_carSlotsToggleGroup;

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }
    
    public override void OnActivate()
    {
        base.OnActivate();

        m_carSelection = DynamicModelManager.Get<CarSelection>();
        
        m_carSlotsToggleGroup = carSlotsParent.GetComponent<ToggleGroup>();
        // With switch-off disallowed, clicking the selected slot again cannot leave the group with
        // no slot selected.
        m_carSlotsToggleGroup.allowSwitchOff = false;

        UIUtils.SetActive(makePreviewButton, false);
        
        policeModeToggle.Link(owner, m_carSelection);
    }

    public override void OnDeactivate()
    {
        m_carSelection = null;
    }

    public void SelectNextCar()
    {
        // SelectNextCar and SelectPrevCar rely on the reference set in OnActivate, which
        // OnDeactivate clears.
        m_carSelection.ChangeToNextCar();
    }

    public void SelectPrevCar()
    {
        m_carSelection.ChangeToPrevCar();
    }
}
