/*
 * Tracks the garage's selected car, keeps one spawned model of it in sync and persists the choice.
 * SetCurrentCar is the hub: it checks the id against the available-car list, marks the car seen,
 * reloads the visible model asynchronously, invalidates cached specs, raises
 * CurrentCarChangedEvent and saves the id if the car is purchased. Upgrade and preset events
 * reapply upgrades to the visible model and raise CurrentCarSpecsChangedEvent. OnStart resolves
 * every service and must run before the instance members are used.
 */
using System;
using DB;
using DB.Globals;
using DB.Meta;
using DI;
using DynamicModels.Details;
using Prefs;
using SaveData;
using UnityEngine;
using Utils.CustomEvents;

namespace DynamicModels
{
	public class CarSelection : DynamicModel
	{
		public event Action<int?> CurrentCarChangedEvent;

		public event Action CurrentCarSpecsChangedEvent;

		public int? currentCarId { get; private set; }

		public bool hasCurrentCar
		{
			get { return currentCarId.HasValue; }
		}

		public bool isVisibleCarCreated { get; private set; }

		public PlayerCar visibleCar { get; private set; }

		public bool isPoliceMode { get; private set; }

		public const int DEFAULT_CAR_ID = 36;

		private CarFactory m_carFactory;
		private UpgradeService m_upgradeService;
		private PlayerManager m_playerManager;

		private AvailableCarList m_allCarsIds;

		private BaseModel m_baseModel;

		private SaveDataProxy m_saveData;

		/// <summary>
		/// One-shot start override: OnStart uses it instead of the saved car, then clears it, so
		/// only the next start is affected.
		/// </summary>
		private static int? s_preferStartWithCarId;

		public static void PreferStartWithCar(int? carId)
		{
			s_preferStartWithCarId = carId;
		}

		private bool m_specsIsDirty = true;
		private CarSpecs m_specs;

		/// <summary>
		/// Id of the model actually spawned; it differs from currentCarId while a load is pending
		/// and is null when nothing is shown.
		/// </summary>
		private int? m_visibleCarId;
		private int m_loadingCarId;
		/// <summary>
		/// Incremented per load request; each async callback compares its captured value with this
		/// to detect that a newer request superseded it.
		/// </summary>
		private int m_carLoadRequest;

		/// <summary>
		/// Setting this also saves the id as last selected, but only for a purchased car; save data
		/// is resolved through the injector, so no instance is needed.
		/// </summary>
		public static int raceSelectedCarId
		{
			get { return m_raceSelectedCarId; }
			set
			{
				m_raceSelectedCarId = value;
				var saveData = DI.DependencyInjector.Resolve<SaveDataProxy>();
				var carsPrefs = saveData.Get<PlayerCarsSaveData>();
				if (carsPrefs.IsCarPurchased(value))
				{
					var carSelectionSaveData = saveData.Get<CarSelectionSaveData>();
					carSelectionSaveData.SetLastCarSelected(value);
				}
			}
		}

		private static int m_raceSelectedCarId = -1;

		public override void OnStart(DynamicModel.StartMode startMode)
		{
			m_carFactory = DependencyInjector.Resolve<CarFactory>();
			m_upgradeService = DependencyInjector.Resolve<UpgradeService>();
			m_playerManager = DependencyInjector.Resolve<PlayerManager>();
			m_baseModel = DependencyInjector.Resolve<BaseModel>();
			m_saveData = DependencyInjector.Resolve<SaveDataProxy>();

			m_upgradeService.UpgradeInstalledEvent += OnUpgradeInstalled;
			m_upgradeService.PresetsInstalledEvent += OnPresetsInstalled;
			GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnServerSync;

			m_allCarsIds = new AvailableCarList(true);

			// currentCarId is still null at this point, so with nothing saved this returns -1.
			var startCarId = GetLastSelectedCarId();
			if (s_preferStartWithCarId.HasValue)
			{
				startCarId = s_preferStartWithCarId.Value;
				s_preferStartWithCarId = null;
			}

			SetCurrentCar(startCarId);
		}

		public override void OnDestroy()
		{
			if (m_upgradeService != null)
			{
				m_upgradeService.UpgradeInstalledEvent -= OnUpgradeInstalled;
				m_upgradeService.PresetsInstalledEvent -= OnPresetsInstalled;
			}
			GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnServerSync;

			TryRememberLastSelectedCar(currentCarId);
		}

