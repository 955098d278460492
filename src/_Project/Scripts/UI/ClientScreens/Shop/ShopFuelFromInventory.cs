/*
 * Keeps one inventory card for restoring fuel in step with the player's inventory. Link stores the
 * owner, subscribes to the inventory's bulk and single-item change events and shows the current
 * fuel state; OnDisable drops both subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopFuelFromInventory : MonoBehaviour
{
    public InventoryItemCard restoreFuelFromInventoryCard;

    Inventory             m_inventory;
    ContextOwner          m_owner;

    public void Link(ContextOwner owner)
    {
        m_owner = owner;
        m_inventory = Inventory.instance;

        if (restoreFuelFromInventoryCard)
        {
            // Removing before adding keeps repeated Link calls from registering the handlers
            // twice.
            m_inventory.InventoryItemsChangedEvent -= OnInventoryItemsChanged;
            m_inventory.InventoryItemsChangedEvent += OnInventoryItemsChanged;

            m_inventory.InventoryItemChangedEvent -= CheckFuelItem;
            m_inventory.InventoryItemChangedEvent += CheckFuelItem;

            InventoryItem fuelItem = m_inventory.GetItem("fuel");
            CheckFuelItem(fuelItem);
        }
    }

    private void OnDisable()
    {
        if (restoreFuelFromInventoryCard)
        {
            // Reads the singleton again because Link may not have run; the check skips
            // unsubscribing when no inventory exists.
            m_inventory = Inventory.instance;
            if (m_inventory)
            {
                m_inventory.InventoryItemsChangedEvent -= OnInventoryItemsChanged;
                m_inventory.InventoryItemChangedEvent -= CheckFuelItem;
            }
        }
    }

    void OnInventoryItemsChanged(List<InventoryItem> inventoryItem)
    {
        CheckFuelItem(m_inventory.GetItem("fuel"));
    }

    void CheckFuelItem(InventoryItem fuelItem)
    {
        // Changes to items of another type leave the card as it is; a null item falls through and
        // hides it.
        if (fuelItem != null && fuelItem.type != DB.Enums.InventoryItemType.Fuel)
            return;

        UIUtils.SetActive(restoreFuelFromInventoryCard, false);

        if (fuelItem != null && fuelItem.type == DB.Enums.InventoryItemType.Fuel && restoreFuelFromInventoryCard)
        {
            restoreFuelFromInventoryCard.Set(fuelItem, m_owner);
            // Shown only for a fuel item with a positive count, so a count of 0 leaves the card
            // hidden.
            restoreFuelFromInventoryCard.gameObject.SetActive(fuelItem.count > 0);
        }
    }
}
