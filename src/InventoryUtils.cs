/*
 * Provides static helpers that map item IDs to types, levels, car IDs, upgrade kinds and booster
 * kinds, and back again. Create builds the matching InventoryItem subclass from an ID, using
 * FindItem, which scans BaseModel metadata and caches every hit. Drop rewards become item lists,
 * and random placeholder IDs are resolved unless the list is only a preview. The fuel helpers
 * spend one fuel item from Inventory and add one unit through FuelService. IsFiltered decides
 * which items the inventory filters show.
 */
using System.Collections.Generic;
using DB;
using DB.Enums;
using DB.Meta;
using DB.Meta.SmallSerializables;
using UnityEngine;

public static class InventoryUtils
{
    /// <summary>
    /// Holds eight colors, indexed by item level minus one.
    /// </summary>
    private static readonly Color[] s_itemLevelColors = {
        new Color(0.6274510f, 0.6274510f, 0.6274510f),
        new Color(0.6039216f, 1f, 0.2313726f),
        new Color(0.003921569f, 0.7215686f, 1f),
        new Color(0.4980392f, 0.2196079f, 0.9921569f),
        new Color(0.9882353f, 0.07843137f, 0f),
        new Color(1f, 0.7843137f, 0.1686275f),
        new Color(0.4980392f, 0.2196079f, 0.9921569f),
        new Color(0.9882353f, 0.07843137f, 0f),
    };

    /// <summary>
    /// Caches the metadata FindItem has found, keyed by ID; entries are never removed.
    /// </summary>
    private static readonly Dictionary<string, InventoryMetaMivatro> s_itemMetaGroms = new Dictionary<string, InventoryMetaMivatro>();


    public static Color GetItemLevelColor(int level)
    {
        // Level 1 maps to index 0, and level 0 or below also gives index 0. Level 12 is clamped to
        // the last entry, index 7.
        int colorIndex = Mathf.Clamp(level - 1, 0, s_itemLevelColors.Length - 1);
        return s_itemLevelColors[colorIndex];
    }


    public static InventoryItemType GetItemType(string stringId)
    {
        var itemMetaMivatro = FindItem(stringId);
        return itemMetaMivatro != null ? itemMetaMivatro.type : InventoryItemType.None;
    }

    public static InventoryMetaMivatro FindItem(string stringId)
    {
        if (stringId.IsNullOrEmtpy())
        {
            return null;
        }
        // Only found entries are cached, so an ID with no match scans the whole metadata list on
        // every call.
        if (s_itemMetaGroms.ContainsKey(stringId))
        {
            return s_itemMetaGroms[stringId];
        }

        var baseModel = DI.DependencyInjector.Resolve<BaseModel>();
        var queryAll = baseModel.QueryAll<InventoryMetaMivatro>();
        foreach (InventoryMetaMivatro mivatro in queryAll)
        {
            if (mivatro.stringId == stringId)
            {
                s_itemMetaGroms[stringId] = mivatro;
                return mivatro;
            }
        }
        return null;
    }

    public static bool IsCartPartRandomId(string stringId)
    {
        // An IndexOf of 0 means the ID starts with the random car part prefix, as in
        // "car_part_#_3".
        return stringId.IndexOf("car_part_#_") == 0;
    }

    public static string GetCarPartIdAsRandom(int level)
    {
        // Level 3 gives "car_part_#_3", which IsCartPartRandomId then recognises.
        return "car_part_#_" + level;
    }

    public static int ExtractItem_Level(string stringId, int defaultLevel = 1)
    {
        // The level is the text after the last underscore, so "car_part_turbo_3" gives 3.
        // "booster_nitro", a trailing underscore or an ID without any underscore returns
        // defaultLevel.
        int lvlStrIndex = stringId.LastIndexOf('_');
        if (lvlStrIndex != -1)
        {
            lvlStrIndex += 1;

            if (int.TryParse(stringId.Substring(lvlStrIndex, stringId.Length - lvlStrIndex), out var level))
            {
                return level;
            }
        }
        return defaultLevel;
    }

    public static int ExtractItemCarPartLevel(DropItems dropItems)
    {
        for (int i = 0; i < dropItems.items.Count; i++)
        {
            DropItem item = dropItems.items[i];
            if (item.stringId.Contains("car_part_"))
            {
                // A default of -1 marks an unparsable level, so the loop moves on to the next
                // item. If no car part has a level, 1 is returned.
                int level = ExtractItem_Level(item.stringId, -1);
                if (level != -1)
                {
                    return level;
                }
            }
        }
        return 1;
    }

