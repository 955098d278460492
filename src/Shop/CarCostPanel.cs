/*
 * Shows how a car is paid for by turning on one of three panels: cash, drawings or a special
 * offer. A car is paid in drawings when the drawings utilities say so. Otherwise, if the player's
 * copy of the car has a hard-or-soft cost of zero or less and the store has a special offer for
 * it, the special-offer panel shows. In every other case the cash price and its currency icon are
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DB.Meta;

public class CarCostPanel : MonoBehaviour
{
    [Header("Cost - Cash")]
    public GameObject  costForCashPanel;
    public Sprite softSprite;
    public Sprite hardSprite;
    public Image carPriceIcon;
    
    [Header("Cost - Drawings")]
    public CarDrawingsPanel costForDrawingsPanel;

    [Header("Cost - Special Offer")]
    public GameObject costSpecialOfferPanel;

    [Header("Custom")]
    public TextMeshProUGUI carCost;

    public void Link(PlayerCarMetaMivatro car)
    {
        bool isDrawings = CarDrawingsAndPartsUtils.IsForDrawings(car.id);

        //Цена по спецпредложению
        bool specialOfferEnabled = false;
        if (isDrawings == false)
        {
            var carSelection = DynamicModels.DynamicModelManager.Get<DynamicModels.CarSelection>();
            var playerCar = carSelection.GetCarMeta(car.id);
            // The cost is read from the car selection's copy of the car, while the cash label
            // below reads the car passed in.
            if (playerCar.GetHardOrSoftCost() <= 0)
            {
                var specialItem = SpecialOffersManager.instance.FindSpecialStoreItemByCar(car.id);
                if(specialItem != null)
                {
                    specialOfferEnabled = true;
                }
            }
        }

        bool cashForCar = !isDrawings && !specialOfferEnabled;
        UIUtils.SetActive(costForCashPanel, cashForCar);
        // specialOfferEnabled can only become true when isDrawings is false, so exactly one of the
        // three panels is active in each case.
        UIUtils.SetActive(costForDrawingsPanel, isDrawings && !specialOfferEnabled);
        UIUtils.SetActive(costSpecialOfferPanel, specialOfferEnabled && !isDrawings);

        
        if (cashForCar)
        {
            int value = car.GetHardOrSoftCost();
            carCost.text = value.FormatCash();
            // The hard currency sprite is used only for cars payable in hard cash only; every
            // other car gets the soft sprite.
            carPriceIcon.sprite = car.IsHardCashOnly() ? hardSprite : softSprite;
        }
        else if (isDrawings)
        {
            costForDrawingsPanel.Link(null, car.id);
        }

    }
}
