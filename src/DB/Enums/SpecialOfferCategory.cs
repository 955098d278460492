/*
 * Special offer groups A and B, with None as the zero default.
 */
namespace DB.Enums
{
    public enum SpecialOfferCategory
    {
        None,
        GroupA,
        GroupB
    }
}
