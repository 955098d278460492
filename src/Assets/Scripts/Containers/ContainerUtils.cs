/*
 * Handles container meta lookup, loot generation, persisted generator state and opening
 * containers. Generation finds the meta and gets or creates that container's saved state, which
 * holds one index generator per cell. It advances each generator to pick an item from its cell,
 * swaps drawings of owned cars for soft currency, and saves the state so the next roll continues
 * the sequence. ActualizeContainerStates keeps the saved states in line with the current metas.
 * Preview reads every cell's items with their chances instead of rolling, and the opening helpers
 * push UI contexts only when the container is held.
 */
using System.Collections.Generic;
using System.Linq;
using DB;
using DB.Enums;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DynamicModels;
using SaveData;
using UnityEngine;

public class ContainerUtils
{
    public static Color GetContainerColor(ContainerType type)
    {
        // The container type's numeric value is used as an item level to pick the colour.
        return InventoryUtils.GetItemLevelColor((int)type);
    }

    #region state utils

    private static ContainerStateSaveData GetContainerStateSaveData()
    {
        SaveDataManager dataManager = DI.DependencyInjector.Resolve<SaveDataProxy>().saveDataManager;

        return dataManager.Get<ContainerStateSaveData>();
    }

    /// <summary>
    /// Drops saved states whose container meta no longer exists and lets Actualize fit each
    /// remaining state's generators to the meta's cells. It saves only if something changed.
    /// </summary>
    public static void ActualizeContainerStates()
    {
        ContainerStateSaveData data = GetContainerStateSaveData();
        bool needSave = false;

        for (int i = 0; i < data.states.Count; i++)
        {
            ContainerStateSaveData.ContainerState containerState = data.states[i];
            ContainerMetaMivatro containerMeta = FindContainerMetaMivatro(containerState.stringId);
            if (containerMeta == null)
            {
                // The index is stepped back after RemoveAt so the element that shifted into this
                // slot is not skipped.
                data.states.RemoveAt(i--);
                needSave = true;
            }
            else
            {
                needSave |= ContainerStateSaveData.Actualize(
                containerState.indexGenerators,
                containerMeta.cellGenerators);
            }
        }

        if (needSave)
        {
            data.Save();
        }
    }

    #endregion

    #region Generation

    public static GeneratedLoot Generate(string containerStringId, int count = 1)
    {
        ContainerMetaMivatro containerMetaMivatro = FindContainerMetaMivatro(containerStringId);
        return Generate(containerMetaMivatro, count);
    }

    /// <summary>
    /// A null meta gives fallback items tagged with a "null container fallback" source and type
    /// None. Otherwise each of count rolls is added to the loot, where same items are merged.
    /// </summary>
    public static GeneratedLoot Generate(ContainerMetaMivatro containerMetaMivatro, int count = 1)
    {
        GeneratedLoot generatedLoot = new GeneratedLoot()
        {
            type = containerMetaMivatro != null ? containerMetaMivatro.type : ContainerType.None,
        };


        if (containerMetaMivatro == null)
        {
            generatedLoot.SetItems(InventoryUtils.GenerateFallbackItems());
            generatedLoot.sourceName = "null container fallback";
            return generatedLoot;
        }

        generatedLoot.sourceName = containerMetaMivatro.stringId;

        for (; count > 0; count--)
        {
            List<InventoryItem> items = GenerateContainerItems(containerMetaMivatro);
            generatedLoot.AddItems(items);
        }
        return generatedLoot;
    }

    /// <summary>
    /// Lists every non-empty item of every cell, each with its chance from its position in the
    /// cell, and not a random roll. Same items are then merged and their chances summed, so an item
    /// in two cells shows the total.
    /// </summary>
    public static List<InventoryItem> PreviewAllContainerItems(ContainerMetaMivatro containerMetaMivatro, bool skipFilterWarning)
    {
        List<InventoryItem> result = new List<InventoryItem>();
        var cellGenerators = containerMetaMivatro.cellGenerators;
        for (int i = 0; i < cellGenerators.Count; i++)
        {
            var cellGenerator = cellGenerators[i];
            for (int j = 0; j < cellGenerator.items.Count; j++)
            {
                var item = cellGenerator.items[j];
                if (!item.IsEmptyItem())
                {
                    InventoryItem inventoryItem = InventoryUtils.Create(item.name, item.count, true);
                    if (inventoryItem != null)
                    {
                        inventoryItem = FilterContainerItem(inventoryItem, skipFilterWarning);
                        inventoryItem.SetGachaChance(cellGenerator.CalcChance(j));
                        result.Add(inventoryItem);
                    }
                }
            }
        }

        GeneratedLoot.CombineSameItems(result);
        return result;
    }

