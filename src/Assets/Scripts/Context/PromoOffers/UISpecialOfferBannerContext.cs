/*
 * Banner for a special store offer. Link shows the car or mechanic card matching the item, or goes
 * back if it is neither, and subscribes to the card's close event. A card close, a successful
 * purchase or deactivation each unsubscribe, and the first two also remove this context.
 */
using DB.Meta;
using UI.SmallComponents;
using UnityEngine;

public class UISpecialOfferBannerContext : BaseContext
{
	public ShopItemSpecialCard	carCard;
	public ShopItemSpecialCard	mechanicCard;
	private ShopItemSpecialCard	card;

	public AudioClip			showSoundFX;

	private StoreItemMetaMivatro	m_storeItem;

	public void Link(StoreItemMetaMivatro storeItem)
	{
		m_storeItem = storeItem;

		if (storeItem.IsSpecialOfferCar())
		{
			card = carCard;
			mechanicCard.SetActive(false);
		}
		else if (storeItem.IsSpecialOfferMechanic())
		{
			card = mechanicCard;
			carCard.SetActive(false);
		}
		
		// OnActivate clears card, so after activation it is still null here when the item is
		// neither kind.
		if (card == null)
		{
			Back();
			return;
		}

		card.SetActive(true);
		card.Init(storeItem, -1);
		card.Link(owner);
		card.AboutToCloseEvent += OnCardAboutToClose;

		SoundFxManager.PlayUI(showSoundFX);
	}

	void NotifyClose()
	{
		if (card != null)
		{
			card.AboutToCloseEvent -= OnCardAboutToClose;
		}
	}

	void OnCardAboutToClose()
	{
		NotifyClose();
		owner.UnsafeRemove(GetType());
	}

	public override void OnActivate()
	{
		base.OnActivate();		
		card = null;
	}

	public override void OnDeactivate()
	{
		NotifyClose();
		base.OnDeactivate();
	}

	public void OnClick()
	{
		ShopManager.Buy(m_storeItem, OnSuccesBuy);
	}

	void OnSuccesBuy(StoreItemMetaMivatro stoteItem)
	{
		OnCardAboutToClose();
	}
}
