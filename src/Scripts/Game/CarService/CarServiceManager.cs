/*
 * On Awake, registers itself as the static instance and loads every car meta row, plus the visible
 * subset, into static lists. The static helpers answer ownership and availability questions from
 * PlayerCarsSaveData. IsCarOwned returns false until an instance has woken, and the other helpers
 * read allCars, so they need Awake to have run.
 */
using DB;
using DB.Meta;
using DI;
using UnityEngine;
using FTRuntime;
using System.Collections.Generic;
using SaveData;

public class CarServiceManager : MonoBehaviour
{
	DynamicModels.CarSelection m_carSelection;

	public static CarServiceManager instance { get; private set; }

	public static List<PlayerCarMetaMivatro> allCars { get; private set; }
	public static List<PlayerCarMetaMivatro> allVisibleCars { get; private set; }

	void Awake()
	{
		instance = this;

		BaseModel model = DependencyInjector.Resolve<BaseModel>();
		allCars = model.QueryAll<PlayerCarMetaMivatro>();

		allVisibleCars = allCars.FindAll(car => car.isVisible);
	}

	public static bool IsCarOwned(int carId, PlayerCarsSaveData cachedSaveData = null)
	{
		if (instance != null)
		{
			// Passing cachedSaveData lets repeated calls skip resolving the save proxy each time.
			if (cachedSaveData == null)
			{
				SaveDataProxy saveProxy = DependencyInjector.Resolve<SaveDataProxy>();
				cachedSaveData = saveProxy.Get<PlayerCarsSaveData>();
			}
			return cachedSaveData.IsCarPurchased(carId);
		}

		return false;
	}

	public static PlayerCarMetaMivatro GetFirstAvailableCar(int stageId)
	{
		SaveDataProxy saveProxy = DependencyInjector.Resolve<SaveDataProxy>();
		PlayerCarsSaveData saveData = saveProxy.Get<PlayerCarsSaveData>();
		// Returns the first car of the stage that is not yet purchased, in allCars order, or null
		// when every car of the stage is owned.
		PlayerCarMetaMivatro firstAvailableCar = allCars.Find(aCar => aCar.stageId == stageId && !saveData.IsCarPurchased(aCar.id));

		return firstAvailableCar;
	}

	public static List<int> GetAvailableCarIds(int level, bool excludePurchasedCars = true)
	{
		SaveDataProxy saveProxy = DependencyInjector.Resolve<SaveDataProxy>();
		PlayerCarsSaveData saveData = saveProxy.Get<PlayerCarsSaveData>();

		// Keeps only cars available exactly at this experience level, not those available at lower
		// levels.
		var availableCars = allCars.FindAll(target => target.IsAvailableByExpLevelExactly(level));

		var ids = new List<int>();
		foreach (var aCar in availableCars)
		{
			if (excludePurchasedCars && saveData.IsCarPurchased(aCar.id))
			{
				continue;
			}

		    ids.AddOnce(aCar.id);
		}
        return ids;
	}
}
