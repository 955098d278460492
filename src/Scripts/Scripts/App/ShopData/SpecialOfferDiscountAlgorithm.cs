/*
 * Works out the discount percent shown on special offers. The constructor derives a per-unit price
 * for soft and hard currency from the first store item of each type. CalcDiscountPercent values a
 * car offer at those rates and compares that value with its real price, or reads a fixed discount
 * for mechanic offers.
 */
namespace Shop.SpecialOffers
{
    using DB;
    using DB.Meta;

    using PurchaseServices;


    using UnityEngine;

    public class SpecialOfferDiscountAlgorithm
    {
        private BaseModel m_model;
        private float m_hardCostFactor;
        private float m_softCostFactor;

        public SpecialOfferDiscountAlgorithm(BaseModel model)
        {
            m_model = model;

            // Find returns the first match. The lines below read both items without a null check,
            // so the model must contain one Soft and one Hard item.
            var softItem = m_model.QueryAll<StoreItemMetaMivatro>().Find(item => item.itemType == StoreItemType.Soft);
            var hardItem = m_model.QueryAll<StoreItemMetaMivatro>().Find(item => item.itemType == StoreItemType.Hard);

            // Each factor is a currency pack's localized price divided by the amount of currency
            // it grants, which gives a price per unit.
            m_softCostFactor = PurchaseService.instance.GetLocalizedPrice(softItem.storeItemId) / softItem.moneyBonus;
            m_hardCostFactor = PurchaseService.instance.GetLocalizedPrice(hardItem.storeItemId) / hardItem.goldBonus;
        }

        public int CalcDiscountPercent(StoreItemMetaMivatro shopItem)
        {
            if(shopItem.IsSpecialOfferCar())
            {
                var car = m_model.GetById<PlayerCarMetaMivatro>(shopItem.carId);

                float fullPrice = 0f;
                // The offer's worth is the car's gold and credits costs plus the bonuses the offer
                // adds, each priced at its unit rate. For example, a worth of 20 and a price of 5
                // give round(100 * (1 - 5/20)) = 75. A price above the worth gives a negative
                // percent.
                fullPrice += m_hardCostFactor * (car.goldCost + shopItem.goldBonus);
                fullPrice += m_softCostFactor * (car.creditsCost + shopItem.moneyBonus);

                if (fullPrice > 0)
                {
                    var current = PurchaseService.instance.GetLocalizedPrice(shopItem.storeItemId);
                    if (current > 0)
                    {
                        var res = 100 * (1 - current / fullPrice);
                        var percent = Mathf.RoundToInt(res);
                        return percent;
                    }
                }
            }

            // Car offers whose worth or current price is not positive also reach this check; they
            // return 0 unless the item also counts as a mechanic offer.
            if(shopItem.IsSpecialOfferMechanic())
            {
                var mechanicMeta = UpgradeService.FindMechanicFromStoreItem(shopItem);
                if(mechanicMeta != null)
                {
                    return mechanicMeta.specialDiscount;
                }
            }

            return 0;        
        }
    }
}