    /// <summary>
    /// An exact match gives its rounded chance. Otherwise, for a car part, the random part of that
    /// level is used and its chance is split across the available upgrades with a floor of 1: 20
    /// split over 4 gives 5, and 2 split over 4 gives 1. Anything else gives 0.
    /// </summary>
    public static int CalcContainerItemProbability(ContainerMetaMivatro containerMeta, string stringId)
    {
        List<InventoryItem> items = PreviewAllContainerItems(containerMeta, false);
        var item = items.Find(i => i.stringId == stringId);
        int probability = 0;

        if (item != null)
        {
            probability = Mathf.RoundToInt(item.GetGachaCance());
        }
        else
        {
            int carPartLevel = InventoryUtils.ExtractItem_Level(stringId);
            if (carPartLevel != -1)
            {
                stringId = InventoryUtils.GetCarPartIdAsRandom(carPartLevel);
                item = items.Find(i => i.stringId == stringId);
                if (item != null)
                {
                    float itemProbability = item.GetGachaCance() / UpgradeMetaMivatro.currentlyAvailableUpgrades.Length;
                    probability = itemProbability < 1 ? 1 : Mathf.RoundToInt(itemProbability);
                }
            }
        }

        return probability;
    }


    /// <summary>
    /// Container <paramref name="containerMetaMivatro"/> Generator for generate one instance of items array (For future inventory)
    /// </summary>
    private static List<InventoryItem> GenerateContainerItems(ContainerMetaMivatro containerMetaMivatro)
    {
        // The state is saved after each roll because generating advances the index generators;
        // without saving, the same sequence would repeat after a reload.
        ContainerStateSaveData data = GetContainerStateSaveData();
        ContainerStateSaveData.ContainerState state = data.GetOrCreate(containerMetaMivatro);

        List<InventoryItem> items = new List<InventoryItem>();

        for (int i = 0; i < state.indexGenerators.Count; i++)
        {
            // Cell i uses generator i; an index outside the cell's item list gives null and that
            // cell adds nothing.
            int itemIndex = state.indexGenerators[i].GenerateNext();

            GenItem itemFromCell = GetItemFromContainerCell(containerMetaMivatro, i, itemIndex);
            if (itemFromCell != null && !itemFromCell.IsEmptyItem())
            {
                InventoryItem inventoryItem = InventoryUtils.Create(
                        InventoryUtils.GenerateRandomIfNeed(itemFromCell.name),
                        itemFromCell.count,
                        false);

                if (inventoryItem != null)
                {
                    inventoryItem = FilterContainerItem(inventoryItem, false);
                    items.Add(inventoryItem);
                }
            }
        }

        // A roll never yields an empty list; if every cell came up empty or invalid, the fallback
        // item is added.
        if (items.Count == 0)
        {
            items.Add(InventoryItem.Fallback);
        }

        data.Save();
        return items;
    }

    /// <summary>
    /// A drawing for an owned car becomes soft currency worth count times the compensation
    /// parameter; every other item is returned unchanged.
    /// </summary>
    private static InventoryItem FilterContainerItem(InventoryItem item, bool skipFilterWarning)
    {
        if (item.type == InventoryItemType.CarDrawing)
        {
            var carDrawing = item as InventoryItemCarDrawing;
            if (carDrawing != null)
            {
                if (CarServiceManager.IsCarOwned(carDrawing.carId))
                {
                    int compensation = item.count * CarDrawingsAndPartsUtils.GetOwnedCarDrawingCompensation();
                    item = new InventoryItem(InventoryItemType.Soft, compensation);
                }
            }
        }

        return item;
    }

    private static GenItem GetItemFromContainerCell(ContainerMetaMivatro containerMetaMivatro, int cellIndex, int itemIndex)
    {
        var cellGenerators = containerMetaMivatro.cellGenerators;

        if (cellIndex < 0 || cellIndex >= cellGenerators.Count)
        {
            return null;
        }         

        var items = containerMetaMivatro.cellGenerators[cellIndex].items;

        if (items != null && itemIndex >= 0 && itemIndex < items.Count)
        {
            return items[itemIndex];
        }

        return null;
    }

    #endregion

    #region Inventory management

