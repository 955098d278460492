/*
 * Modal reward window for level-ups, rank-ups, chapter completions and story rewards. Each Link
 * method sets the title and subtitle localisation tags and picks which level, rank, fuel and
 * garage elements are visible. It then fills the reward panel and starts the matching
 * RewardsAnimation entry point, which reads the panel's items viewer. The OK and garage buttons
 * raise RewardGainedEvent, and deactivation releases both the animation and the panel.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using DynamicModels;
using SaveData;
using TMPro;
using UI.Context;
using UI.Context.Finish.Animations;
using UnityEngine;
using Custom;
using DB.Meta.SmallSerializables;

public class UIRewardContext : BaseContext
{
	public AudioClip				rewardClip;

	public GameObject				garageButton;
	public RectTransform			fuelRestoredMessage;

	public RewardPanel				rewardPanel;

	public event Action<UIRewardContext> RewardGainedEvent;

	[Header("Texts")]
	public TextMeshProUGUI			levelText;
	public TextMeshProUGUI			badgeSubtitle;
	public TextMeshProUGUI			rewardsTitle;
	public TextMeshProUGUI			rankText;

	/// <summary>
	/// Car offered by the garage button, or -1 when there is none; ToGarageButton navigates only
	/// for a real id.
	/// </summary>
	private int						m_carId;
	private RewardsAnimation		m_animation;
	private ChapterManager			m_chapterManager;

	public override ContextPreferredOrder preferredDisplayOrder
	{
		get { return ContextPreferredOrder.ModalWindow; }
	}

	/// <summary>
	/// Always true, so back navigation cannot dismiss this window.
	/// </summary>
	public override bool IsBlockingGoingBack(bool isPhysicalKey) =>
		true;

	void Awake()
	{
		this.m_animation = GetComponent<RewardsAnimation>();
		m_chapterManager = DependencyInjector.Resolve<ChapterManager>();
	}

	/// <summary>
	/// Kills the animation's tweens and frees the panel before the base deactivation runs.
	/// </summary>
	public override void OnDeactivate()
	{
		this.m_animation.Release();
		rewardPanel.Release();

		base.OnDeactivate();
	}

	/// <summary>
	/// Story rewards hide the level, rank, titles, fuel message and garage button; the animation
	/// only shows the character's boss icon.
	/// </summary>
	public void LinkGameStoryReward(GameStoryReward reward, int characterId)
	{
		fuelRestoredMessage.SetActive(false);
		this.levelText.SetActive(false);
		this.rankText.SetActive(false);
		UIUtils.SetActive(this.garageButton, false);
		this.rewardsTitle.SetActive(false);
		this.badgeSubtitle.SetActive(false);
		this.rewardPanel.LinkGameStoryReward(reward);
		this.m_animation.AnimateGameStoryReward(characterId);
	}

	public void HideGarageButton() =>
		UIUtils.SetActive(this.garageButton, false);

	/// <summary>
	/// The subtitle depends on the chapter's campaign kind: X, mono, random race chain, or
	/// otherwise a standard chapter. For a standard chapter the title also switches to the chapter
	/// reward caption.
	/// </summary>
	public void LinkChapterReward(ChapterRewardMeta reward, PlayerCarMetaMivatro carReward)
	{
		int campaignId = reward.chapterId.ChapterIdToCampaignId();

		rewardsTitle.SetTextLocTag("#ui_level_up_caption");

		if (campaignId.IsValidXId())
		{
			badgeSubtitle.SetTextLocTag("#ui_x_chapter_reward_description");
		}
		else if (campaignId.IsValidMonoId())
		{
			badgeSubtitle.SetTextLocTag("#ui_mono_chapter_reward_description");
		}
		else if(reward.chapterId.IsRandomRaceChainId())
		{
			badgeSubtitle.SetTextLocTag("#ui_random_chapter_reward_description");
		}
		else
		{
			this.rewardsTitle.SetTextLocTag("#ui_reward_for_chapter");
			int chainId = reward.chapterId.GetRelativeChainId();
			// Before the last chapter of the last campaign, the description gets chainId + 2;
			// otherwise the last-chapter text gets chainId + 1. A relative chain id of 3 therefore
			// shows 5 or 4.
			if (reward.chapterId < m_chapterManager.GetLastChapterId(RaceContextData.lastCampaignId))
			{
				badgeSubtitle.SetTextLocTagFormat("#ui_chapter_reward_description", chainId + 2);
			}
			else
			{
				badgeSubtitle.SetTextLocTagFormat("#ui_last_chapter_reward", chainId + 1);
			}
		}

		// -1 marks no car, which hides the garage button below.
		m_carId = carReward != null ? carReward.id : -1;

		this.levelText.SetActive(false);
		this.rankText.SetActive(false);
		UIUtils.SetActive(this.garageButton, m_carId != -1);
		this.fuelRestoredMessage.gameObject.SetActive(false);

		rewardPanel.LinkChapterReward(reward, carReward);

		this.m_animation.AnimateChapterReward(reward.chapterId, rewardPanel.itemsViewer, rewardClip);
	}

	public void LinkLevelUpReward(ContextOwner owner, int level, DropReward dropReward, List<InventoryItem> generatedItems, bool isFuelRestored)
	{
		rewardsTitle.SetTextLocTag("#ui_reward_for_level");
		badgeSubtitle.SetTextLocTag("#ui_level_up_description");

		this.rankText.SetActive(false);
		this.levelText.SetActive(true);

		UIUtils.SetText(this.levelText, level.IntToStringAvoidAlloc(), true);

		// The first id in the list of cars available at this level becomes the garage target; an
		// empty list gives -1.
		List<int> availableCars = CarServiceManager.GetAvailableCarIds(level);
		m_carId = availableCars.Count > 0 ? availableCars[0] : -1;
		UIUtils.SetActive(garageButton, m_carId != -1);

		this.fuelRestoredMessage.gameObject.SetActive(isFuelRestored);
		if (isFuelRestored)
		{
			FuelService.PlayFuelIncrementEffect(fuelRestoredMessage);
		}

		rewardPanel.LinkLevelUpReward(owner, level, dropReward, generatedItems);

		m_animation.AnimateLevelUp(rewardPanel.itemsViewer, rewardClip);
	}

	/// <summary>
	/// Rank-ups never show the garage button and reuse the level-up animation with its chevron.
	/// </summary>
	public void LinkRankUpReward(ContextOwner owner, string rankName, DropReward dropReward, List<InventoryItem> generatedItems, bool isFuelRestored)
	{
		rewardsTitle.SetTextLocTag("#ui_reward_for_rank");
		badgeSubtitle.SetTextLocTag("#ui_rank_up_description");
		
		UIUtils.SetActive(this.garageButton, false);
		this.levelText.SetActive(false);
		this.rankText.SetActive(true);
		UIUtils.SetText(this.rankText, rankName, true);
		
		this.fuelRestoredMessage.gameObject.SetActive(false);
		
		rewardPanel.LinkRankUpReward(owner, dropReward, generatedItems);
		
		m_animation.AnimateLevelUp(rewardPanel.itemsViewer, rewardClip);
	}
	
	public void OnSkipAnimations()
	{
		this.m_animation.Skip();
	}

	public void OkButton()
	{
		// The context is removed before the event is raised, so listeners run with the window
		// already gone.
		owner.UnsafeRemove<UIRewardContext>();

		RewardGainedEvent.Call(this);
	}

	/// <summary>
	/// With a car id, the window goes back and the garage state opens with that car preferred.
	/// Without one, nothing navigates, but RewardGainedEvent is raised in both cases.
	/// </summary>
	public void ToGarageButton()
	{
		if(m_carId != -1)
		{
			Back();

			DynamicModels.CarSelection.PreferStartWithCar(m_carId);
			States.Change<GarageGUIState>();
		}

		RewardGainedEvent.Call(this);
	}
}
