/*
 * Runs limited-time sales offers. When a car's upgrades are shown or an upgrade is installed, it
 * compares the current car's upgraded rating with configured bands and may raise a level 3 or 4
 * parts pack offer with a countdown timer. A periodic sweep in the garage records packs whose
 * timers reached zero as expired in the saves, and buying a pack applies a preset and marks it
 * expired too. Separately, an unaffordable displayed price triggers a cash offer for the
 * shortfall.
 */
using UnityEngine;
using DB;
using DB.Globals;
using Utils;
using DB.Meta;
using System;
using DI;
using DynamicModels;
using DynamicModels.Details;
using SaveData;
using Utils.CustomEvents;
using Utils.Timers;
using GlobalEventSystem;

public sealed class SalesService : MonoBehaviour {
	public static SalesService instance;
	static TimeTracker s_timeTracker;

	//-------------------------------------> Events <--------------------------------

	public event Action<StoreItemMetaMivatro> CashOfferFoundEvent;

	public event Action<CarPartsPackOffer> CarPartsPackOfferFoundEvent;

	public event Action TimersUpdatedEvent;

	//--------------------------------------> Fields <--------------------------------
	//Можно в любой момент покупки паков автотюнинга поменять этот Id перед их покупкой. Это можно сделать т.к.
	//известны только 2 пака и одновременно их покупать нельзя. Каждый из них уникален.
	public static int puchasingCarId;

	/// <summary>
	/// IsReady is fed Time.deltaTime in Update, so the timer sweep runs at the pace this 1.0
	/// setting allows rather than every frame.
	/// </summary>
	RareUpdate m_rareUpdate = new RareUpdate(1.0f);
	/// <summary>
	/// Timer names join this prefix, pack level and car id, e.g. level 3 on car 7 gives
	/// "_sales_car_parts_pack_3_7".
	/// </summary>
	const string CAR_PARTS_PACK_TIMER_PREFIX = "_sales_car_parts_pack_";

	SalesSaveData m_saves;

	AvailableCarList m_availableCars;
	UpgradeService m_upgradeService;

	void Awake() {
		instance = this;
	}

	void Start() {
		s_timeTracker = TimeTracker.instance;
		m_upgradeService = UpgradeService.instance;

		GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.
			EventHappened += OnSynchronized;
		GlobalEventSystem<ShowingSomeCostEvent>.EventHappened += OnShowingSomeCost;
		GlobalEventSystem<ShowingCarUpgradesEvent>.EventHappened +=
			OnShowingCarUpgrades;

		m_upgradeService.UpgradeInstalledEvent += OnUpgradeInstalled;

		// The car list has to exist before Load, because Load calls UpdateTimers, which returns
		// early on a null or empty list.
		m_availableCars = new AvailableCarList(false);
		Load();
	}

	void OnDestroy() {
		GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.
			EventHappened -= OnSynchronized;
		GlobalEventSystem<ShowingSomeCostEvent>.EventHappened -= OnShowingSomeCost;
		GlobalEventSystem<ShowingCarUpgradesEvent>.EventHappened -=
			OnShowingCarUpgrades;

		m_upgradeService.UpgradeInstalledEvent -= OnUpgradeInstalled;
	}

	void OnSynchronized(PlayerDataHasAppliedFromServerEvent playerDataDownloadedFromServerEvent) {
		// Reloading after server data is applied makes m_saves point at the synced save instead of
		// the one fetched in Start.
		Load();
	}

	void Load() {
		var dep = DependencyInjector.Resolve<SaveDataProxy>();
		m_saves = dep.Get<SalesSaveData>();

		UpdateTimers();
	}

	void Update() {
		// Timers are only swept while the garage state is current.
		if (m_rareUpdate.IsReady(Time.deltaTime) && States.IsCurrent<GarageGUIState>()) {
			UpdateTimers();
		}
	}

	void UpdateTimers() {
		if (m_availableCars == null || m_availableCars.carsIds.IsNullOrEmtpy()) {
			return;
		}
		foreach (int carId in m_availableCars.carsIds) {
			// Only levels 3 and 4 get timers, matching the levels CheckCarPartsOffer can pick.
			for (int packLevel = 3; packLevel <= 4; packLevel++) {
				string name = MakeTimerName(carId, packLevel);
				if (s_timeTracker.DoesTimerExist(name)) {
					long time = s_timeTracker.GetTimeLeft(name, true);
					// Once a timer reaches zero it is removed and the car and level pair is saved
					// as expired, which makes CheckCarPartsOffer skip that pair from then on.
					if (time <= 0) {
						s_timeTracker.RemoveTimer(name);
						m_saves.AddExpiredCarPartsPack(carId, packLevel);
					}
				}
			}
		}

		// Raised even when nothing expired, so listeners can refresh countdowns every sweep.
		TimersUpdatedEvent.Call();
	}

	private void OnUpgradeInstalled(int carId, UpgradeName upgradeType, int upgradeLevel) {
		CheckCarPartsOffer(carId);
	}

	private void OnShowingCarUpgrades(ShowingCarUpgradesEvent e) {
		CheckCarPartsOffer(e.carId);
	}

	public void CheckCarPartsOffer(int? carId) {
		if (carId.HasValue) {
			CheckCarPartsOffer(carId.Value);
		}
	}

