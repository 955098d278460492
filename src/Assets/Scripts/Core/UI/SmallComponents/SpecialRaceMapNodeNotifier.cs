/*
 * Shows a badge on a special-race map node when that race type has something the player has not
 * seen. Awake picks one refresh routine for raceType and fetches only the save data or services
 * that routine needs. Update runs the routine whenever the RareUpdate timer reports ready. Each
 * routine sets the badge on or off by polling, with no event subscriptions.
 */
using System;
using SaveData;
using Custom;
using UnityEngine;
using UnityEngine.Serialization;
using DB.Meta;
using DI;
using UnityEngine.UI;
using TMPro;
using Utils.Timers;

namespace UI.SmallComponents
{
	public class SpecialRaceMapNodeNotifier : MonoBehaviour
	{
		public RaceType    raceType;
		public GameObject  notifier;

		private SaveDataProxy   m_saveDataProxy;
		private ChapterManager  m_chapterManager;
		private XRace           m_xRace;
		private Action          m_updateAction;
		private SpecialRacesSaveData m_saves;
		private PlayerCarsSaveData m_playerCarsSaveData;


		private readonly RareUpdate m_rareUpdate = new RareUpdate(1f);


		//--

		private void Awake()
		{
			m_saveDataProxy  = DependencyInjector.Resolve<SaveDataProxy>();
			m_saves = m_saveDataProxy.Get<SpecialRacesSaveData>();
			m_chapterManager = DependencyInjector.Resolve<ChapterManager>();

			// No refresh action is assigned for any other race type.
			switch (raceType)
			{
				case RaceType.MonoRace:
					m_updateAction = RefreshMonoRaces;
					m_playerCarsSaveData = m_saveDataProxy.Get<PlayerCarsSaveData>();
					break;
				
				case RaceType.RandomRace:
					m_updateAction = RefreshRandomRaces;
					break;

				case RaceType.XRace:
					m_updateAction = RefreshXRaces;
					m_xRace        = DependencyInjector.Resolve<XRace>();
					break;
			}
		}

		private void OnEnable()
		{
			// The timer is reset and the badge hidden on enable, so an old badge does not show
			// before the next refresh decides.
			m_rareUpdate.Reset(-1f);
			UIUtils.SetActive(notifier, false);
		}

		private void Update()
		{
			if (m_rareUpdate.IsReady(Time.deltaTime))
				m_updateAction.Call();
		}

		private void RefreshRandomRaces()
		{
			if (m_saves.HasNotSeenRandomRace() && m_chapterManager.IsNewRandomStagesAvailable())
			{
				notifier.SetActive(true);
			}
			else
			{
				notifier.SetActive(false);
			}
		}

		private void RefreshXRaces()
		{
			var xRaceCars = m_xRace.GetXRaceCars();
			bool anyNotSeenXRace = false;
			// The loop stops at the first car whose X race is unseen and whose X campaign chapter
			// is unlocked. Cars in locked chapters do not count.
			foreach (var carMeta in xRaceCars)
			{
				var carId       = carMeta.id;
				var campaignId  = CampaignsIds.X_ID(carId);
				if (m_saves.HasNotSeenXRace(carId) && m_chapterManager.IsChapterUnlocked(campaignId, campaignId))
				{
					anyNotSeenXRace = true;
					break;
				}
			}
			
			notifier.SetActive(anyNotSeenXRace);
		}

		private void RefreshMonoRaces()
		{
			bool anyNotSeenMonoRace = false;
			// Only purchased cars count, so an unseen mono race for a car the player does not own
			// leaves the badge off.
			foreach (var carMeta in CarServiceManager.allVisibleCars)
			{
				var carId = carMeta.id;
				if (m_saves.HasNotSeenMonoRace(carId) && m_playerCarsSaveData.IsCarPurchased(carId))
				{
					anyNotSeenMonoRace = true;
					break;
				}
			}

			notifier.SetActive(anyNotSeenMonoRace);
		}
	}
}