		public void SetCurrentCar(int newCarId)
		{
			// Rejected ids and reselecting the current car return early, so the reload, event and
			// save happen only on a real change.
			if (!m_allCarsIds.CheckId(newCarId) || currentCarId != null && currentCarId.Value == newCarId)
			{
				return;
			}

			// Must be assigned first, because UpdateVisibleCar loads whatever currentCarId holds.
			currentCarId = newCarId;

			if (IsCarAvailable(newCarId))
			{
				SetCarAsSeen(newCarId);
			}

			if (!m_visibleCarId.HasValue || m_visibleCarId.Value != newCarId)
			{
				UpdateVisibleCar(isPoliceMode);
			}

			MarkSpecsAsDirty();

			CurrentCarChangedEvent.Call(newCarId);

			TryRememberLastSelectedCar(newCarId);
		}

		private void TryRememberLastSelectedCar(int? carId)
		{
			int id = carId ?? -1;
			if (!m_allCarsIds.CheckId(id))
			{
				return;
			}
			// Only positive, purchased ids are saved; selecting an unbought car keeps the
			// previously saved id.
			if (id > 0 && IsCarPurchased(id))
			{
				var carSelectionSaveData = GetSaveData<CarSelectionSaveData>();
				carSelectionSaveData.SetLastCarSelected(id);
			}
		}

		public void Refresh()
		{
			if (currentCarId != null)
			{
				CurrentCarChangedEvent.Call(currentCarId);
			}
		}

		public bool GetCurrentCarSpecs(ref CarSpecs specs)
		{
			// Specs are computed lazily from the visible model and m_visibleCarId, not
			// currentCarId; while dirty with no model loaded it returns false and leaves specs
			// unchanged.
			if (m_specsIsDirty)
			{
				if (!isVisibleCarCreated)
				{
					return false;
				}
				m_specs = m_upgradeService.GetCarSpecs(visibleCar, m_visibleCarId);
				m_specsIsDirty = false;
			}
			specs = m_specs;
			return true;
		}

		public float GetCurrentCarColorCostMultiplier()
		{
			return GetCarColorCostMultiplier(currentCarId);
		}

		private float GetCarColorCostMultiplier(int? carId)
		{
			float multiplier = 1;
			if (carId == null || !m_allCarsIds.CheckId(carId.Value))
			{
				return multiplier;
			}
			var meta = GetCarMeta(carId.Value);
			if (meta == null)
			{
				return multiplier;
			}
			// Rounded to one decimal with midpoints away from zero, e.g. 1.25 becomes 1.3.
			return (float)Math.Round(meta.colorPriceMultiplier, 1, MidpointRounding.AwayFromZero);
		}

		public int GetLastSelectedCarId()
		{
			var lastSelectedCarId = GetSaveData<CarSelectionSaveData>().lastCarSelectedId;
			// -1 means nothing is saved yet; then the current selection is returned if there is
			// one, otherwise -1 stays.
			if (lastSelectedCarId == -1)
			{
				if (currentCarId.HasValue)
				{
					lastSelectedCarId = currentCarId.Value;
				}
			}
			return lastSelectedCarId;
		}

		private T GetSaveData<T>() where T : ISaveData
		{
			return m_saveData.Get<T>();
		}

		public int GetCurrentCarColorCost(CarColorMetaMivatro colorMeta)
		{
			if (colorMeta != null)
			{
				float multiplier = GetCurrentCarColorCostMultiplier();
				// E.g. 100 coins at multiplier 1.3 gives 130; a null meta costs 0.
				return Mathf.RoundToInt(colorMeta.coinsCost * multiplier);
			}
			return 0;
		}

		private void SetCarAsSeen(int carId)
		{
			var saveData = GetSaveData<PlayerCarsSaveData>();
			saveData.SetCarSeen(carId, true);
		}

		public bool IsCurrentCar(int carId)
		{
			return currentCarId != null && currentCarId.Value == carId;
		}

		public bool IsCarPurchased(int carId)
		{
			var saveData = GetSaveData<PlayerCarsSaveData>();
			return saveData.IsCarPurchased(carId);
		}

		public bool IsCurrentCarPurchased()
		{
			return currentCarId != null && IsCarPurchased(currentCarId.Value);
		}

		public bool IsCarAvailable(int carId)
		{
			var meta = GetCarMeta(carId);
			if (meta == null)
			{
				return false;
			}
			int level = m_playerManager.GetCurrentLevel();
			return meta.IsAvailable(level, m_baseModel);
		}

