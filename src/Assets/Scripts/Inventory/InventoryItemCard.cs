/*
 * Displays one inventory item as a UI card. Set accepts a viewable item, ignores anything that is
 * not an InventoryItem, and stores the item with its context owner. It then fills the icon,
 * background and count, and picks per-type name and description strings. An unrecognised or
 * mistyped item is logged as an error but is still displayed. UpdateState turns those stored
 * values into badge text and visibility, so it has to run after Set; it also runs again after
 * OnClick activates the item. Subclasses can override the setters and the state refresh.
 */
using Custom;
using DB;
using DB.Enums;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;
using UI;
using UI.Context;
using UI.CustomModules;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItemCard : MonoBehaviour, IViewableItemCard
{
    public Image backImage;
    public Image icon;

    [Header("Item Info")]
    public bool hideCountLessThan2;
    public TextBadge countBadge;
    public TextBadge nameBadge;
    public TextBadge descriptionBadge;
    public TextBadge description2Badge;
    public TextBadge dropChanceBadge;

    [Header("Custom")]
    [HideInInspector]
    public InventoryItemType type;
    public GameObject notifier;

    protected int m_count;
    protected InventoryItem m_item;
    protected ContextOwner m_owner;
    bool m_showCount = true;

    [Header("Car Drawings")]
    public GameObject collectedNotifier;
    /// <summary>
    /// Assigned only for car drawings, and read by UpdateState only for that type, to look up the
    /// drawing maximum and the collected flag.
    /// </summary>
    int m_carId;

    [Header("Car Part")]
    public UpgradeLevelBadge upgradeLevelBadge;
    
    [Header("Container")]
    public bool showContainerName;

    /// <summary>
    /// Computed by Set and shown by UpdateState; a null or empty value hides the name badge.
    /// </summary>
    string m_nameString;
    string m_descriptionString;

    public int count { get { return m_count; } }
    public InventoryItem inventoryItem { get { return m_item; } }

    public Transform GetTransform() { return transform; }

    public virtual void Release() { }

    /// <summary>
    /// Passes a null owner, so a later OnClick activates the item with no owner.
    /// </summary>
    public virtual void Set(InventoryItem item) { Set(item, null); }

    /// <summary>
    /// An item with a count of zero is never reported as filtered, whatever the filter type.
    /// </summary>
    public bool IsFiltered(InventoryFilterType filterType) {
        return inventoryItem.count > 0 && InventoryUtils.IsFiltered(inventoryItem, filterType);
    }

    public virtual void Set(IViewableItemBase viewableItem, ContextOwner owner) {
        // On a non-InventoryItem the method returns early, and the card keeps whatever it showed
        // before.
        var item = viewableItem as InventoryItem;

        if (item == null) {
            return;
        }

        // Main info.
        m_owner = owner;
        m_item = item;
        type = m_item.type;

        // The notifier stays visible until the item is marked as seen.
        UIUtils.SetActive(notifier, !m_item.seen);
        SetImage(m_item.GetIcon());
        SetCount(m_item.count);
        SetBackground(m_item.GetBackground());

        m_nameString = m_item.GetName();
        // The generic description is fetched only when a description badge exists; the type
        // branches below may still overwrite it.
        m_descriptionString = descriptionBadge != null ? item.GetDescription() : null;

        // This becomes true only when the type is handled below and, for types backed by a
        // subclass, the cast succeeds. For example, a CarPart-typed item that is not an
        // InventoryItemCarPart is logged as invalid.
        bool isValid = false;

        // Products.
        switch (item.type) {
            // Drawings.
            case InventoryItemType.CarDrawing:
                var drawing = item as InventoryItemCarDrawing;

                if (drawing != null) {
                    isValid = true;
                    m_carId = drawing.carId;
                    m_descriptionString = LocDB.Get("#ui_car_drawing_description");
                }

                break;

            // Parts.
            case InventoryItemType.CarPart:
                var carPart = item as InventoryItemCarPart;

                if (carPart != null) {
                    isValid = true;

                    if (upgradeLevelBadge != null) {
                        upgradeLevelBadge.Set(carPart.upgradeLevel);
                    }

                    // Car parts show no name, and their upgrade level badge is shown instead.
                    m_nameString = null;
                    m_descriptionString = LocDB.Get("#ui_car_parts_description");
                }

                break;

            // Potions.
            case InventoryItemType.Booster:
                var booster = item as InventoryItemBooster;

                if (booster != null) {
                    isValid = true;
                }

                break;

            case InventoryItemType.Container:
                var container = item as InventoryItemContainer;
                if (container != null)
                {
                    isValid = true;
                    // A container's name is kept only when showContainerName is set on the card.
                    m_nameString = showContainerName ? m_item.GetName() : null;
                }
                break;

            // Fuel.
            case InventoryItemType.Fuel:
                // Fuel, Soft and Hard items need no cast, so any item with these types is
                // accepted.
                isValid = true;
                m_nameString = null;
                break;

            case InventoryItemType.Soft:
            case InventoryItemType.Hard:
                isValid = true;
                break;
        }

        // Invalid items are still rendered; the only effect here is the error log.
        if (!isValid) {
            LogErrorItem(item);
        }

        UpdateState();
    }

    void LogErrorItem(InventoryItem item) {
        Debug.LogErrorFormat("[Inventory] Invalid inventory item: {0} with type: {1}", item.stringId, item.type);
    }

    public virtual void SetImage(Sprite sprite) {
        if (icon != null) {
            icon.sprite = sprite;
        }
    }

    public virtual void SetBackground(Sprite sprite) {
        if (backImage != null) {
            backImage.sprite = sprite;
        }
    }

    public virtual void SetCount(int value) {
        m_count = value;
    }

    /// <summary>
    /// Hides every optional badge first, then re-enables the badges for the current type, so state
    /// left over from a previously shown item does not linger.
    /// </summary>
    public virtual void UpdateState() {
        // Specific actions for item types.
        UIUtils.SetActive(collectedNotifier, false);

        // Default to hide description badges.
        UIUtils.SetActive(descriptionBadge, false);
        UIUtils.SetActive(description2Badge, false);
        UIUtils.SetActive(dropChanceBadge, false);

        // Base strings.
        string countString = m_count.ToString();

        UIUtils.SetActive(upgradeLevelBadge, type == InventoryItemType.CarPart);

        // Option depending on type.
        switch (type) {
            case InventoryItemType.CarDrawing:
                countString = string.Format("{0}/{1}", m_count, CarDrawingsAndPartsUtils.GetDrawingsMaxCount(m_carId));
                UIUtils.SetActive(collectedNotifier, CarDrawingsAndPartsUtils.IsCollected(m_carId));
                break;

            case InventoryItemType.CarPart:
                if (description2Badge != null) {
                    // Car parts always show the fixed text "1-5" in the second description badge.
                    description2Badge.Set("1-5", true);
                }

                break;
        }

        if (countBadge != null) {
            countBadge.Set(countString);

            // The text is set first and then hidden, for example a count of 1 with the flag set
            // leaves the badge hidden.
            if (m_count < 2 && hideCountLessThan2) {
                countBadge.SetActive(false);
            }
        }

        if (nameBadge != null) {
            nameBadge.Set(m_nameString);
            nameBadge.SetActive(!m_nameString.IsNullOrEmtpy());
        }

        if (descriptionBadge != null) {
            descriptionBadge.Set(m_descriptionString);
            descriptionBadge.SetActive(!m_descriptionString.IsNullOrEmtpy());
        }
    }

    /// <summary>
    /// Only writes the text, for example 25 gives "25%"; UpdateState always hides this badge, so
    /// showing it is left to the caller.
    /// </summary>
    public virtual void SetDropChance(int percent) {
        if (dropChanceBadge != null) {
            dropChanceBadge.Set(string.Format("{0}%", percent));
        }
    }

    /// <summary>
    /// Records the flag and toggles the badge directly, so countBadge must be assigned before this
    /// is called.
    /// </summary>
    public void SetCountActive(bool value) {
        m_showCount = value;
        countBadge.SetActive(m_showCount);
    }

    /// <summary>
    /// Activates the item with the owner stored by Set and then redraws. UpdateState uses m_count,
    /// which only SetCount changes; it is not re-read from the item here.
    /// </summary>
    public virtual void OnClick() {
        if (m_item != null) {
            m_item.Activate(m_owner);
            UpdateState();
        }
    }

    /// <summary>
    /// Requires the icon field to be assigned.
    /// </summary>
    public virtual Transform GetMainView() {
        return icon.transform;
    }

    public virtual Transform GetCaption() {
        return null;
    }

    public virtual string GetStringId()
    {
        // Returns null until Set has stored an item.
        return m_item != null ? m_item.stringId : null;
    }
}
