/*
 * Drives the main map screen. Each activation refreshes the layout groups once, injects
 * dependencies, updates the story and survival stage counters and the map progress, and listens
 * for completed chapters. Map buttons push other contexts or change the game state.
 * OpenCampaignRaceChain sorts a campaign id into a category and replaces a context with that
 * category's race chain via SubstitutePush. When asked, it also selects a stage and raises
 * StageSelectedEvent. A static flag stops the survival warning dialog from showing again once it
 * has been confirmed.
 */
using Custom;
using DB;
using DB.Meta;
using DG.Tweening;
using DI;
using GlobalEventSystem;
using SaveData;
using UI;
using UI.Helpers.Wrappers;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.CustomEvents;

public class UIMapContext : BaseContext
{
	/// <summary>
	/// This flag is static, so once the survival warning is confirmed it stays skipped for every
	/// later instance until the application quits.
	/// </summary>
	private static bool s_survivalAlertShown = false;

	public CampaignStageCounter storyNewStageCounter;

	public CampaignStageCounter survivalNewStageCounter;

	public UIStoryCampaignMapProgress storyCampaignMapProgress;

	/// <summary>
	/// ContinueCampaign reads and clears this flag. When it is set and a suitable last stage
	/// exists, the next campaign open passes that stage's id instead of -1.
	/// </summary>
	public bool forceAnimateCampaignRaceChainNextTime;

	public LayoutGroup[] layoutGroups;

	[Dependency]
	protected UpgradeService m_carUpgradeService;

	public override BackButtonDisplayMode backButtonDisplayMode
	{
		get
		{
			return BackButtonDisplayMode.Hide;
		}
	}

	public override bool IsBlockingGoingBack(bool isPhysicalKey)
	{
		// The flag is returned unchanged, so only physical back-key presses are blocked.
		return isPhysicalKey;
	}

	/// <summary>
	/// Enables every assigned layout group and forces one canvas rebuild so the groups arrange
	/// their children. It then disables them again, and the arrangement stays as computed. Null
	/// entries are skipped in both passes.
	/// </summary>
	private void UpdateLayout()
	{
		LayoutGroup[] array = layoutGroups;
		foreach (LayoutGroup layoutGroup in array)
		{
			if (null != layoutGroup)
			{
				layoutGroup.enabled = true;
			}
		}
		Canvas.ForceUpdateCanvases();
		LayoutGroup[] array2 = layoutGroups;
		foreach (LayoutGroup layoutGroup2 in array2)
		{
			if (null != layoutGroup2)
			{
				layoutGroup2.enabled = false;
			}
		}
	}

	public override void OnActivate()
	{
		UpdateLayout();
		base.OnActivate();
		// Fills the [Dependency] field m_carUpgradeService, and this runs on every activation.
		DependencyInjector.MakeDependenciesInjected(this);
		UpdateMapContents();
		States.State<WorldMapState>().ForceReloadIfNeeded();
		// This handler is removed in OnDisable, when Unity disables the component.
		GlobalEventSystem<ChapterCompletedEvent>.EventHappened += OnCompleteChapter;
	}

	private void OnDisable()
	{
		GlobalEventSystem<ChapterCompletedEvent>.EventHappened -= OnCompleteChapter;
	}

	private void OnCompleteChapter(ChapterCompletedEvent ev)
	{
		UpdateMapContents();
	}

	public void OnContainerButtonClick()
	{
		owner.Push<UIContainersMenuContext>();
	}

	public override bool OnEscape()
	{
		ShowExitWidow();
		// Returns true so the escape counts as handled; the game quits only if the yes callback of
		// the dialog runs.
		return true;
	}

	private void ShowExitWidow()
	{
		UIModalWindowContext.Show(owner, "#exit_game_title", "#exit_are_you_sure", "#ui_yes", "#ui_no", delegate
		{
			ResetAllController.QuitApplication();
		});
	}

	public void UpdateMapContents()
	{
		UpdateNewCampaignStagesCounter();
	}

	private void UpdateNewCampaignStagesCounter()
	{
		// The story counter gets 5000 and the survival counter gets 0, the same values that
		// OnCampaignButton and OnSurvivalButton pass to ContinueCampaign.
		storyNewStageCounter.UpdateCounter(5000);
		survivalNewStageCounter.UpdateCounter(0);
		storyCampaignMapProgress.UpdateState();
	}

	public void OnGarageButton()
	{
		States.Change<GarageGUIState>();
	}

