/*
 * Predicts which special offers will appear and roughly when, counting only offers that are
 * neither active nor already shown. PredictFutureOffers walks the manager's special store items in
 * order. Offers whose start conditions already hold get 0. The rest go to
 * CalcOfferAvailabilityAccumulatedEstimate, which sums the timers of earlier offers in the same
 * category.
 */
namespace Shop.SpecialOffers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DB;
    using DB.Meta;

    using Tutorial;

    using UnityEngine;

    public class SpecialOffersPredictor
    {
        private const int SEC_IN_MIN = 60;

        public List<SpecialOfferEstimate> PredictFutureOffers()
        {
            var som = SpecialOffersManager.instance;
            // Returns null rather than an empty list when the manager is missing or not ready, or
            // when there are no special store items.
            if (som == null || !som.IsReady())
                return null;

            var sos = som.offersSaveData;
            // Missing save lists are treated as empty, so the Contains checks below need no null
            // tests.
            var actOffersIds = ((sos.actualOffersIds == null) ? new List<int>() : sos.actualOffersIds).AsReadOnly(); 
            var shownOffersIds = ((sos.shownOffersIds == null)  ? new List<int>() : sos.shownOffersIds).AsReadOnly();
            var storeItems = som.GetStoreSpecialItems();
            
            if(storeItems.IsNullOrEmtpy())
            {
                return null;
            }

            var result = new List<SpecialOfferEstimate>(storeItems.Count / 2);
            var singletonOfferIds = new List<int>(storeItems.Count / 2);

            for (int i = 0; i < storeItems.Count; i++)
            {
                StoreItemMetaMivatro storeItem = storeItems[i];
                
                if (storeItem == null || actOffersIds.Contains(storeItem.id) || shownOffersIds.Contains(storeItem.id))
                {
                    continue;
                }

                SpecialOfferEstimate estimate = null;

                SpecialOfferMeta offer = som.GetAssociatedOfferMeta(storeItem);
                if (offer == null)
                {
                    continue;
                }
                
                // Rebuilt on each pass so that singleton offers predicted earlier in this loop
                // count alongside the active ones. Because of this, the order of the store items
                // can change the result.
                var availabilitySource = new List<int>();
                availabilitySource.AddRange(actOffersIds);
                availabilitySource.AddRange(singletonOfferIds);

                if (som.CheckOfferAvailabilityInitialConditions(storeItem, availabilitySource))
                {
                    estimate = new SpecialOfferEstimate {estimate = 0, item = storeItem};
                }
                else if(som.CheckOfferAvailabilityInitialConditions(storeItem))
                {
                    estimate = CalcOfferAvailabilityAccumulatedEstimate(storeItem);
                }
                
                if (estimate != null)
                {
                    // Recorded after this item's own test, so it affects only items later in the
                    // list.
                    if (offer.IsSingletonOffer() && !actOffersIds.Contains(storeItem.id))
                        singletonOfferIds.Add(storeItem.id);

                    result.Add(estimate);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns 0 if the offer is available now, and null for offers that are missing or not
        /// singleton. Otherwise it sums the remaining time of the offers queued before this one in
        /// its category.
        /// </summary>
        private SpecialOfferEstimate CalcOfferAvailabilityAccumulatedEstimate(StoreItemMetaMivatro storeItem)
        {
            var som = SpecialOffersManager.instance;
            if (som.IsOfferAvailable(storeItem))
                return new SpecialOfferEstimate {estimate = 0, item = storeItem};

            SpecialOfferMeta offer = som.GetAssociatedOfferMeta(storeItem.id);
            if (offer == null || !offer.IsSingletonOffer())
                return null;

            // Offers are kept in the order GetSpecialOfferItems gives. Only those before this
            // offer are summed.
            var offerList = som.GetSpecialOfferItems().FindAll(o => o.category == offer.category);

            int totalTimer = 0;
            bool fake = false;
            // Offers before the first running timer add nothing. After that, each running timer
            // adds its time left and each idle offer adds its full timeout. For example, with A
            // running at 300 s left, then B idle with a 10-minute timeout, then this offer, the
            // total is 300 + 600 = 900.
            foreach (var o in offerList)
            {
                if (o.id == offer.id)
                    break;

                var item = som.GetStoreSpecialItems().Find(si => si.id == o.shopItemId);
                if (item.DoesTimerExist())
                {
                    fake = true;
                    totalTimer += item.GetTimeoutLeft();
                }
                else if (fake)
                {
                    totalTimer += item.timeOutMinutes * SEC_IN_MIN;
                }
            }

            // If no earlier offer has a running timer, null is returned and PredictFutureOffers
            // drops the item.
            if (fake)
                return new SpecialOfferEstimate {estimate = totalTimer, item = storeItem};
            return null;
        }
    }
}