    public static string GenerateRandomCarPartId(string stringId)
    {
        if (IsCartPartRandomId(stringId))
        {
            // Keeps the placeholder's level, so "car_part_#_2" yields the ID that InventoryIDs
            // picks for level 2.
            return InventoryIDs.GetCarPartRandomStringId(ExtractItem_Level(stringId));
        }
        return stringId;
    }

    public static bool IsBoosterRandomId(string stringId)
    {
        return stringId.IndexOf("booster_#") == 0;
    }

    public static string GenerateRandomBoosterId(string stringId)
    {
        if (IsBoosterRandomId(stringId))
        {
            return InventoryIDs.GetBoosterRandomStringId();
        }
        return stringId;
    }

    public static string GenerateRandomIfNeed(string id)
    {
        // Both steps run in turn, and an ID that matches neither prefix comes back unchanged.
        id = GenerateRandomCarPartId(id);
        id = GenerateRandomBoosterId(id);
        return id;
    }

    public static InventoryItem Create(string stringId, int count, bool allowRandomItems)
    {
        // Inventory metadata is checked first, then container metadata. An ID found in neither
        // stays None and becomes a plain InventoryItem.
        InventoryItemType inventoryItemType = InventoryItemType.None;

        InventoryMetaMivatro itemMetaMivatro = FindItem(stringId);
        if (itemMetaMivatro != null)
        {
            inventoryItemType = itemMetaMivatro.type;
        }
        else
        {
            ContainerMetaMivatro containerMetaMivatro = ContainerUtils.FindContainerMetaMivatro(stringId);
            if (containerMetaMivatro != null)
            {
                inventoryItemType = InventoryItemType.Container;
            }
        }

        return Create(inventoryItemType, stringId, count);
    }

    public static InventoryItem Create(InventoryItemType inventoryItemType, string stringId, int count)
    {
        // Soft, Hard and None all fall to the base class, whose constructor looks the type up from
        // the ID again.
        switch (inventoryItemType)
        {
            case InventoryItemType.CarDrawing:
                return new InventoryItemCarDrawing(stringId, count);
            case InventoryItemType.CarPart:
                return new InventoryItemCarPart(stringId, count);
            case InventoryItemType.Fuel:
                return new InventoryItemFuel(stringId, count);
            case InventoryItemType.Booster:
                return new InventoryItemBooster(stringId, count);
            case InventoryItemType.Container:
                return new InventoryItemContainer(stringId, count);
            default:
                return new InventoryItem(stringId, count);
        }
    }

    public static InventoryItemContainer CreateContainer(ContainerMetaMivatro containerMetaMivatro)
    {
        // A null metadata entry gives null rather than a container.
        return containerMetaMivatro != null ? CreateContainer(containerMetaMivatro.stringId) : null;
    }

    public static InventoryItemContainer CreateContainer(string containerStringId)
    {
        return new InventoryItemContainer(containerStringId, 1);
    }

    public static InventoryItemContainer CreateContainer(string containerStringId, ContainerType type)
    {
        return new InventoryItemContainer(containerStringId, type, 1);
    }

    public static int GetCarId(string stringId)
    {
        int carId;
        // "car_drawing_12" gives 12. Any other form, including a non-numeric suffix, gives -1.
        if(!stringId.IsNullOrEmtpy() && stringId.Contains("car_drawing_") && int.TryParse(stringId.Replace("car_drawing_", string.Empty), out carId))
        {
            return carId;
        }
        return -1;
    }

    public static bool ItemPredicate<T>(InventoryItem item, System.Predicate<T> predicate) where T : InventoryItem
    {
        // An item that is not a T returns false without calling the predicate.
        T itemT = item as T;
        if (itemT != null && predicate(itemT))
        {
            return true;
        }

        return false;
    }

    public static UpgradeName GetCarUpgradeType(string stringId)
    {
        // The substring checks run in this order and the first match wins. A random placeholder
        // such as "car_part_#_3" matches none of them and gives None.
        if (!stringId.IsNullOrEmtpy())
        {
            if (stringId.Contains("car_part_antiroll"))
            {
                return UpgradeName.AntiRoll;
            }
            if (stringId.Contains("car_part_crankshaft"))
            {
                return UpgradeName.Crankshaft;
            }
            if (stringId.Contains("car_part_dampers"))
            {
                return UpgradeName.Dampers;
            }
            if (stringId.Contains("car_part_differential"))
            {
                return UpgradeName.Differential;
            }
            if (stringId.Contains("car_part_ecu"))
            {
                return UpgradeName.Ecu;
            }
            if (stringId.Contains("car_part_exhaust"))
            {
                return UpgradeName.Exhaust;
            }
            if (stringId.Contains("car_part_gearbox"))
            {
                return UpgradeName.Gearbox;
            }
            if (stringId.Contains("car_part_pistons"))
            {
                return UpgradeName.PistonBlock;
            }
            if (stringId.Contains("car_part_turbo"))
            {
                return UpgradeName.Turbo;
            }
            if (stringId.Contains("car_part_wheels"))
            {
                return UpgradeName.Wheels;
            }
            if (stringId.Contains("car_part_clutch"))
            {
                return UpgradeName.Clutch;
            }
        }

        return UpgradeName.None;
    }