    /// <summary>
    /// Logs an error and returns null for an unknown id; otherwise it creates the container item
    /// and adds it to the inventory.
    /// </summary>
    public static InventoryItemContainer GenerateContainerToInventory(string containerStringId)
    {
        ContainerMetaMivatro containerMetaMivatro = FindContainerMetaMivatro(containerStringId);
        if (containerMetaMivatro == null)
        {
            Trace.LogError("Not found containerId: " + containerStringId);
            return null;
        }

        InventoryItemContainer containerItem = InventoryUtils.CreateContainer(containerStringId);

        Inventory.instance.Add(containerItem);

        return containerItem;
    }

    /// <summary>
    /// A null or empty id returns null without touching the database.
    /// </summary>
    public static ContainerMetaMivatro FindContainerMetaMivatro(string containerStringId)
    {
        if (containerStringId.IsNullOrEmtpy())
        {
            return null;
        }

        BaseModel database = DI.DependencyInjector.Resolve<BaseModel>();
        ContainerMetaMivatro containerMetaMivatro = database.Get<ContainerMetaMivatro>(c => (c.stringId == containerStringId));

        return containerMetaMivatro;
    }

    /// <summary>
    /// User containers are the metas with ids 1 to 8 inclusive.
    /// </summary>
    public static List<ContainerMetaMivatro> GetAllUserContainers()
    {
        var database = DI.DependencyInjector.Resolve<BaseModel>();
        var containersMeta = database.QueryAll<ContainerMetaMivatro>();
        var result = containersMeta.FindAll(c => c.id >= 1 && c.id <= 8);
        return result;
    }

    public static ContainerMetaMivatro GetContainerMeta(string stringId)
    {
        var database = DI.DependencyInjector.Resolve<BaseModel>();
        var containersMeta = database.QueryAll<ContainerMetaMivatro>();
        var result = containersMeta.Find(c => c.stringId == stringId);
        return result;
    }

    public static string GetNameTag(ContainerType type)
    {
        return "#ui_container_" + (int)type;
    }

    public static ContainerType GetContainerType(string containerStringId)
    {
        var meta = FindContainerMetaMivatro(containerStringId);
        return meta != null ? meta.type : ContainerType.None;
    }

    #endregion

    /// <summary>
    /// Groups chapters into packs of chapterStep, counting chapters from 1. With a step of 5,
    /// chapterId 4 gives chapter 5, tail 0 and pack 1, while chapterId 7 gives chapter 8, tail 3
    /// and pack 2. The pack number is then clamped to the pre-pack range.
    /// </summary>
    public static string MakePrePackContainerNameForChapter(int chapterId, int chapterStep = 5)
    {
        int chapterNumber = chapterId + 1;
        int tail = chapterNumber % chapterStep;
        int packNumber = chapterNumber / chapterStep + (tail == 0 ? 0 : 1);
        string containerName = ContainerIDs.GetContainerPrePack_1_52(packNumber);
        return containerName;
    }


    /// <summary>
    /// Calls SilentOpenAll on each container item currently in the inventory; the count is read
    /// once before the loop.
    /// </summary>
    public static void SilentOpenAllContainerToInventory()
    {
        var containersInInventory = Inventory.instance.Get(InventoryItemType.Container);

        if (containersInInventory.Count > 0)
        {
            for (int i = 0, count = containersInInventory.Count; i < count; i++)
            {
                var containerItem = containersInInventory[i] as InventoryItemContainer;

                if (containerItem != null)
                {
                    containerItem.SilentOpenAll();
                }
            }
        }
    }

    /// <summary>
    /// Finds the store item of type Containers whose container field matches this container's id.
    /// </summary>
    public static StoreItemMetaMivatro FindStoreItem(ContainerMetaMivatro container)
    {
        var database = DI.DependencyInjector.Resolve<BaseModel>();
        var result = database.Get<StoreItemMetaMivatro>(item =>
        item.itemType == StoreItemType.Containers &&
        item.container == container.id);
        return result;
    }

    public static void OpenContainer(ContextOwner contextOwner, string stringId)
    {
        OpenContainer(contextOwner, GetContainerMeta(stringId));
    }
    /// <summary>
    /// The opening screen is pushed only when the inventory holds at least one of this container;
    /// otherwise nothing happens.
    /// </summary>
    public static void OpenContainer(ContextOwner contextOwner, DB.Meta.ContainerMetaMivatro container)
    {
        Inventory inventory = Inventory.instance;
        InventoryItem item = inventory.Find(i => i.stringId == container.stringId);

        if (item != null && item.count > 0)
        {
            var context = contextOwner.Push<UIContainerOpeningContext>();
            context.LinkAndOpen(contextOwner, container);
        }
    }
}