	/// <summary>
	/// Tests campaignId against survival, story, free, mono, X and random in that order and takes
	/// the first match. An id that matches none returns null and pushes nothing. Each branch acts
	/// only if its pushed context is non-null: it links that context and, with openStageForRace
	/// set, selects the stage. Only the survival, mono, X and random branches return the context
	/// they pushed; story and free return null.
	/// </summary>
	public BaseChainContext OpenCampaignRaceChain(int completedStageId, int campaignId, bool doNotAnimate = false, bool openStageForRace = false)
	{
		// Stage meta is loaded only when a stage should be opened, with completedStageId looked up
		// as a stage id. ContinueCampaign passes -1 when there is no stage.
		StageMetaMivatro stageMetaMivatro = null;
		if (openStageForRace)
		{
			BaseModel baseModel = DependencyInjector.Resolve<BaseModel>();
			stageMetaMivatro = baseModel.GetById<StageMetaMivatro>(completedStageId);
		}
		if (CampaignsIds.IsSurvivalCampaign(campaignId))
		{
			UIRaceChainContext uIRaceChainContext = owner.SubstitutePush<UIMapContext, UIRaceChainContext>();
			if (null != uIRaceChainContext)
			{
				ChapterManager chapterManager = DependencyInjector.Resolve<ChapterManager>();
				// Survival links to the last unlocked chapter for 0 and forwards completedStageId
				// and doNotAnimate. The story branch links with 5000 and uses neither value.
				uIRaceChainContext.LinkToRaceChain(chapterManager.GetLastUnlockedChapterId(0), owner, completedStageId, doNotAnimate);
				if (openStageForRace && stageMetaMivatro != null)
				{
					SelectRace(new StageMetaWrapper(stageMetaMivatro));
				}
			}
			return uIRaceChainContext;
		}
		if (CampaignsIds.IsStoryCampaign(campaignId))
		{
			UICampaignMapContext uICampaignMapContext = owner.SubstitutePush<UIMapContext, UICampaignMapContext>();
			if (null != uICampaignMapContext)
			{
				ChapterManager chapterManager2 = DependencyInjector.Resolve<ChapterManager>();
				uICampaignMapContext.Link(chapterManager2.GetLastUnlockedChapterId(5000));
				if (openStageForRace && stageMetaMivatro != null)
				{
					SelectRace(new StageMetaWrapper(stageMetaMivatro));
				}
			}
			return null;
		}
		if (CampaignsIds.IsFreeRace(campaignId))
		{
			UIFreeCampaignsContext uIFreeCampaignsContext = owner.SubstitutePush<UIMapContext, UIFreeCampaignsContext>();
			if (null != uIFreeCampaignsContext && openStageForRace && stageMetaMivatro != null)
			{
				// Free races are selected by the chapter order derived from campaignId. The loaded
				// stage meta is only checked for null here.
				int chapterOrder = CampaignsIds.ChapterIdToOrderInCampaign(campaignId);
				FreeRaceInfo freeRaceInfo = FreeRaceManager.GetFreeRaceInfo(chapterOrder);
				SelectRace(new FreeRaceMetaWrapper(freeRaceInfo));
			}
			return null;
		}
		if (CampaignsIds.IsValidMonoId(campaignId))
		{
			// The campaigns list is pushed first because the following SubstitutePush names
			// UIMonoCampaignsContext. The X and random branches follow the same two-step pattern.
			owner.Push<UIMonoCampaignsContext>();
			UIMonoRaceChainContext uIMonoRaceChainContext = owner.SubstitutePush<UIMonoCampaignsContext, UIMonoRaceChainContext>();
			if (null != uIMonoRaceChainContext)
			{
				int carId = CampaignsIds.CarIdFromMonoId(campaignId);
				uIMonoRaceChainContext.LinkToMonoCampaign(carId);
				if (openStageForRace && stageMetaMivatro != null)
				{
					SelectRace(new MonoCampaignStageMetaWrapper(stageMetaMivatro, carId));
				}
			}
			return uIMonoRaceChainContext;
		}
		if (CampaignsIds.IsValidXId(campaignId))
		{
			owner.Push<UIXCampaignsContext>();
			UIXRaceChainContext uIXRaceChainContext = owner.SubstitutePush<UIXCampaignsContext, UIXRaceChainContext>();
			if (null != uIXRaceChainContext)
			{
				int num = CampaignsIds.CarIdFromXId(campaignId);
				uIXRaceChainContext.LinkToXCampaign(num);
				if (openStageForRace && stageMetaMivatro != null)
				{
					XRace xRace = DependencyInjector.Resolve<XRace>();
					SelectRace(new XCampaignStageMetaWrapper(stageMetaMivatro, num, xRace));
				}
			}
			return uIXRaceChainContext;
		}
		if (CampaignsIds.IsRandomCampaign(campaignId))
		{
			owner.Push<UIRandomRaceSectionsContext>();
			UIRandomRaceChainContext uIRandomRaceChainContext = owner.SubstitutePush<UIRandomRaceSectionsContext, UIRandomRaceChainContext>();
			if (null != uIRandomRaceChainContext)
			{
				RandomRace randomRace = DependencyInjector.Resolve<RandomRace>();
				// Random campaigns skip the loaded meta. The stage's section is looked up and
				// linked, then the stage with id completedStageId is found in that section's list.
				// Without openStageForRace, the chain opens at the random race's current section.
				if (openStageForRace)
				{
					int sectionIdOfStage = randomRace.GetSectionIdOfStage(completedStageId);
					uIRandomRaceChainContext.LinkToSection(sectionIdOfStage);
					StageMetaMivatro raceStageMeta = randomRace.GetStages(sectionIdOfStage).Find((StageMetaMivatro item) => item.id == completedStageId);
					int chapterOrder2 = CampaignsIds.ChapterIdToOrderInCampaign(campaignId);
					SelectRace(new RandomStageMetaWrapper(raceStageMeta, chapterOrder2));
				}
				else
				{
					uIRandomRaceChainContext.LinkToSection(randomRace.currentSectionId);
				}
			}
			return uIRandomRaceChainContext;
		}
		return null;
	}

