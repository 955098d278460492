/*
 * Shows the player's inventory in an ItemsViewer while this context is active and keeps the viewer
 * in step through three inventory events. Awake resolves the Inventory once. OnActivate subscribes
 * to the events and links the viewer to a sorted snapshot. OnDeactivate marks every item as seen,
 * unsubscribes and clears the viewer.
 */
using UnityEngine;

public class UIInventoryContext : BaseContext
{
	public ItemsViewer itemsViewer;

	private Inventory m_inventory;

	private Utils.UI.TemplatePool<InventoryItemCard> m_defaultPool;

	public override UI.Context.ContextPreferredOrder preferredDisplayOrder
	{
		get
		{
			return UI.Context.ContextPreferredOrder.Default;
		}
	}

	public override BackButtonDisplayMode backButtonDisplayMode
	{
		get
		{
			return BackButtonDisplayMode.Show;
		}
	}

	public override bool shouldPauseMainRender
	{
		get
		{
			return true;
		}
	}

	private void Awake()
	{
		// OnActivate uses this reference without a null check, so Awake must have run before the
		// first activation.
		m_inventory = DI.DependencyInjector.Resolve<Inventory>();
	}

	public override void OnActivate()
	{
		base.OnActivate();
		// Each subscription here is removed in OnDeactivate, so an inactive context receives no
		// inventory updates.
		m_inventory.InventoryItemsChangedEvent += InventoryItemsChangedEvent;
		m_inventory.InventoryItemChangedEvent += OnInventoryItemChanged;
		m_inventory.InventoryClearedEvent += OnInventoryCleared;
		itemsViewer.Link(owner, m_inventory.GetSorted());
	}

	public override void OnDeactivate()
	{
		base.OnDeactivate();
		if (m_inventory != null)
		{
			m_inventory.MarkAllAsSeens();
			m_inventory.InventoryItemsChangedEvent -= InventoryItemsChangedEvent;
			m_inventory.InventoryItemChangedEvent -= OnInventoryItemChanged;
			m_inventory.InventoryClearedEvent -= OnInventoryCleared;
		}
		itemsViewer.Clear();
	}

	private void InventoryItemsChangedEvent(System.Collections.Generic.List<InventoryItem> inventoryItems)
	{
		// The handler ignores the passed list and refills from GetSorted, so the viewer keeps the
		// inventory's sorted order.
		itemsViewer.Fill(m_inventory.GetSorted());
	}

	private void OnInventoryItemChanged(InventoryItem inventoryItem)
	{
		itemsViewer.ChangeItem(inventoryItem);
	}

	private void OnInventoryCleared()
	{
		itemsViewer.Clear();
	}
}
