/*
 * Tracks car deliveries with one TimeTracker timer per car plus the purchased flag in
 * PlayerCarsSaveData. Delivering a car removes its timer, marks it purchased, queues a
 * notification, raises OnCarDeliveredEvent and stores it as the last selected car. The constructor
 * resolves both services and then at once delivers every visible car that still has a timer.
 * Pending notifications live only in this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debugger;
using DB.Meta;
using UnityEngine;

namespace DynamicModels
{
	public class CarDelivery : DynamicModel
	{
		public DynamicModel.StartMode workMode { get; private set; }

        private TimeTracker m_timeTracker;
		private SaveData.SaveDataProxy m_saveDataProxy;

		/// <summary>
		/// Kept in arrival order. Adding does not check for repeats, so one car can appear more
		/// than once.
		/// </summary>
		private List<int> m_pendingDeliveryNotifications = new List<int>();

		private static string MakeTimerName(int carId)
		{
			// Example: car 12 gets the timer "12CarDeliv".
			return carId+ "CarDeliv";
		}

        public event Action<int?> OnCarDeliveredEvent;

		public CarDelivery()
		{
			m_timeTracker = DI.DependencyInjector.Resolve<TimeTracker>();
			m_saveDataProxy = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>();
			
			MigrateOldData();
        }
		
		/// <summary>
		/// Raises no event and leaves pending notifications untouched.
		/// </summary>
		public void ResetDeliveryState(int carId)
		{
			m_timeTracker.RemoveTimer(MakeTimerName(carId));
			m_saveDataProxy.Get<SaveData.PlayerCarsSaveData>().SetCarPurchased(carId, false);
		}

		public bool HasPendingDeliveryNotifications()
		{
			return m_pendingDeliveryNotifications.Count > 0;
		}

		public int? GetLastPendingDeliveryNotification()
		{
			return HasPendingDeliveryNotifications() ? m_pendingDeliveryNotifications.Last() : (int?)null;
		}

		public void ReceiveAllDeliveryNotifications()
		{
			m_pendingDeliveryNotifications.Clear();
		}

		/// <summary>
		/// A null id is ignored, and only the first occurrence is removed.
		/// </summary>
		public void ReceiveDeliveryNotification(int? carId)
		{
			if (carId != null)
			{
				m_pendingDeliveryNotifications.Remove(carId.Value);
			}
		}

        private void SendCarDeliveredEvent(int carID)
		{
			m_pendingDeliveryNotifications.Add(carID);
			OnCarDeliveredEvent.Call(carID);
		}

        public override void OnDestroy()
		{
		}
		
		public void FastDeliveryCar(int carId)
		{
			m_timeTracker.RemoveTimer(MakeTimerName(carId));
			var saveData = m_saveDataProxy.Get<SaveData.PlayerCarsSaveData>();

			// Checked before the flag is set, so the unlock statistic is recorded only on the
			// first purchase.
			if (!saveData.IsCarPurchased(carId))
			{
				Statistics.SetCarUnlocked(carId);
			}

			saveData.SetCarPurchased(carId, true);
			SendCarDeliveredEvent(carId);
			m_saveDataProxy.Get<SaveData.CarSelectionSaveData>().SetLastCarSelected(carId);
		}

        public float GetDeliveryTimer(int carId)
		{
			string timerName = MakeTimerName(carId);
			
			if (!m_timeTracker.DoesTimerExist(timerName))
			{
				// -1 means this car has no running delivery timer.
				return -1f;
			}
			
			return m_timeTracker.GetTimeLeft(timerName, true);
		}
		
		private void MigrateOldData()
		{
			// The set is fully built before any timer is removed, so delivering cannot change the
			// scan of allVisibleCars.
			foreach (var carId in Old_GetDeliveringCarList())
			{
				FastDeliveryCar(carId);
            }
		}
		
		
		public bool IsCarDelivering(int carId)
		{
			return m_timeTracker.DoesTimerExist(MakeTimerName(carId));
		}

#region Old code (for data migration)
		private HashSet<int> Old_GetDeliveringCarList()
		{
			var ret = new HashSet<int>();
			foreach (var meta in CarServiceManager.allVisibleCars)
			{
				if (IsCarDelivering(meta.id))
				{
					ret.Add(meta.id);
				}
			}

			return ret;
		}
#endregion
	}
}