	private static void SelectRace(IRaceMetaWrapper raceWrapper)
	{
		// A null wrapper is ignored. Otherwise the wrapper selects itself, and StageSelectedEvent
		// listeners then receive it.
		if (raceWrapper != null)
		{
			raceWrapper.Select();
			GlobalEventSystem<StageSelectedEvent>.Raise(new StageSelectedEvent
			{
				stageMeta = raceWrapper
			});
		}
	}

	public void OnCampaignButton()
	{
		ContinueCampaign(5000);
	}

	public void OnSurvivalButton()
	{
		// After one confirmation, later survival presses open the campaign directly. Cancelling
		// the dialog leaves the flag false, so the warning appears again next time.
		if (s_survivalAlertShown)
		{
			ContinueCampaign(0);
		}
		else
		{
			UIModalWindowContext.Show(owner, "#campaign_locked_survival_enter_title", "#campaign_locked_survival_enter_message", "#ui_ok", "#ui_cancel", delegate
			{
				ContinueCampaign(0);
				s_survivalAlertShown = true;
			});
		}
	}

	private void ContinueCampaign(int campaignId)
	{
		// The flag is cleared on first use even when no last stage qualifies, so it affects at
		// most one call. Example: with the flag set and a last stage of id 12 that is not special,
		// the chain opens with 12; in every other case it opens with -1.
		if (forceAnimateCampaignRaceChainNextTime)
		{
			forceAnimateCampaignRaceChainNextTime = false;
			if (RaceContextData.lastStage != null && !RaceContextData.IsLastRaceSpecial())
			{
				OpenCampaignRaceChain(RaceContextData.lastStage.id, campaignId);
				return;
			}
		}
		OpenCampaignRaceChain(-1, campaignId);
	}

	public void OnMonoRaceButton()
	{
		owner.Push<UIMonoCampaignsContext>();
	}

	public void OnFreeRaceButton()
	{
		owner.Push<UIFreeCampaignsContext>();
	}

	public void OnXRaceButton()
	{
		owner.Push<UIXCampaignsContext>();
	}

	public void OnRandomRaceButton()
	{
		owner.Push<UIRandomRaceSectionsContext>();
	}

	public void OnCarUpgradesButton()
	{
		UpgradeService upgradeService = DependencyInjector.Resolve<UpgradeService>();
		// Unseen processed upgrades come first. The garage opens only if ShowProcessUpgrades
		// returns false.
		bool num = upgradeService.HasNotSeenProcessedUpgrades();
		if (num)
		{
			if (!upgradeService.ShowProcessUpgrades())
			{
				States.Change<GarageGUIState>();
			}
			return;
		}
		// With none unseen, the first processed timed upgrade, if there is one, opens the garage
		// straight on that car and upgrade.
		CarServiceUpgradeInfo firstTimedUpgrade = upgradeService.GetFirstTimedUpgrade(CarUpgradeState.Processed);
		if (firstTimedUpgrade != null)
		{
			States.State<GarageGUIState>().GoToUpgradeImmediately(firstTimedUpgrade.carId, firstTimedUpgrade.upgradeName);
		}
		else
		{
			States.Change<GarageGUIState>();
		}
	}
}
