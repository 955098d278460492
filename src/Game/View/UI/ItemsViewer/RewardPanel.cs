/*
 * Builds lists of reward cards for level-up, rank-up, chapter and story rewards and hands each
 * list to ItemsViewer.Fill. The currency, experience and VIP cards are single referenced views
 * that are re-initialised on each call, so each appears at most once per list. Car cards come from
 * a TemplatePool of carRewardCard that is created on first use. Inventory items from the drop are
 * appended after the cards as viewable items themselves.
 */
using DB.Meta;
using DB.Meta.SmallSerializables;
using System.Collections.Generic;
using UnityEngine;
using Utils.UI;

public class RewardPanel : MonoBehaviour
{
	[Header("Templates")]
	public CarRewardItemView carRewardCard;
	public CurrencyRewardItemView currencyRewardCard;
	public SimpleRewardItemView vipRewardCard;
	public SimpleRewardItemView experienceRewardCard;
	
	public ItemsViewer itemsViewer;

	private TemplatePool<CarRewardItemView> m_carItemTemplates;
	
	public void Release()
	{
		itemsViewer.Clear();
	}
	
	public void LinkLevelUpReward(ContextOwner owner, int level, DropReward drop, List<InventoryItem> generatedItems)
	{
		List<IViewableItemBase> items = new List<IViewableItemBase>();
		
		// For level-up and rank-up, the currency card is added unconditionally, unlike in the
		// chapter and story lists.
		currencyRewardCard.Init(drop);
		items.Add(currencyRewardCard);
		
		// Cars that become available at this level; non-positive ids are skipped.
		List<int> newCarIds = CarServiceManager.GetAvailableCarIds(level, true);
		foreach (var id in newCarIds)
		{
			if (id > 0)
			{
				items.Add(MakeCarItem(id));
			}
		}
		
		if (!generatedItems.IsNullOrEmtpy())
		{
			generatedItems.ForEach(target => items.Add(target));
		}
		
		itemsViewer.Fill(items);
	}
	
	public void LinkRankUpReward(ContextOwner owner, DropReward drop, List<InventoryItem> generatedItems)
	{
		List<IViewableItemBase> items = new List<IViewableItemBase>();
		
		currencyRewardCard.Init(drop);
		items.Add(currencyRewardCard);
		
		if (!generatedItems.IsNullOrEmtpy())
		{
			generatedItems.ForEach(target => items.Add(target));
		}
		
		itemsViewer.Fill(items);
	}

	public void LinkChapterReward(ChapterRewardMeta chapterReward, PlayerCarMetaMivatro carReward)
	{
		List<IViewableItemBase> items = new List<IViewableItemBase>(4);
		
		if (chapterReward.gold > 0 || chapterReward.money > 0)
		{
			currencyRewardCard.Init(chapterReward.dropReward);
			items.Add(currencyRewardCard);
		}

		if (chapterReward.experience > 0)
		{
			experienceRewardCard.Init(chapterReward.experience);
			items.Add(experienceRewardCard);
		}

		// The VIP score is looked up by chapter id rather than read from chapterReward.
		int vipScore = VIPService.GetVIPScoreForChapterComplete(chapterReward.chapterId);

		if (vipScore > 0)
		{
			vipRewardCard.Init(vipScore);
			items.Add(vipRewardCard);
		}
		
		if (carReward != null)
		{
			items.Add(MakeCarItem(carReward.id));
		}

		// Drop items are converted only when present and are appended last, after any car card.
		if (chapterReward.dropReward != null && !chapterReward.dropReward.dropItems.isEmpty)
		{
			List<InventoryItem> generatedItems = chapterReward.dropReward.GetInventoryItems(false);

			foreach (InventoryItem item in generatedItems)
			{
				items.Add(item);
			}
		}
		
		itemsViewer.Fill(items);
	}
	
	public void LinkGameStoryReward(GameStoryReward reward)
	{
		List<IViewableItemBase> items = new List<IViewableItemBase>();

		if (reward.hard > 0 || reward.soft > 0)
		{
			currencyRewardCard.Init(reward);
			items.Add(currencyRewardCard);
		}

		if (reward.experience > 0)
		{
			experienceRewardCard.Init(reward.experience);
			items.Add(experienceRewardCard);
		}

		if (reward.vip > 0)
		{
			vipRewardCard.Init(reward.vip);
			items.Add(vipRewardCard);
		}

		itemsViewer.Fill(items);
	}

	private CarRewardItemView MakeCarItem(int carId)
	{
		// The pool is created on first use, so it exists only once a car card is needed.
		m_carItemTemplates = m_carItemTemplates ?? new TemplatePool<CarRewardItemView>(carRewardCard);

		CarRewardItemView instantiatedCard = m_carItemTemplates.Get();

		instantiatedCard.Init(carId);
		return instantiatedCard;
	}
}
