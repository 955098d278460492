/*
 * Shows one of three views for a store offer: a no-connection panel when the store isn't ready,
 * otherwise the offer card if the offer is available, or else the locked panel.
 */
using UnityEngine;

public class SpecialOfferPanel : MonoBehaviour
{
    public UI.SmallComponents.ShopItemSpecialCard offerCard;
    public GameObject lockedPanel;
    public GameObject noConnectionPanel;

    public void Link(ContextOwner owner, int carId, DB.Meta.StoreItemMetaMivatro storeItem)
    {
        // Hiding all three first keeps a repeated call from leaving an earlier view showing.
        UIUtils.SetActive(offerCard, false);
        UIUtils.SetActive(lockedPanel, false);
        UIUtils.SetActive(noConnectionPanel, false);
        if (!PurchaseService.instance.IsStoreOk())
        {
            UIUtils.SetActive(noConnectionPanel, true);
            return;
        }
        var isAvailable = SpecialOffersManager.instance.IsOfferAvailable(storeItem);
        UIUtils.SetActive(offerCard, isAvailable);
        UIUtils.SetActive(lockedPanel, !isAvailable);
        if (isAvailable)
        {
            // The card is set up only when it is shown.
            offerCard.Init(storeItem, carId, offerCard.transform.parent);
            offerCard.Link(owner);
        }
    }
}