		public bool IsCurrentCarAvailable()
		{
			return currentCarId != null && IsCarAvailable(currentCarId.Value);
		}

		public PlayerCarMetaMivatro GetCarMeta(int carId)
		{
			return m_baseModel.GetById<PlayerCarMetaMivatro>(carId);
		}

		public PlayerCarMetaMivatro GetCurrentCarMeta()
		{
			if (hasCurrentCar)
			{
				return GetCarMeta(currentCarId.Value);
			}
			return null;
		}

		private void UpdateVisibleCar(bool isPolice = false)
		{
			if (visibleCar != null)
			{
				UnityEngine.Object.Destroy(visibleCar.gameObject);
				visibleCar = null;
			}

			m_visibleCarId = null;
			isVisibleCarCreated = false;
			// The counter value is captured by the callback: if car A (request 1) is still loading
			// when car B (request 2) is asked for, A's callback sees 1 != 2 and destroys A's
			// model.
			int carLoadRequest = ++m_carLoadRequest;

			if (currentCarId == null)
			{
				return;
			}

			m_loadingCarId = currentCarId.Value;
			// Local copy for the closure, since m_loadingCarId is overwritten by later requests
			// and reset to -1 on completion.
			int loadingCarId = m_loadingCarId;
			Action<PlayerCar> callback = car =>
			{
				if (car != null && carLoadRequest != m_carLoadRequest)
				{
					UnityEngine.Object.Destroy(car.gameObject);
					return;
				}
				if (car != null)
				{
					var garageCarPostionMarker = GameObject.Find("CarPositionMarker");
					if (garageCarPostionMarker != null)
					{
						var rt = garageCarPostionMarker.transform;
						car.baseCar.SetSpawnPosition(rt.position, rt.rotation, Vector3.zero);
					}

					visibleCar = car;
					isVisibleCarCreated = true;
					m_visibleCarId = loadingCarId;
					m_loadingCarId = -1;

					// Also marks specs dirty and raises CurrentCarSpecsChangedEvent, which tells
					// listeners the new model is ready.
					ApplyCarUpgrades();

					// The manual customizer is added only in police mode and only while the garage
					// GUI state is current.
					if (isPolice && States.IsCurrent<GarageGUIState>())
					{
						car.gameObject.AddComponent<CustomizeCarManualInGarage>();
					}
				}
			};

			m_carFactory.CreateGarageCarAsync(m_loadingCarId, callback, isPolice);
		}

		public void ResetCurrentCarUpgrades()
		{
			if (!currentCarId.HasValue)
			{
				return;
			}

			var carsPrefs = m_saveData.Get<PlayerCarsSaveData>();

			PlayerCarPrefs carPrefs = carsPrefs.GetCarPrefs(currentCarId.Value);
			carPrefs.upgrades.ResetUpgrades();
			// Saved before reapplying so the visible model and its specs reflect the reset.
			carsPrefs.Save();

			ApplyCarUpgrades();
		}

		private void MarkSpecsAsDirty()
		{
			m_specsIsDirty = true;
		}

		private void ApplyCarUpgrades()
		{
			if (visibleCar != null)
			{
				m_upgradeService.ApplyCarUpgrades(visibleCar);
				MarkSpecsAsDirty();
				CurrentCarSpecsChangedEvent.Call();
			}
		}

		public void ChangeToNextCar()
		{
			if (currentCarId.HasValue)
			{
				SetCurrentCar(m_allCarsIds.Shift(currentCarId.Value, 1));
			}
		}

		public void ChangeToPrevCar()
		{
			if (currentCarId.HasValue)
			{
				SetCurrentCar(m_allCarsIds.Shift(currentCarId.Value, -1));
			}
		}

		public void SetPoliceMode(bool value)
		{
			// Respawns the model only on a real mode change; the selected car id is untouched.
			if (isPoliceMode != value)
			{
				isPoliceMode = value;
				UpdateVisibleCar(isPoliceMode);
			}
		}

		private void OnServerSync(PlayerDataHasAppliedFromServerEvent obj)
		{
			// SetCurrentCar ignores this if the saved car is already the current one.
			SetCurrentCar(GetLastSelectedCarId());
		}

		private void OnUpgradeInstalled(int carId, UpgradeName upgradeType, int upgradeLevel)
		{
			// The car id and upgrade details are ignored; the visible model is refreshed in every
			// case.
			ApplyCarUpgrades();
		}

		private void OnPresetsInstalled(int carId)
		{
			ApplyCarUpgrades();
		}
	}
}
