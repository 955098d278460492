/*
 * Fills a purchase modal with the price and delivery time of the car in the current selection.
 * OnActivate injects dependencies, takes the CarSelection and BaseModel, then UpdateElements looks
 * up the car meta by the current id and sets the currency icon, the formatted cost and a localized
 * delivery-time line. Confirmation is passed on to UIBottomGarageRowContext.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DB;
using DB.Meta;
using DynamicModels;
using DI;
using UI.Helpers;

public class UIDeliveryPanelContext : BaseContext
{
    /* Поля и методы */
    public Image costIcon;              // иконка стоимости
    public Sprite softIcon;
    public Sprite hardIcon;
    public TextMeshProUGUI modalText;
    public TextMeshProUGUI modalBuyCost;    // стоимость машины

    /// <summary>
    /// Filled by MakeDependenciesInjected in OnActivate, not at construction.
    /// </summary>
    [Dependency]
    private MoneyManager m_moneyManager;

    private CarSelection m_carSelection;
    private BaseModel m_model;

    /* Начальная инициализация */

    public override void OnActivate()
    {
        base.OnActivate();

        DependencyInjector.MakeDependenciesInjected(this);
        m_carSelection = DynamicModelManager.Get<CarSelection>();
        m_model = DependencyInjector.Resolve<BaseModel>();

        // Has to come after both lookups above, since UpdateElements reads m_carSelection and
        // m_model.
        UpdateElements();
    }

    /* Реализация методов */

    public void OnConfirmButton()
    {
        owner.Get<UIBottomGarageRowContext>().OnBuyCarConfirm();
    }

    private void OnVIPChanged(VIPLevelsMetaMivatro curLevel, VIPLevelsMetaMivatro prevLevel)
    {
        UpdateElements();
    }

    private void UpdateElements()
    {
        // When no meta matches the id, the check below leaves the texts from the previous display
        // in place.
        PlayerCarMetaMivatro carMeta = m_model.GetById<PlayerCarMetaMivatro>(m_carSelection.currentCarId.Value);

        if ( carMeta != null )
        {
            int cost = carMeta.GetHardOrSoftCost();

            // The icon follows the car's currency: gold for hard-cash-only cars, soft money
            // otherwise.
            costIcon.sprite = carMeta.IsHardCashOnly() ? hardIcon : softIcon;

            modalBuyCost.text = GeneralExtensions.FormatCash(cost);
            // Localized prefix, a space, then the delivery time formatted by UIUtils.TimeToString.
            modalText.text = LocDB.Get("#delivery_needtime_prefix") + " " + UIUtils.TimeToString(carMeta.deliveryTime, true);
        }
    }
}
