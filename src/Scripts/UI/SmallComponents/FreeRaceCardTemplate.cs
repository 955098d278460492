/*
 * Shows a free-race card that either opens its race or, while the race is locked, offers to unlock
 * it. UpdateState reads the lock from the race info and switches between the cost panel and the
 * progress bar. Crystal costs are paid as a store purchase, looked up by item type and
 * storeItemId. Other cost types are paid from the money manager after a confirmation dialog, and
 * the race is then purchased.
 */
using DB.Meta;
using UI.SmallComponents;
using Assets.Scripts.UI.Wrappers;
using Custom;
using Notifications.Queue;
using UnityEngine;
using UnityEngine.UI;
using DI;
using DynamicModels;
using Lean.Pool;
using UI.Helpers.Wrappers;

public class FreeCampaignCardTemplate : MonoBehaviour
{
	public FreeRaceCardPanel cardPanel;
	public UICost lockedCostPanel;

	protected ContextOwner m_owner;
	private bool m_locked;

	private IRaceMetaWrapper m_raceMetaWrapper;

	private FreeRaceInfo m_raceInfo;

	private CostType m_costType;
	private int m_costValue;
	private StoreItemMetaMivatro m_storeItem;

	public void Link(ContextOwner owner, FreeRaceInfo raceInfo)
	{
		m_owner = owner;
		m_raceInfo = raceInfo;
		m_raceMetaWrapper = new FreeRaceMetaWrapper(m_raceInfo);

		cardPanel.Set(m_raceInfo);

		// Link must run before OnClick, because the wrapper and the race info are created here.
		UpdateState();
	}

	private void UpdateState()
	{
		cardPanel.UpdateState();
		
		// The cost fields are only refreshed while the race is locked, and OnClick only reads them
		// in that case.
		m_locked = m_raceInfo.IsLocked();
		lockedCostPanel.SetActive(m_locked);
		cardPanel.progress.SetActive(!m_locked);
		cardPanel.secondCoverImage.SetLocked(m_locked);

		if (m_locked)
		{
			m_costType = m_raceInfo.raceMeta.costType;
			m_costValue = m_raceInfo.raceMeta.costValue;

			string storeItemId = m_raceInfo.raceMeta.storeItemId;
			lockedCostPanel.Set(m_costType, m_costValue, storeItemId);
			if (m_costType == CostType.Crystals)
			{
				// Matches the store item by both item type FreeRaceStages and the race's
				// storeItemId.
				m_storeItem = DependencyInjector.Resolve<DB.BaseModel>().QueryAll<StoreItemMetaMivatro>()
					.Find(target => target.itemType == StoreItemType.FreeRaceStages && target.storeItemId == storeItemId);
			}
		}
	}

	public void OnClick()
	{
		if (!m_locked)
		{
			m_raceMetaWrapper.Select();
			return;
		}

		if (m_costType == CostType.Crystals)
		{
			ShopManager.Buy(m_storeItem, OnBuySuccess, null, true);
			return;
		}

		// The dialog is attached to the owner that is current at click time, not to the owner
		// stored by Link.
		var owner = GameNotifyManager.instance.CurrentContextOwner();
		UIModalBuyForCashContext.Show(m_costType, m_costValue, owner, "#ui_free_race_buy_title", "#ui_free_race_buy_message", "#ui_ok", "#ui_cancel", () => OnDialogBuyClick(owner), null);
	}

	private void OnBuySuccess(StoreItemMetaMivatro storeItem)
	{
		// Refreshes the card after a crystal purchase so that an unlocked race hides its cost
		// panel.
		if (m_storeItem != null)
			UpdateState();
	}
	
	private void OnDialogBuyClick(ContextOwner owner)
	{
		// Sub reports whether the deduction succeeded, and the race is purchased only in that
		// case.
		bool success = MoneyManager.instance.Sub(m_costType, m_costValue);
		if (success)
		{
			FreeRaceManager.Purchase(m_raceInfo);
			UpdateState();
		}
		else
		{
			// Any cost type other than Soft opens the Hard currency shop.
			StoreItemType type = (m_costType == CostType.Soft) ? StoreItemType.Soft : StoreItemType.Hard;
			UIShopContext.Show(owner, type);
		}
	}
}