	public void CheckCarPartsOffer(int carId) {
		if (!PurchaseService.instance.IsStoreOk()) {
			return;
		}
		var carSelection = DynamicModelManager.Get<CarSelection>();
		// Offers are made only for the currently selected car.
		if (!carSelection.IsCurrentCar(carId)) {
			return;
		}
		//Уровни 0, 1 и 2 не наши
		int packLevel = -1;

		int baseCarRating = m_upgradeService.GetBaseCarRating(carId);
		int overalCarRating = m_upgradeService.GetOveralCarRating(carId);
		// Only rating gained from upgrades counts, e.g. base 100 and overall 160 give 60.
		int upgradedCarRating = overalCarRating - baseCarRating;

		GlobalParams.SalesParams salesParams = GlobalParams.instance.salesParams;
		// The level 3 band is tested first, so a value inside both bands gets level 3. A value
		// outside both leaves -1 and no offer is made.
		if ((upgradedCarRating >= salesParams.carPartsPack3RatingMin) &&
			(upgradedCarRating <= salesParams.carPartsPack3RatingMax)) {
			//3-й уровень
			packLevel = 3;
		} else if ((upgradedCarRating >= salesParams.carPartsPack4RatingMin) &&
			(upgradedCarRating <= salesParams.carPartsPack4RatingMax)) {
			//4-й уровень
			packLevel = 4;
		}

		//Предложение нужно только для машин 3-го и 4-го класса.
		if (packLevel > 0) {
			// A pair that expired or was bought is never offered again.
			if (m_saves.IsCarPartsPackExpired(carId, packLevel)) {
				return;
			}
			string storeItemId = "com.velretix.highwayracing.car_upgrades_pack_" + packLevel;
			BaseModel dbManager = DependencyInjector.Resolve<BaseModel>();
			StoreItemMetaMivatro storeItem = dbManager.QueryAll<StoreItemMetaMivatro>().
				Find(target => target.storeItemId == storeItemId);
			if (storeItem != null) {
				string name = MakeTimerName(carId, packLevel);
				int discount = salesParams.carPartsPackDiscountPercent;
				// The offer event is raised on every check while the pair is active, not only the
				// first time.
				CarPartsPackOfferFoundEvent.Call(new CarPartsPackOffer {
					storeItem = storeItem,
					carId = carId,
					packLevel = packLevel,
					oldPriceString = PurchaseService.instance.CreateOldPrice(
						storeItemId, discount),
					priceString = PurchaseService.instance.GetLocalizedPriceString(storeItemId),
					discount = discount,
					timerName = name
				});
				// The timer is started only if missing, so showing the offer again does not reset
				// its countdown.
				if (!s_timeTracker.DoesTimerExist(name)) {
					s_timeTracker.SetupTimer(name, salesParams.carPartsPackOfferTime);
				}
			}
		}
	}

	void OnShowingSomeCost(ShowingSomeCostEvent e) {
		//Еще не доступное для покупки не предлагаем
		if (e.availableForSale) {
			int count = GetMoneyCount(e.storeItemType);
			// E.g. a cost of 500 with 300 owned asks for a store item covering the missing 200.
			if (count < e.costValue) {
				//Тут только валюты которые может купить пользователь, а не которые нужно довести
				StoreItemMetaMivatro storeItem = ShopManager.GetFirstSuitableStoreItem(e.storeItemType, e.costValue - count);
				if (storeItem != null) {
					CashOfferFoundEvent.Call(storeItem);
				}
			}
		}
	}

	int GetMoneyCount(StoreItemType storeItemType) {
		// Hard maps to gold. Any other type is compared against regular money.
		return storeItemType == StoreItemType.Hard ?
			MoneyManager.instance.totalGold : MoneyManager.instance.totalMoney;
	}

	public void Purchase(string storeItemId) {
		//Лишь единственные валидные варианты, всё остальное не обрабатываем
		int packLevel = -1;
		if (storeItemId == "com.velretix.highwayracing.car_upgrades_pack_3") {
			packLevel = 3;
		} else if (storeItemId == "com.velretix.highwayracing.car_upgrades_pack_4") {
			packLevel = 4;
		}
		if (packLevel != -1) {
			string presetName = "sales_pack_" + packLevel;
			// The target car comes from the static puchasingCarId, so it must hold the right car
			// before Purchase runs.
			m_upgradeService.SetupPreset(puchasingCarId, presetName, true);

			string name = MakeTimerName(puchasingCarId, packLevel);
			if (s_timeTracker.DoesTimerExist(name)) {
				s_timeTracker.RemoveTimer(name);
			}
			// Marking the bought pack as expired stops it from being offered again for that car.
			m_saves.AddExpiredCarPartsPack(puchasingCarId, packLevel);
		}
	}

	static string MakeTimerName(int carId, int packLevel) {
		return CAR_PARTS_PACK_TIMER_PREFIX + packLevel + "_" + carId;
	}

	static long GetCarPartsPackTimeLeft(int carId, int partsPackLevel) {
		string name = MakeTimerName(carId, partsPackLevel);
		if (s_timeTracker.DoesTimerExist(name)) {
			return s_timeTracker.GetTimeLeft(name, true);
		}

		// -1 signals that no timer exists for the pair.
		return -1;
	}
}
