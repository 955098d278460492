/*
 * A stage wrapper that ties a stage to one hardcoded car. The constructor writes the car id and
 * the HardcodedCar acceptance straight into the stage meta it is given, so anything else holding
 * that meta object sees the change. Select adds OnSelect as a navigation step.
 */
using Custom;
using DB.Enums;
using DB.Meta;
using DB;
using DI;
using SaveData;
using UI.CarSelection;
using UnityEngine;
using Debug = Utils.Debug;

namespace UI.Helpers.Wrappers
{
	public class HardcodedCarCampaignMetaWrapper : StageMetaWrapper
	{
		public override int hardcodedCarId { get { return m_meta.hardcodedCarId; } }
		public override int requiredRating { get { return m_meta.requiredRating; } }

		public HardcodedCarCampaignMetaWrapper(StageMetaMivatro meta, int carId) : base(meta)
		{
			m_meta = meta;
			m_meta.hardcodedCarId = carId;
			m_meta.carClassAcceptance = CarClassAcceptance.HardcodedCar;
		}

		public override void Select()
		{
			var nhm = DI.DependencyInjector.Resolve<NavigationHistoryManager>();
			nhm.AddAndExecuteStackActionToCurrentState(OnSelect);
		}

		/// <summary>
		/// Empty in this class; derived classes can override it to act on selection.
		/// </summary>
		protected virtual void OnSelect(ContextOwner owner)
		{
			
		}
	}
}
