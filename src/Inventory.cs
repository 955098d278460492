/*
 * Holds the player's items inside InventorySaveData from SaveDataProxy, reached only through the
 * items property, which caches the save object and rebuilds typed items whenever the proxy hands
 * over a different one. Add, Spend and Remove change that list, then Save writes it back and the
 * change events fire, a per-item or batch event before InventoryChangedEvent. Adds and spends are
 * also reported to analytics. Server data drops the cache so the next read reloads, and instance
 * holds the single object between Awake and OnDestroy.
 */
using System;
using System.Collections.Generic;
using DB.Enums;
using DB.Globals;
using DB.Meta;
using DI;
using GlobalEventSystem;
using SaveData;
using UnityEngine;
using Utils.CustomEvents;

public class Inventory : MonoBehaviour
{
    public static Inventory instance { get; private set; }

    public event Action InventoryChangedEvent;
    /// <summary>
    /// Raised for batch adds and server reloads, carrying the items affected.
    /// </summary>
    public event Action<List<InventoryItem>> InventoryItemsChangedEvent;
    public event Action<InventoryItem> InventoryItemChangedEvent;
    public event Action InventoryClearedEvent;

    /// <summary>
    /// The save object last restored; null forces the next items read to reload and restore.
    /// </summary>
    private InventorySaveData m_saveData;

    /// <summary>
    /// Display order of types in GetSorted; any other type sorts after these.
    /// </summary>
    private static readonly InventoryItemType[] s_sortOrder =
    {
        InventoryItemType.Container,
        InventoryItemType.Fuel,
        InventoryItemType.Booster,
        InventoryItemType.CarDrawing,
        InventoryItemType.CarPart,
    };

    private void Awake()
    {
        instance = this.InitInstance(instance);
    }

    private void OnEnable()
    {
        GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnPlayerDataAppliedFromServer;
    }

    private void OnDisable()
    {
        GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnPlayerDataAppliedFromServer;
    }

    private void OnDestroy()
    {
        instance = this.ReleaseInstance(instance);
    }

    // Save data
    // ---------------------------------------------------
    private List<InventoryItem> items
    {
        get
        {
            InventorySaveData saveData = SaveDataProxy.GetSaveData<InventorySaveData>();
            // Without save data a new empty list is returned on each read, so changes made to it
            // are not kept.
            if (saveData == null)
            {
                return new List<InventoryItem>();
            }
            // Restoring runs once per save object, when the proxy first returns it.
            if (saveData != m_saveData)
            {
                m_saveData = saveData;
                RestoreItems(m_saveData);
            }
            return m_saveData.items;
        }
    }

    // Items come back from the profile as plain InventoryItem: make each the class of its type again.
    private static void RestoreItems(InventorySaveData saveData)
    {
        if (saveData.items == null)
        {
            saveData.items = new List<InventoryItem>();
        }

        List<InventoryItem> loaded = saveData.items;
        // Walks backward so RemoveAt does not skip entries; null, id-less and non-positive entries
        // are dropped.
        for (int i = loaded.Count - 1; i >= 0; i--)
        {
            InventoryItem item = loaded[i];
            if (item == null || item.stringId.IsNullOrEmtpy() || item.count <= 0)
            {
                loaded.RemoveAt(i);
                continue;
            }

            if (item.type == InventoryItemType.None)
            {
                // A type missing in the profile is derived from the string id.
                item.type = InventoryUtils.GetItemType(item.stringId);
            }

            InventoryItem restored = InventoryUtils.Create(item.type, item.stringId, item.count);
            // Only entries whose runtime class differs are swapped; the new one takes type, id and
            // count from the old and keeps its seen flag.
            if (restored.GetType() != item.GetType())
            {
                restored.seen = item.seen;
                loaded[i] = restored;
            }
        }
    }

    private void OnPlayerDataAppliedFromServer(PlayerDataHasAppliedFromServerEvent e)
    {
        // Cleared fires before the reread, then ItemsChanged fires with the whole reloaded list.
        m_saveData = null;
        InventoryClearedEvent.Call();
        List<InventoryItem> current = items;
        InventoryItemsChangedEvent.Call(current);
        InventoryChangedEvent.Call();
    }

    public void Save()
    {
        // Reading items first makes m_saveData the current save object; with none, nothing is
        // written.
        List<InventoryItem> current = items;
        if (m_saveData != null)
        {
            m_saveData.Set(current);
        }
    }

    // Adding
    // ---------------------------------------------------
    public void Add(InventoryItem item, bool instantly = true, bool fireAddedCallbacks = true)
    {
        InventoryItem changed = AddItem(item);
        if (changed == null)
        {
            return;
        }

        // With instantly false the change sits in the list unsaved until some later Save.
        if (instantly)
        {
            Save();
        }

        if (fireAddedCallbacks)
        {
            InventoryItemChangedEvent.Call(changed);
            InventoryChangedEvent.Call();
        }
    }

