/*
 * Shows the stage chain of one car's X campaign and keeps each stage card's lock timer in step
 * with XRace events. LinkToXCampaign builds one card per stage and records the cards in m_items.
 * The timer handlers look cards up there by stage id. OnActivate subscribes to the XRace events,
 * and OnDeactivate unsubscribes and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using DB.Meta;
using DI;
using UI.Helpers.Wrappers;
using UI.Templates;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Debug = Utils.Debug;
using UI.SmallComponents;
using UI.CarSelection;
using UI.Helpers;
using Custom;
using SaveData;

public class UIXRaceChainContext : BaseChainContext
{
	public CarHardcodedImage carImage;
	private XRace m_xrace;
	private List<RaceChainTemplate> m_items;

	public override void OnActivate()
	{
		m_xrace = DependencyInjector.Resolve<XRace>();
		m_xrace.LockTimerRemovedEvent += OnLockTimerRemoved;
		m_xrace.LockTimerChangedEvent += OnLockTimerChanged;

		base.OnActivate();
	}

	public override void OnDeactivate()
	{
		m_xrace.LockTimerRemovedEvent -= OnLockTimerRemoved;
		m_xrace.LockTimerChangedEvent -= OnLockTimerChanged;

		// m_items stays null until LinkToXCampaign has run, which is why it is checked first.
		if(!m_items.IsNullOrEmtpy()) m_items.Clear();

		base.OnDeactivate();
	}

	private void OnLockTimerChanged(int stageId, long estimate)
	{
		var timedItem = GetTimedItem(stageId);

		if (timedItem != null) {
			timedItem.SetTimer(estimate);
		}
	}

	private void OnLockTimerRemoved(int stageId)
	{
		var timedItem = GetTimedItem(stageId);
		if (timedItem != null) {
			timedItem.RefreshAll();
		}
	}

	/// <summary>
	/// Returns null when no campaign is linked yet or no card shows that stage.
	/// </summary>
	private RaceChainTemplate GetTimedItem(int stageId)
	{
		return m_items != null ? m_items.Find(t => stageId == t.linkedStageMeta.id) : null;
	}

	public void LinkToXCampaign(int carId)
	{
		// Cards from any earlier link are released before the new set is built.
		m_raceChainTemplates.DisableAllAndMarkAsReusable();

		var xr = DependencyInjector.Resolve<XRace>();
		var cm = DependencyInjector.Resolve<ChapterManager>();

		carImage.Set(carId);

		int campaignId = CampaignsIds.X_ID(carId);
		// The X campaign uses its campaign id as its chapter id too.
		int chapterId = campaignId;
		var stages = cm.GetStages(campaignId, chapterId);

		m_items = new List<RaceChainTemplate>(stages.Count);

		foreach (StageMetaMivatro stage in stages) {
			var stageCard = GetNextTemplate();
			stageCard.LinkToStageMeta(new XCampaignStageMetaWrapper(stage, carId, xr), true);
			// The timer shows only for stages that have a lock timer right now; later changes come
			// through the two event handlers.
			stageCard.timer.SetActive(xr.DoesLockTimerExist(stage.id));

			m_items.Add(stageCard);
		}

		// Opening the chain marks this car's X race as seen in the special-races save data.
		var save = DependencyInjector.Resolve<SaveDataProxy>().Get<SpecialRacesSaveData>();
		save.SetSeenXRace(carId, true);
	}
}
