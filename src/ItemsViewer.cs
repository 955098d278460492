/*
 * A Unity component that shows a list of viewable items as cards under a container transform. Link
 * or Fill stores the list and prepares a pool of cards copied from a template, then rebuilds every
 * card. Old cards are released, each item gets its own card or a pooled one, and the current
 * filter decides which cards stay visible. ChangeItem updates one card's count in place. Disabling
 * the component releases the cards unless dontClearOnDisable is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DB;
using DB.Enums;
using DB.Meta;
using DI;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;
using Utils.UI;

public class ItemsViewer : MonoBehaviour
{
    [Header("Base")] public Transform container;
    public bool hideIfEmpty;
    public bool dontClearOnDisable;

    [Header("Card Template")] public InventoryItemCard itemTemplate;

    private TemplatePool<InventoryItemCard> m_pool;
    private List<IViewableItemBase> m_inventoryItems;
    /// <summary>
    /// Holds the cards now shown, in the same order as the items they were built from.
    /// </summary>
    protected readonly List<IViewableItemCard> m_items = new List<IViewableItemCard>();
    /// <summary>
    /// Starts at the enum's default value and survives refills, so each Fill reapplies the last
    /// filter.
    /// </summary>
    private InventoryFilterType m_filterType;
    private ContextOwner m_owner;

    // Propeties
    // ---------------------------------------------------
    public ReadOnlyCollection<IViewableItemCard> items => m_items.AsReadOnly();

    // Protected implementation
    // ---------------------------------------------------
    protected virtual void Init()
    {
        if (itemTemplate == null)
        {
            Debug.LogError("[Gacha] ItemsViewer: null template for " + name);
        }

        // The pool is created once and reused by later Init calls.
        m_pool = m_pool ?? new TemplatePool<InventoryItemCard>(itemTemplate);

        // Hides any card already placed under the container, such as the template itself.
        foreach (Transform child in this.container)
        {
            if (child.GetComponent<InventoryItemCard>() != null)
            {
                child.SetActive(false);
            }
        }
    }

    private static List<IViewableItemBase> Convert(List<InventoryItem> inventoryItems)
    {
        if (inventoryItems.IsNullOrEmtpy())
        {
            return new List<IViewableItemBase>();
        }

        return inventoryItems.ConvertAll(x => x as IViewableItemBase);
    }

    public virtual void Link(ContextOwner owner, List<InventoryItem> inventoryItems)
    {
        Link(owner, Convert(inventoryItems));
    }

    public virtual void Link(ContextOwner owner, List<IViewableItemBase> inventoryItems)
    {
        // The owner is stored before filling because AddItem passes it to every card.
        m_owner = owner;
        Fill(inventoryItems);
    }

    public virtual void SetCountsActive(bool value)
    {
        foreach (IViewableItemCard card in m_items)
        {
            if (card != null)
            {
                card.SetCountActive(value);
            }
        }
    }

    public virtual void Fill(List<InventoryItem> inventoryItems)
    {
        Fill(Convert(inventoryItems));
    }

    public void FillByGachaChances(List<InventoryItem> inventoryItems, bool showCount = true)
    {
        // Pairs cards and items by index, so inventoryItems must follow the card order and be at
        // least as long. A chance of 37.6 shows as 38.
        for (int i = 0; i < m_items.Count; i++)
        {
            IViewableItemCard card = m_items[i];
            card.SetDropChance(Mathf.RoundToInt(inventoryItems[i].GetGachaCance()));
            card.SetCountActive(showCount);
        }
    }

    public virtual void Fill(List<IViewableItemBase> inventoryItems)
    {
        m_inventoryItems = inventoryItems;

        Init();
        Fill();
    }

    protected virtual void OnDisable()
    {
        if (!dontClearOnDisable)
        {
            Clear();
        }
    }

    protected virtual void Fill()
    {
        Profiler.BeginSample("ItemsViewer.Fill");

        // Clearing first returns the previous cards to the pool before new ones are taken.
        Clear();
        container.SetActive(true);

        if (m_inventoryItems != null)
        {
            foreach (IViewableItemBase item in m_inventoryItems)
            {
                AddItem(item);
            }

            ApplyCurrentFilter();
        }

        if (hideIfEmpty)
        {
            // With hideIfEmpty set, the container stays hidden when no card was created.
            container.SetActive(m_items.Count > 0);
        }

        Profiler.EndSample();
    }

    protected virtual IViewableItemCard GetItem(IViewableItemBase item)
    {
        // An item that supplies its own card uses it; otherwise a pooled template copy is taken.
        return item.GetCard() ?? m_pool.Get();
    }

    protected virtual void AddItem(IViewableItemBase item)
    {
        var card = GetItem(item);
        if (card == null)
        {
            return;
        }

        card.Set(item, m_owner);

        Transform transform = card.GetTransform();
        transform.SetParent(container);
        // Resets local z and scale after reparenting, because SetParent keeps the card's world
        // position and scale by default.
        transform.SetLocalZ(0);
        transform.localScale = Vector3.one;
        m_items.Add(card);
    }

    protected virtual void ReleaseItem(IViewableItemCard item)
    {
        if (item != null)
        {
            item.Release();
        }

        // Only template cards go back to the pool; cards supplied by items are only released.
        var card = item as InventoryItemCard;
        if (card != null)
        {
            m_pool.Release(card);
        }
    }

    public void Clear()
    {
        m_items.ForEach(ReleaseItem);
        m_items.Clear();
    }

    public void ChangeItem(InventoryItem inventoryItem)
    {
        if (inventoryItem == null)
        {
            return;
        }

        int newCount = inventoryItem.count;

        IViewableItemCard itemCard =
            m_items.Find(target => target.GetStringId() == inventoryItem.stringId);

        // An item with no card and a positive count triggers a full rebuild from the stored list.
        // With a count of zero or less there is nothing to remove.
        if (itemCard == null)
        {
            if (newCount > 0)
            {
                Fill();
            }
            return;
        }

        itemCard.SetCount(newCount);

        // A card whose count reaches zero is released and removed without rebuilding the other
        // cards.
        if (newCount <= 0)
        {
            ReleaseItem(itemCard);
            m_items.Remove(itemCard);
        }
    }

    private void ApplyCurrentFilter()
    {
        ApplyFilter(m_filterType);
    }

    public void ApplyFilter(InventoryFilterType filterType)
    {
        m_filterType = filterType;

        if (m_items != null)
        {
            foreach (IViewableItemCard item in m_items)
            {
                item.GetTransform().SetActive(item.IsFiltered(m_filterType));
            }
        }

        // Rebuilds the layout at once so it reflects the cards just shown or hidden. container
        // must be a RectTransform, or the cast throws.
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform) container);
    }
}