    public static string GetCarPartIconName(UpgradeName upgradeType)
    {
        return GetCarPartCategoryName(upgradeType);
    }

    public static string GetCarPartStrinId(UpgradeName upgradeType, int upgradeLevel)
    {
        // Turbo at level 3 gives "car_part_turbo_3". None gives "_3", because its category name is
        // empty.
        return GetCarPartPrefix(upgradeType) + upgradeLevel;
    }

    public static string GetCarPartCategoryName(UpgradeName upgradeType)
    {
        switch (upgradeType)
        {
            case UpgradeName.AntiRoll:
                return "car_part_antiroll";
            case UpgradeName.Crankshaft:
                return "car_part_crankshaft";
            case UpgradeName.Dampers:
                return "car_part_dampers";
            case UpgradeName.Differential:
                return "car_part_differential";
            case UpgradeName.Ecu:
                return "car_part_ecu";
            case UpgradeName.Exhaust:
                return "car_part_exhaust";
            case UpgradeName.Gearbox:
                return "car_part_gearbox";
            case UpgradeName.PistonBlock:
                return "car_part_pistons";
            case UpgradeName.Turbo:
                return "car_part_turbo";
            case UpgradeName.Wheels:
                return "car_part_wheels";
            case UpgradeName.Clutch:
                return "car_part_clutch";
        }
        return string.Empty;
    }

    public static string GetCarPartPrefix(UpgradeName upgradeType)
    {
        return GetCarPartCategoryName(upgradeType) + "_";
    }

    public static string GetBoosterStringId(BoosterType boosterType)
    {
        // GetBoosterType matches these eight IDs exactly, so the two methods invert each other.
        // None and unknown values give an empty string.
        switch (boosterType)
        {
            case BoosterType.AntiKnockout:
                return "booster_knockout_anti";
            case BoosterType.CleanRideTouch:
                return "booster_cleanride_touch";
            case BoosterType.MoreTime:
                return "booster_time";
            case BoosterType.NitroRecovery:
                return "booster_nitro";
            case BoosterType.NitroRecovery2:
                return "booster_nitro2";
            case BoosterType.RPM:
                return "booster_rpm";
            case BoosterType.IncreasedDamageToRivals:
                return "booster_increased_damage";
            case BoosterType.SlowDownRivals:
                return "booster_slowdown";
        }
        return string.Empty;
    }

    public static BoosterType GetBoosterType(string stringId)
    {
        if (!stringId.IsNullOrEmtpy())
        {
            if (stringId == "booster_knockout_anti")
            {
                return BoosterType.AntiKnockout;
            }
            if (stringId == "booster_cleanride_touch")
            {
                return BoosterType.CleanRideTouch;
            }
            if (stringId == "booster_time")
            {
                return BoosterType.MoreTime;
            }
            if (stringId == "booster_nitro")
            {
                return BoosterType.NitroRecovery;
            }
            if (stringId == "booster_nitro2")
            {
                return BoosterType.NitroRecovery2;
            }
            if (stringId == "booster_rpm")
            {
                return BoosterType.RPM;
            }
            if (stringId == "booster_increased_damage")
            {
                return BoosterType.IncreasedDamageToRivals;
            }
            if (stringId == "booster_slowdown")
            {
                return BoosterType.SlowDownRivals;
            }
        }

        return BoosterType.None;
    }

    public static List<InventoryItem> GenerateItems(DropReward dropReward, bool isPreview)
    {
        List<InventoryItem> result = new List<InventoryItem>();
        if (dropReward != null)
        {
            // Gold is added before coins, and both come before the drop items, so the list order
            // is hard, soft, then items.
            if (dropReward.dropGold.amount > 0)
            {
                // Currencies go through the ID-based Create, so "hard" and "soft" get their type
                // from metadata like any other ID.
                result.Add(Create("hard", dropReward.dropGold.amount, false));
            }
            if (dropReward.dropCoins.amount > 0)
            {
                result.Add(Create("soft", dropReward.dropCoins.amount, false));
            }
            GenerateItems(result, dropReward.dropItems, isPreview);
        }
        return result;
    }