    public void AddItems(List<InventoryItem> newItems)
    {
        if (newItems.IsNullOrEmtpy())
        {
            return;
        }

        // AddOnce reports an entry once even when several incoming items stack onto it; one Save
        // and one event cover the batch.
        var changed = new List<InventoryItem>();
        foreach (InventoryItem item in newItems)
        {
            InventoryItem changedItem = AddItem(item);
            if (changedItem != null)
            {
                changed.AddOnce(changedItem);
            }
        }

        if (changed.Count == 0)
        {
            return;
        }

        Save();
        InventoryItemsChangedEvent.Call(changed);
        InventoryChangedEvent.Call();
    }

    public void AddBooster(BoosterType boosterType, int count)
    {
        string stringId = InventoryUtils.GetBoosterStringId(boosterType);
        if (!stringId.IsNullOrEmtpy())
        {
            Add(new InventoryItemBooster(stringId, count));
        }
    }

    private InventoryItem AddItem(InventoryItem item)
    {
        // Returns the list entry that now holds the items, or null when nothing was stored.
        if (item == null || item.count <= 0 || item.stringId.IsNullOrEmtpy())
        {
            return null;
        }

        // Boosters and car parts run GenerateIfRandom before their id and type are matched below.
        var booster = item as InventoryItemBooster;
        if (booster != null)
        {
            booster.GenerateIfRandom();
        }

        var carPart = item as InventoryItemCarPart;
        if (carPart != null)
        {
            carPart.GenerateIfRandom();
        }

        // currency goes to the wallet, not to the inventory
        if (item.type == InventoryItemType.Soft || item.type == InventoryItemType.Hard)
        {
            // Activate receives null here, and the item is not kept in the list.
            item.Activate(null);
            return null;
        }

        if (item.type == InventoryItemType.None)
        {
            Debug.LogWarning("[Inventory] Unknown item is not added: " + item.stringId);
            return null;
        }

        List<InventoryItem> current = items;
        // Matches on both id and type; a new item is stored as the caller's own instance, so later
        // changes to that object show in the inventory.
        InventoryItem existing = current.Find(i => i.stringId == item.stringId && i.type == item.type);
        if (existing != null)
        {
            existing.Add(item.count);
        }
        else
        {
            existing = item;
            current.Add(existing);
        }
        // Both a grown entry and a new one become unseen.
        existing.MarkAsNotSeen();

        SendAnalytics(item.stringId, item.type, item.count, true);
        return existing;
    }

    // Spending and removing
    // ---------------------------------------------------
    public bool Spend(string stringId, int count)
    {
        // GetItem matches id only and skips empty entries; a missing, non-positive or insufficient
        // request changes nothing and returns false.
        InventoryItem item = GetItem(stringId);
        if (item == null || count <= 0 || !item.IsEnough(count))
        {
            return false;
        }

        // An entry used up is taken out of the list, yet the events below still report it.
        if (item.RemoveAndGetIsOver(count))
        {
            items.Remove(item);
        }

        Save();
        SendAnalytics(stringId, item.type, count, false);

        InventoryItemChangedEvent.Call(item);
        InventoryChangedEvent.Call();
        return true;
    }

    public bool Spend(InventoryItem item, int count)
    {
        // nothing to spend (an upgrade that needs no parts): done
        return count <= 0 || item != null && Spend(item.stringId, count);
    }

    public bool SpendBooster(BoosterType boosterType, int count)
    {
        InventoryItemBooster booster = GetBooster(boosterType);
        return booster != null && Spend(booster, count);
    }

    public void Remove(InventoryItem item, bool instantly = true, bool fireRemovedCallbacks = true)
    {
        if (item == null)
        {
            return;
        }

        List<InventoryItem> current = items;
        InventoryItem existing = current.Find(i => i.stringId == item.stringId && i.type == item.type);
        if (existing == null)
        {
            return;
        }

        // The whole stack goes regardless of count; zeroing it shows anyone holding the same
        // object that it is gone.
        current.Remove(existing);
        existing.count = 0;

        if (instantly)
        {
            Save();
        }

        if (fireRemovedCallbacks)
        {
            InventoryItemChangedEvent.Call(existing);
            InventoryChangedEvent.Call();
        }
    }

    // Queries
    // ---------------------------------------------------
    public List<InventoryItem> Get(InventoryItemType type)
    {
        return FindAll(i => i.type == type);
    }

