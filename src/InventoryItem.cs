/*
 * Represents one stack of an inventory item: an ID, a type, and a count that the count property
 * keeps at zero or above. The type is looked up from item metadata or set by a constructor.
 * Subclasses override the icon, name, description and Activate hooks, while the base class itself
 * credits MoneyManager for the soft and hard currencies. Add, Remove and Replace change the stack,
 * and IsOver or RemoveAndGetIsOver tell callers when it is used up.
 */
using DB.Enums;
using DB.Meta;
using DI;
using UnityEngine;

public class InventoryItem : IViewableItemBase
{
    public InventoryItemType type;
    public string stringId;
    public bool seen;
    /// <summary>
    /// Starts at 1, so an item made by a parameterless constructor counts as one unit.
    /// </summary>
    private int m_count = 1;

    private float m_gachaChance;

    // Constructors
    // ---------------------------------------------------
    public InventoryItem() 
    {
        // stringId is always null here, because object initializers run only after the
        // constructor. The subclass constructors call this implicitly and then overwrite type
        // themselves.
        type = InventoryUtils.GetItemType(stringId);
    }

    public InventoryItem(string stringId, int count)
    {
        this.stringId = stringId;
        this.count = count;
        this.type = InventoryUtils.GetItemType(stringId);
    }

    public InventoryItem(InventoryItemType itemType, int count)
    {
        this.type = itemType;
        this.count = count;
        // Only Soft and Hard get an ID here; for every other type stringId stays null.
        switch (this.type)
        {
            case InventoryItemType.Soft:
                stringId = "soft";
                break;

            case InventoryItemType.Hard:
                stringId = "hard";
                break;
        }
    }

    // Exposures
    // ---------------------------------------------------
    public int count
    {
        get => m_count;
        // Negative values clamp to zero, so count 3 minus 5 gives 0, not -2.
        set => m_count = Mathf.Max(0, value);
    }

    // Overrides
    // ---------------------------------------------------
    public override string ToString()
    {
        return string.Format("InventoryItem type: {0}:, id: {1}, count: {2}", type, stringId, count);
    }


    // Scripting API
    // ---------------------------------------------------
    public void SetGachaChance(float gachaChance)
    {
        // Caps the chance at 100, so 150 is stored as 100; values below zero are stored unchanged.
        m_gachaChance = Mathf.Min(100f, gachaChance);
    }

    public float GetGachaCance()
    {
        return m_gachaChance;
    }

    // Virtuals
    // ---------------------------------------------------
    public virtual Sprite GetIcon()
    {
        return InventoryItemIcons.GetSprite(stringId);
    }

    public virtual IViewableItemCard GetCard()
    {
        return null;
    }

    public virtual Sprite GetBackground()
    {
        return null;
    }

    public virtual string GetName()
    {
        return null;
    }

    public virtual string GetDescription()
    {
        return null;
    }

    /// <summary>
    /// Only the two currency types credit money; any other type does nothing unless a subclass
    /// overrides this.
    /// </summary>
    public virtual void Activate(ContextOwner owner)
    {
        switch (type)
        {
            case InventoryItemType.Soft:
                MoneyManager.instance.AddMoney(count);
                break;

            case InventoryItemType.Hard:
                MoneyManager.instance.AddGold(count);
                break;
        }
    }

    /// <summary>
    /// Copies only the three base fields, so fields declared by subclasses keep their old values. A
    /// null item leaves this unchanged.
    /// </summary>
    public virtual void Replace(InventoryItem item)
    {
        if (item != null)
        {
            this.stringId = item.stringId;
            this.type = item.type;
            this.count = item.count;
        }
    }

    public virtual void Add(int count)
    {
        this.count += count;
    }

    public virtual void Remove(int count)
    {
        this.count -= count;
    }

    public virtual bool IsOver()
    {
        return count <= 0;
    }

    public virtual bool RemoveAndGetIsOver(int count)
    {
        this.Remove(count);
        return this.IsOver();
    }

    public bool IsEnough(float targetCount)
    {
        return count >= targetCount;
    }

    public void SetSeenState(bool seen)
    {
        this.seen = seen;
    }

    public void MarkAsNotSeen()
    {
        this.SetSeenState(false);
    }

    public void MarkAsSeen()
    {
        this.SetSeenState(true);
    }

    public string GetLocalizedShortDescription(int count = -1)
    {
        // A negative argument, including the default -1, means the item's own count is shown.
        if (count < 0)
        {
            count = m_count;
        }

        string descriptionLocKey = string.Empty;
        switch (type)
        {
            case InventoryItemType.Booster:
                descriptionLocKey = "#ui_gacha_filter_boosters";
                break;
            case InventoryItemType.CarDrawing:
                descriptionLocKey = "#ui_gacha_filter_car_drawings";
                break;
            case InventoryItemType.CarPart:
                descriptionLocKey = "#ui_gacha_filter_car_parts";
                break;
            case InventoryItemType.Container:
                descriptionLocKey = "#ui_containers";
                break;
            case InventoryItemType.Fuel:
                descriptionLocKey = "#ui_gacha_filter_fuel";
                break;
        }
        // Types with no key above, such as Soft and Hard, give an empty string. For example, a
        // Fuel item with count 4 gives its upper-cased localized label followed by " x4".
        if (!descriptionLocKey.IsNullOrEmtpy())
        {
            return string.Format("{0} x{1}", LocDB.Get(descriptionLocKey).ToUpper(), count);
        }
        return string.Empty;
    }

    /// <summary>
    /// A single shared instance: GenerateFallbackItems hands out this same object, so changing its
    /// count changes it for every holder.
    /// </summary>
    public static readonly InventoryItem Fallback = new InventoryItem(InventoryItemType.Soft, 1250);
}
