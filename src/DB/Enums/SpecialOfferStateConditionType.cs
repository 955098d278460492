/*
 * Condition kinds for a special offer's state; StagePassed is the zero default.
 */
namespace DB.Enums
{
    public enum SpecialOfferStateConditionType
    {
        StagePassed,
        ExpLevelReached,
        NoSuccessfulPurchases
    }
}
