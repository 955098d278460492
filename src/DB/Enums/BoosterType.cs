/*
 * Names each booster kind; None is the zero value, so an unset field reads as None.
 */
namespace DB.Enums
{
    public enum BoosterType
    {
        None,
        Nitro,
        NitroRecovery,
        NitroRecovery2,
        RPM,
        MoreTime,
        SlowDownRivals,
        IncreasedDamageToRivals,
        AntiKnockout,
        CleanRideTouch,
        RacePointSkip,
        FreeInventory,
        FreeVIP,
        GoldCost
    }
}
