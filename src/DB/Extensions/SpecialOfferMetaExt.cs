/*
 * An offer is a singleton when its category is GroupA or GroupB.
 */
using DB.Enums;

namespace DB.Meta
{
    public static class SpecialOfferMetaExt
    {
        public static bool IsSingletonOffer(this SpecialOfferMeta offer)
        {
            return offer.category == SpecialOfferCategory.GroupA || offer.category == SpecialOfferCategory.GroupB;
        }
    }
}
