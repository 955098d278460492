/*
 * Builds inventory string ids: containers as a prefix plus the enum value, random car parts and
 * random boosters through InventoryUtils.
 */
using DB.Enums;
using DB.Meta;
using UnityEngine;

public static class InventoryIDs
{
    public const string CONTAINER_PREFIX = "container_";

    private static readonly BoosterType[] s_inventoryBoosters =
    {
        BoosterType.AntiKnockout,
        BoosterType.CleanRideTouch,
        BoosterType.MoreTime,
        BoosterType.NitroRecovery,
        BoosterType.NitroRecovery2,
        BoosterType.RPM,
        BoosterType.IncreasedDamageToRivals,
        BoosterType.SlowDownRivals,
    };

    public static string GetContainerStringId(ContainerType containerType)
    {
        // Example: a container type with value 3 gives "container_3".
        return CONTAINER_PREFIX + (int)containerType;
    }

    public static string GetCarPartRandomStringId(int level)
    {
        UpgradeName[] upgrades = UpgradeMetaMivatro.currentlyAvailableUpgrades;
        // upgrades must be non-empty; the level is clamped, so 0 becomes 1.
        UpgradeName upgrade = upgrades[Random.Range(0, upgrades.Length)];
        return InventoryUtils.GetCarPartStrinId(upgrade, Mathf.Clamp(level, 1, UpgradeMetaMivatro.MAX_UPGRADE_LEVEL));
    }

    public static string GetBoosterRandomStringId()
    {
        // Uniform over the eight listed boosters; the int Random.Range excludes its upper bound.
        BoosterType boosterType = s_inventoryBoosters[Random.Range(0, s_inventoryBoosters.Length)];
        return InventoryUtils.GetBoosterStringId(boosterType);
    }
}
