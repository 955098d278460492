/*
 * Context that opens containers of one type with an animation; it stays always on top, does not
 * pause the main render and blocks going back. LinkAndOpen binds the container meta and inventory
 * item and shows the waiting panel. BeginOpen spends one container or the whole stack, generates
 * loot and hands it to the animator, whose opening and opened events swap the panels and refresh
 * the buttons. The next button either reopens the same type or offers a purchase.
 */
using DB;
using DB.Enums;
using DB.Meta;
using GlobalServices;
using UI;
using UI.Context;
using UnityEngine;
using UnityEngine.UI;

public class UIContainerOpeningContext : BaseContext
{
	public LocalizedTextMeshPro containerNameText;
	public ContainerReceivingAnimator containerAnimator;
	public TextBadge openAllBadge;
	public TextBadge nextButton;
	public GameObject waitingPanel;
	public GameObject openedPanel;

	private ContainerMetaMivatro m_containerMeta;
	private ContextOwner m_owner;
	private GeneratedLoot m_generatedLoot;
	private InventoryItemContainer m_containerInventoryItem;
	private ContainerType m_containerType;
	private bool m_openAll;

	#region Callbacks
	public override ContextPreferredOrder preferredDisplayOrder { get { return ContextPreferredOrder.AlwaysOnTop; } }
	public override bool shouldPauseMainRender { get { return false; } }
	public override bool IsBlockingGoingBack( bool isPhysicalKey ) { return true; }

	private void Awake()
	{
		// Falls back to an animator in the children when none is assigned.
		containerAnimator = containerAnimator ?? GetComponentInChildren<ContainerReceivingAnimator>();
	}

	public override void OnActivate()
	{
		base.OnActivate();

		if ( containerAnimator != null )
		{
			// Handlers are added here and removed in OnDeactivate, so reactivation does not
			// register them twice.
			containerAnimator.ContainerOpeningEvent += ContainerOpening;
			containerAnimator.ContainerOpenedEvent += ContainerOpened;
			containerAnimator.gameObject.SetActive( true );
		}
	}
	
	public override void OnDeactivate()
	{
		base.OnDeactivate();

		if ( containerAnimator != null )
		{
			containerAnimator.ContainerOpeningEvent -= ContainerOpening;
			containerAnimator.ContainerOpenedEvent -= ContainerOpened;
		}
	}

	private void ContainerOpening()
	{
		UIUtils.SetActive( waitingPanel , false );
		openAllBadge.SetActive( false );
	}

	private void ContainerOpened()
	{
		UIUtils.SetActive( openedPanel , true );
		UpdateButtons();
	}

	#endregion 

	public void LinkAndOpen( ContextOwner owner , ContainerMetaMivatro containerMeta , bool openAll = false )
	{
		// m_openAll is reset from the argument, so an earlier open-all does not carry over.
		m_openAll = openAll;

		m_owner = owner;
		m_containerMeta = containerMeta;
		m_containerType = m_containerMeta.type;
		m_containerInventoryItem = Inventory.instance.GetItem( m_containerMeta.stringId ) as InventoryItemContainer;

		containerNameText.SetTag( ContainerUtils.GetNameTag( m_containerType ) );
		containerAnimator.Link( m_containerType );

		UIUtils.SetActive( waitingPanel , true );
		UIUtils.SetActive( openedPanel , false );

		UpdateButtons();
	}

	private void UpdateButtons()
	{
		// The item is looked up again on each refresh, so the buttons follow the inventory after a
		// spend.
		m_containerInventoryItem = Inventory.instance.GetItem( m_containerMeta.stringId ) as InventoryItemContainer;
		if ( m_containerInventoryItem != null )
		{
			nextButton.Set( LocDB.Get( "#ui_open_next_container" ) , false );
			UIUtils.SetActive( nextButton , true );
		}
		else
		{
			nextButton.Set( LocDB.Get( "#ui_buy_container" ) , false );
			UIUtils.SetActive( nextButton , IsCanBuyMore() );
		}

		if ( openAllBadge != null )
		{
			// With 3 containers the badge reads the localized open-all text followed by 3; with
			// one or none it is hidden.
			int containersCount = ( m_containerInventoryItem == null ) ? 0 : m_containerInventoryItem.count;
			if ( containersCount > 1 )
			{
				openAllBadge.Set( string.Format( "{0} {1}" , LocDB.Get( "#ui_open_all_containers" ) , containersCount ) , false );
			}
			else
			{
				openAllBadge.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Buying is offered only when the meta and the store item for this type both exist and the
	/// store item costs gold.
	/// </summary>
	private bool IsCanBuyMore()
	{
		var meta = ContainerUtils.FindContainerMetaMivatro( InventoryIDs.GetContainerStringId( m_containerType ) );
		if ( meta != null )
		{
			var storeItem = ContainerUtils.FindStoreItem( meta );
			if ( storeItem != null )
			{
				return storeItem.costType == CostType.Gold;
			}
		}
		return false;
	}

	private void BeginOpen( bool withAnimation )
	{
		string containerId = m_containerMeta.stringId;
		// Spends the whole stack when opening all, otherwise one container; a failed spend closes
		// the context with no loot.
		int containerCount = m_openAll ? m_containerInventoryItem.count : 1;
		m_generatedLoot = null;

		if ( Inventory.instance.Spend(containerId, containerCount))
		{
			m_generatedLoot = ContainerUtils.Generate( containerId , containerCount );
			containerAnimator.BeginOpen( m_generatedLoot );
			if ( !withAnimation )
			{
				containerAnimator.ForceShowAll( );
			}
		}
		else
		{
			CloseButton( );
		}
	}

    public void BeginOpenButton()
    {
		BeginOpen( true );
	}

	/// <summary>
	/// Checks the item cached by the last UpdateButtons. If it is present, the same type is
	/// relinked for a single open; otherwise the containers menu is focused on this type and the
	/// context closes.
	/// </summary>
	public void OpenNextButton()
	{
		if ( m_containerInventoryItem != null )
		{
			LinkAndOpen( owner , m_containerMeta ,false );
		}
		else
		{
			var menu = m_owner.Get<UIContainersMenuContext>();
			if ( menu != null )
			{
				menu.SetAsCurrentOpened( m_containerType );
			}

			CloseButton();
		}
	}

	public void CloseButton()
	{
		m_owner.UnsafeRemove<UIContainerOpeningContext>();
	}

	public void OpenAllContainers()
	{
		m_openAll = true;
		BeginOpen( false );
	}

	public void SilentOpenAllContainers()
	{
		// Opens everything straight into the inventory, then the next-button logic decides whether
		// to reopen or close.
		ContainerUtils.SilentOpenAllContainerToInventory();
		OpenNextButton();
	}
}
