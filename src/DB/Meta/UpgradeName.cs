/*
 * Car upgrade slots, None at zero; Inventory matches car parts by these values together with an
 * upgrade level.
 */
namespace DB.Meta
{
    public enum UpgradeName
    {
        None,
        Turbo,
        Ecu,
        PistonBlock,
        Exhaust,
        Crankshaft,
        Clutch,
        Differential,
        Gearbox,
        Dampers,
        AntiRoll,
        Packers,
        Wheels,
        Frame,
        Hood,
        Spoiler,
        Bumper
    }
}
