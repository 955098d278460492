/*
 * Chooses curve-based or table-based rubber banding; CurveBased is the default.
 */
namespace DB.Enums
{
    public enum RubberBandingType
    {
        CurveBased,
        TableBased
    }
}
