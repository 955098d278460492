/*
 * Shop content that builds cards for special-offer mechanic items from its own template and leaves
 * every other store item to the base ShopContent card factory.
 */
using SharedLogic;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using DB;
using DB.Meta;
using PurchaseServices;
using Shop.SpecialOffers;
using UI;

public class SpecialShopContent : ShopContent
{
    public ShopItemCard mechanicsCardTemplate;

    protected override void Awake()
    {
        base.Awake();

        // Hidden so the template itself never shows; copies made from it start out inactive as
        // well.
        UIUtils.SetActive(mechanicsCardTemplate, false);
    }

    protected override ShopItemCard CreateItemCard(StoreItemMetaMivatro storeItem)
    {
        if (storeItem.IsSpecialOfferMechanic())
        {
            return Instantiate(mechanicsCardTemplate);
        }

        return base.CreateItemCard(storeItem);
    }
}