    public InventoryItem GetItem(string stringId)
    {
        if (stringId.IsNullOrEmtpy())
        {
            return null;
        }
        // First entry with a positive count and this id, whatever its type.
        return Find(i => i.stringId == stringId);
    }

    public int GetCount(string stringId)
    {
        InventoryItem item = GetItem(stringId);
        return item != null ? item.count : 0;
    }

    public InventoryItemCarPart GetCarPart(UpgradeName upgradeType, int upgradeLevel)
    {
        return Find(i =>
        {
            var carPart = i as InventoryItemCarPart;
            return carPart != null && carPart.upgradeType == upgradeType && carPart.upgradeLevel == upgradeLevel;
        }) as InventoryItemCarPart;
    }

    public InventoryItemBooster GetBooster(BoosterType boosterType)
    {
        return Find(i =>
        {
            var booster = i as InventoryItemBooster;
            return booster != null && booster.boosterType == boosterType;
        }) as InventoryItemBooster;
    }

    public InventoryItem Find(Predicate<InventoryItem> match)
    {
        // Entries with zero or negative count never match.
        return items.Find(i => i.count > 0 && match(i));
    }

    public List<InventoryItem> FindAll(Predicate<InventoryItem> match)
    {
        return items.FindAll(i => i.count > 0 && match(i));
    }

    public bool IsHaveOwnedCarDrawings()
    {
        return Find(i =>
        {
            var drawing = i as InventoryItemCarDrawing;
            // Drawings count only for cars that CarServiceManager reports as owned.
            return drawing != null && CarServiceManager.IsCarOwned(drawing.carId);
        }) != null;
    }

    public bool IsHavePartsWithLevel(int upgradeLevel)
    {
        return Find(i =>
        {
            var carPart = i as InventoryItemCarPart;
            return carPart != null && carPart.upgradeLevel == upgradeLevel;
        }) != null;
    }

    public List<InventoryItem> GetSorted()
    {
        List<InventoryItem> sorted = FindAll(i => true);
        sorted.Sort(CompareItems);
        return sorted;
    }

    private static int CompareItems(InventoryItem a, InventoryItem b)
    {
        // Listed types come first, in s_sortOrder order; then, for two car parts, the higher level
        // comes first; then ordinal id. Example: levels 5 and 2 put the level 5 part first.
        int result = GetSortIndex(a.type).CompareTo(GetSortIndex(b.type));
        if (result != 0)
        {
            return result;
        }

        var partA = a as InventoryItemCarPart;
        var partB = b as InventoryItemCarPart;
        if (partA != null && partB != null && partA.upgradeLevel != partB.upgradeLevel)
        {
            return partB.upgradeLevel.CompareTo(partA.upgradeLevel);
        }

        return string.CompareOrdinal(a.stringId, b.stringId);
    }

    private static int GetSortIndex(InventoryItemType type)
    {
        // Unlisted types get the array length, 5, so they follow all listed ones.
        int index = Array.IndexOf(s_sortOrder, type);
        return index >= 0 ? index : s_sortOrder.Length;
    }

    public void MarkAllAsSeens()
    {
        bool changed = false;
        foreach (InventoryItem item in items)
        {
            if (!item.seen)
            {
                item.MarkAsSeen();
                changed = true;
            }
        }

        // Saves only when some flag actually changed.
        if (changed)
        {
            Save();
        }
    }

    // World map
    // ---------------------------------------------------
    public void ProcessEnterWorldMap()
    {
        // Container states are updated before the starting container check.
        ContainerUtils.ActualizeContainerStates();

        InventorySaveData saveData = SaveDataProxy.GetSaveData<InventorySaveData>();
        if (saveData != null && !saveData.startingContainerReceived)
        {
            string startingContainer = GlobalParams.instance.gachaParams.startingContainer;
            if (ContainerUtils.FindContainerMetaMivatro(startingContainer) != null)
            {
                ContainerUtils.GenerateContainerToInventory(startingContainer);
            }
            // The flag is set even when the container meta is missing, so the grant is tried once
            // per save.
            saveData.SetStartingContainerReceived();
        }
    }

    private static void SendAnalytics(string stringId, InventoryItemType type, int count, bool added)
    {
        var analytics = DependencyInjector.Resolve<PelvaLixAnalyticsEventHandler>();
        // With no analytics handler resolved, no event is sent.
        if (analytics == null)
        {
            return;
        }

        if (added)
        {
            analytics.SendGachaInventoryAdd(stringId, count);
        }
        else if (type == InventoryItemType.Container)
        {
            analytics.SendGachaContainerUsed(stringId, count);
        }
        else
        {
            analytics.SendGachaInventoryRemove(stringId, count);
        }
    }
}