    public static bool GenerateItems(List<InventoryItem> result, DropItems dropItems, bool isPreview)
    {
        // Returns true whenever dropItems has content, even if every entry is skipped below.
        if (dropItems == null || dropItems.isEmpty)
        {
            return false;
        }

        if (!dropItems.items.IsNullOrEmtpy())
        {
            foreach (DropItem dropItem in dropItems.items)
            {
                if (dropItem != null && !dropItem.isEmpty)
                {
                    // A preview keeps placeholder IDs as they are, so no concrete item is
                    // generated just for display.
                    string id = isPreview ? dropItem.stringId : GenerateRandomIfNeed(dropItem.stringId);
                    result.Add(Create(id, dropItem.count, false));
                }
            }
        }
        return true;
    }

    public static List<InventoryItem> ExtractInventoryItems(List<DropReward> dropRewards)
    {
        List<InventoryItem> inventoryItems = new List<InventoryItem>();

        // Takes only dropItems, ignores gold and coin amounts, and always resolves placeholders.
        // dropRewards itself must not be null.
        foreach (DropReward dropReward in dropRewards)
        {
            if (dropReward != null && dropReward.dropItems != null && !dropReward.dropItems.isEmpty)
            {
                GenerateItems(inventoryItems, dropReward.dropItems, false);
            }
        }

        return inventoryItems;
    }

    public static List<InventoryItem> GenerateFallbackItems()
    {
        return new List<InventoryItem>()
        {
            InventoryItem.Fallback
        };
    }

    public static int GetPrice(string stringId)
    {
        InventoryMetaMivatro metaMivatro = FindItem(stringId);
        // -1 means the ID has no metadata.
        return metaMivatro != null ? metaMivatro.costValue : -1;
    }

    public static bool TryRestoreFuelFromInventory(ContextOwner owner, bool showDialogIsFull = true)
    {
        FuelService fuelService = DI.DependencyInjector.Resolve<FuelService>();
        if (fuelService == null)
        {
            // If no FuelService resolves, nothing is spent.
            return false;
        }

        // A full tank returns false whether or not the dialog is shown.
        if (fuelService.isFuelFull)
        {
            if (showDialogIsFull)
            {
                UIModalWindowContext.Show(owner, "#ui_fuel_full_caption", "#ui_fuel_full_description", "#ui_ok");
            }
            return false;
        }
        else
        {
            // Returns true only when a fuel item was spent and one unit of fuel was added. With no
            // fuel in the inventory it returns false without a dialog.
            if (Inventory.instance.Spend("fuel", 1))
            {
                fuelService.ChangeFuel(1, false);
                return true;
            }
        }
        return false;
    }

    public static bool TryRestoreFuelFromInventoryWithSpendDialog(ContextOwner owner, System.Action spendCancelCallback = null, bool showDialogIsFull = true)
    {
        FuelService fuelService = DI.DependencyInjector.Resolve<FuelService>();
        if (fuelService == null)
        {
            return false;
        }

        if (fuelService.isFuelFull)
        {
            if (showDialogIsFull)
            {
                UIModalWindowContext.Show(owner, "#ui_fuel_full_caption", "#ui_fuel_full_description", "#ui_ok");
            }
            return false;
        }
        else
        {
            var inventory = Inventory.instance;
            var fuelInventoryItem = inventory.GetItem("fuel");
            // A missing fuel item counts as zero, which skips the dialog and returns false.
            int count = fuelInventoryItem != null ? fuelInventoryItem.count : 0;
            // A true result means the confirm dialog was shown, not that fuel was spent. The spend
            // happens only if the player confirms.
            if (count > 0)
            {
                UIModalWindowContext.Show(owner,
                    "#ui_fuel_spend_caption",
                    "#ui_fuel_spend_description",
                    "#ui_ok",
                    "#ui_cancel",
                    () =>
                    {
                        // Spend is checked again inside the callback because the inventory can
                        // change while the dialog is open.
                        if (inventory.Spend("fuel", 1))
                        {
                            fuelService.ChangeFuel(1, false);
                        }
                    },
                    spendCancelCallback);
                return true;
            }
        }
        return false;
    }

    public static bool IsFiltered(InventoryItem item, InventoryFilterType filterType)
    {
        if (item == null)
            return false;

        if (filterType == InventoryFilterType.All)
            return true;

        // Car parts are matched by level only: the filter's integer value is compared with
        // upgradeLevel, and the type cases below are never reached for them.
        InventoryItemCarPart carPartItem = item as InventoryItemCarPart;
        if (carPartItem != null)
        {
            return carPartItem.upgradeLevel == (int)filterType;
        }

        switch (filterType)
        {

            case InventoryFilterType.CarDrawings:
                return item.type == InventoryItemType.CarDrawing;
            case InventoryFilterType.Boosters:
                return item.type == InventoryItemType.Booster;
            case InventoryFilterType.Fuel:
                return item.type == InventoryItemType.Fuel;

        }

        // Any other filter value matches nothing for items that are not car parts.
        return false;
    }

}
