/*
 * A stage wrapper for a free race. It is never locked and needs no rating. When selected, it adds
 * a navigation step that resets the free race info, remembers it as the current race, and opens
 * the car selection panel in place of the free campaigns context.
 */
using DB.Meta;
using DB;
using SaveData;
using Debug = Utils.Debug;
using UnityEngine;
using DynamicModels;
using DI;

namespace UI.Helpers.Wrappers
{
	public class FreeRaceMetaWrapper : StageMetaWrapper
	{
		FreeRaceInfo m_freeRaceInfo;

		public override RaceType raceType { get { return RaceType.FreeRace; } }
		public override int requiredRating { get { return 0; } }

		public FreeRaceMetaWrapper(FreeRaceInfo freeRaceInfo) : base(freeRaceInfo.GetStageMeta()) 
		{
			m_freeRaceInfo = freeRaceInfo;
		}

		public override void Select()
		{
			var nhm = DI.DependencyInjector.Resolve<NavigationHistoryManager>();

			nhm.AddAndExecuteStackActionToCurrentState(owner =>
			{
				// The info is reset before RaceContextData stores it, so the remembered race
				// starts fresh.
				m_freeRaceInfo.ResetForRace();
				RaceContextData.RememberFreeRace(m_freeRaceInfo);
				var ctx = owner.SubstitutePush<UIFreeCampaignsContext, UIRaceCarSelectionPanelContext>();
				ctx.LinkToStage(this, 9000);
			});
		}

		public override bool IsLocked()
		{
			return false;
		}
	}
}
