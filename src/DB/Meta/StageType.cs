/*
 * Kinds of race stage, with None as the zero default.
 */
namespace DB.Meta
{
    public enum StageType
    {
        None,
        Race,
        SoloRace,
        Drag,
        Drift,
        Duel,
        Knockout,
        Points,
        Police,
        CleanRide,
        Free
    }
}
