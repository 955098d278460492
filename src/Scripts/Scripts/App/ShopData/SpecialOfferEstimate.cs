/*
 * Pairs a special-offer store item with a wait in seconds; the notification name is the localized
 * item name, falling back to its description.
 */
namespace Shop.SpecialOffers
{
    using DB;
    using DB.Meta;

    using Tutorial;

    using UnityEngine;

    public class SpecialOfferEstimate
    {
        public int estimate;
        public StoreItemMetaMivatro item;

        public string GetPushNotifyName()
        {
            return LocDB.HasKey(item.name) ? LocDB.Get(item.name) : LocDB.Get(item.description);

        }
        
    }
}
