/*
 * Collects rolled items together with their container type and a source name for logs. Every add
 * goes through CombineSameItems, which merges entries of the same type and string id by summing
 * counts and chances and keeping seen if either was seen. SetItems keeps the caller's list itself
 * and merges inside it.
 */
using System.Collections.Generic;
using DB.Enums;
using UnityEngine;

public class GeneratedLoot
{
    public ContainerType type;
    public string sourceName = "unknown";

    private List<InventoryItem> m_items = new List<InventoryItem>();

    public int Count
    {
        get
        {
            return m_items.Count;
        }
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public void SetItems(List<InventoryItem> items)
    {
        m_items = items;
        CombineSameItems();
    }
    public void AddItems(List<InventoryItem> items)
    {
        m_items.AddRange(items);
        CombineSameItems();
    }

    public void AddItems(GeneratedLoot otherLoot)
    {
        m_items.AddRange(otherLoot.GetItems());
        CombineSameItems();
    }

    public List<InventoryItem> GetItems()
    {
        return m_items;
    }

    private void CombineSameItems()
    {
        CombineSameItems(m_items);
    }

    public static void CombineSameItems(List<InventoryItem> items)
    {
        for (int i = 0; i < items.Count; i++)
        {
            var item1 = items[i];

            for (int j = i + 1; j < items.Count; j++)
            {
                var item2 = items[j];

                // After the merge, j is stepped back so the item that shifted into slot j is
                // checked too; item1 keeps absorbing later duplicates.
                if (IsSameItems(item1, item2))
                {
                    item1.count += item2.count;
                    item1.SetGachaChance(item1.GetGachaCance() + item2.GetGachaCance());
                    item1.seen = item1.seen || item2.seen;

                    items.RemoveAt(j--);
                }
            }
        }
    }

    private static bool IsSameItems(InventoryItem item1, InventoryItem item2)
    {
        return item1.type == item2.type
            && item1.stringId == item2.stringId;
    }

    public void AddItem(InventoryItem item)
    {
        m_items.Add(item);
        CombineSameItems();
    }

    /// <summary>
    /// Removing items needs no re-merge, since removal cannot create duplicates.
    /// </summary>
    public void RemoveAll(System.Predicate<InventoryItem> match)
    {
        m_items.RemoveAll(match);
    }

    public bool IsEmpty()
    {
        return m_items.Count == 0;
    }

    public override string ToString()
    {
        if (IsEmpty())
        {
            return "[Gacha-Loot] " + type + " is Empty";
        }

        string result = "[Gacha-Loot] " + type + ": ";
        // Item details are listed only for a real container type; loot of type None prints just
        // the header.
        if (type != ContainerType.None)
        {
            foreach (var item in m_items)
            {
                result += string.Format("{0} - {1} = {2}, ", item.type, item.stringId, item.count);
            }
        }

        return result;
    }
}
