/*
 * Spawns, tracks and removes every car in a race: the player car, rival racers and pooled traffic
 * placed around the player's distance along the track. SpawnPlayerCar has to run first, because
 * rival rating and all traffic distances read the player car. SpawnTraffic resets traffic, derives
 * stage spacing, builds a TrafficGenerator and turns on the periodic pass. Update then runs
 * UpdateTraffic and DespawnTraffic on timers, and the legacy spawner covers any frame the
 * generator does not finish. Traffic instances come from one ItemPool per prefab and are recycled
 * on despawn, and every spawn or despawn sends OnSpawn or OnDespawn to the car. CarSyncRepainter
 * recolours the selected car once server data has been applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DB;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DB.Globals;
using DI;
using Utils;

/// <summary>
///   Менеджер транспортных средсв. Осуществляет спавн транспортных средств в нужной точке трасы.
/// </summary>
public class CarsManager : MonoBehaviour, ITransientDependency
{
	#region * Inspector

	/// <summary>
	/// Spawn and despawn distances are measured along the track from the player's
	/// distanceFromStart. Awake replaces them with the global traffic parameters when
	/// m_useGlobalParams is set.
	/// </summary>
	[SerializeField]
	float m_frontSpawnDistance = 80f;
	[SerializeField]
	float m_backSpawnDistance = 80f;
	[SerializeField]
	float m_frontDespawnDistance = 100f;
	[SerializeField]
	float m_backDespawnDistance = 100f;
	[SerializeField]
	float m_startupSpawnMinRadius = 30f;
	/// <summary>
	/// Seconds between traffic passes. The spawn timer and the despawn timer both compare against
	/// this value.
	/// </summary>
	[SerializeField, Range(0.02f, 1f)]
	float m_updateRate = 0.25f;

	#endregion

	PlayerCar m_playerCar;
	/// <summary>
	/// Minimum gap between legacy forward traffic cars, equal to trafficBlockLen / trafficCarCount.
	/// It is 0 when the count is 0, which removes the gap check.
	/// </summary>
	float m_deltaSpawnDistance;
	float m_deltaSpawnDistanceOpp;
	TrafficData.CarGroup m_carGroupMask;
	/// <summary>
	/// Lane choice memory that GetRandomSpawnPoint updates by ref. There is one for each of the
	/// three spawn attempts in LegacySpawnTraffic.
	/// </summary>
	int m_prevRandomLaneIndex1;
	int m_prevRandomLaneIndex2;
	int m_prevRandomLaneIndex3;
	readonly List<RivalCar> m_rivals = new List<RivalCar>();
	readonly List<BaseCar> m_trafficCars = new List<BaseCar>(50);
	/// <summary>
	/// m_prefab2pool holds one pool per prefab. m_instance2pool maps each spawned traffic instance
	/// back to its pool so it can be recycled, and ClearTraffic empties both together.
	/// </summary>
	readonly Dictionary<BaseCar, ItemPool<BaseCar>> m_prefab2pool = new Dictionary<BaseCar, ItemPool<BaseCar>>();
	readonly Dictionary<BaseCar, ItemPool<BaseCar>> m_instance2pool = new Dictionary<BaseCar, ItemPool<BaseCar>>();

	/// <summary>
	/// Names passed to SendMessage. Any component on the car with a method of this name receives
	/// the call.
	/// </summary>
	const string OnSpawnMethodName = "OnSpawn";
	const string OnDespawnMethodName = "OnDespawn";

	/// <summary>
	/// The spawn flag is set by SpawnTraffic and cleared by StopSpawningTraffic. The despawn flag
	/// is only changed by the Start/StopDespawnChecksOnly pair. Update polls both flags.
	/// </summary>
	bool m_spawnTrafficEnabled;
	bool m_despawnTrafficEnabled;
	float m_spawnTrafficTimer;
	float m_despawnTrafficTimer;

	[SerializeField] TrafficData m_trafficData;
	[SerializeField] bool m_useGlobalParams;
	TrafficGenerator m_trafficGenerator;

	[Dependency] CarFactory m_carFactory;
	[Dependency] TrackBuilder m_trackBuilder;


	#region properties

	public PlayerCar playerCar { get { return m_playerCar; } }
	public float frontSpawnDistance { get { return m_frontSpawnDistance; } }
	public TrafficGenerator trafficGenerator { get { return m_trafficGenerator; } }
	public TrafficData trafficData { get { return m_trafficData; } }
	public int rivalCarsCount { get { return m_rivals.Count; } }
	public int trafficCarsCount { get { return m_trafficCars.Count; } }
	/// <summary>
	/// The player car counts as one only while it exists.
	/// </summary>
	public int allCarsCount { get { return m_rivals.Count + m_trafficCars.Count + (m_playerCar != null ? 1 : 0); } }

	#endregion


	/// <summary>
	/// Replaces any existing player car and registers the new one with RaceGameCtx. The start
	/// position and speed map are applied before OnSpawn is sent, so receivers see the car already
	/// placed.
	/// </summary>
	public PlayerCar SpawnPlayerCar(int carId, StartPosition startPosition, PlayerCarAdvancedSpawnParams advancedSpawnParams = null, bool isPolice = false)
	{
		if (m_playerCar)
		{
			DespawnPlayerCar();
		}

		m_playerCar = m_carFactory.CreatePlayerCar(carId, advancedSpawnParams, isPolice);
		RaceGameCtx.instance.SetPlayerCar(m_playerCar);

		if (startPosition != null)
		{
			startPosition.Apply(m_playerCar.baseCar);
		}

		SetSpeedMap(m_playerCar.racerCar);
		InvokeOnSpawn(m_playerCar.baseCar);

		return m_playerCar;
	}


	/// <summary>
	/// Needs a spawned player car. Traffic updates and GetPrewarmDistances call this on every pass.
	/// </summary>
	public float GetPlayerDistance()
	{
		return m_playerCar.baseCar.positionOnTrack.distanceFromStart;
	}


	public void DespawnPlayerCar()
	{
		if (m_playerCar)
		{
			InvokeOnDespawn(m_playerCar.baseCar);
			Destroy(m_playerCar);
			m_playerCar = null;
		}
	}

	/// <summary>
	/// Start positions are sorted with StartPosition's own ordering, so slot i pairs with rival
	/// model i. The car ids come from RivalCarsSpawnFilter and are shuffled between restoring and
	/// saving the level's stable random state.
	/// </summary>
	public void SpawnRivalCars( DB.Meta.StageMetaMivatro stageMeta, StartPosition[] startPositions)
	{
		if (stageMeta == null)
		{
			Debug.LogWarning("CarsManager->SpawnRivalCars: stageMeta is null!");
			return;
		}
		Array.Sort(startPositions);

		var rivalModelsMeta = stageMeta.GetRivals(null);

		var model = DI.DependencyInjector.Resolve<DB.BaseModel>();
        var filter = new RivalCarsSpawnFilter(model, stageMeta);
		DynamicModels.CurrentLevelData.RestoreStableRandom();
		var carIds = filter.GetFilteredIds().RandomShuffledCopy();
		DynamicModels.CurrentLevelData.SaveStableRandom();
		int carIdIndex = 0;

		// Reads m_playerCar.meta, so the player car must already be spawned.
		int ratingDelta = RatingUtility.CalcRatingDelta(stageMeta, m_playerCar.meta.id, RaceContextData.lastRaceType);
		// The multiplier starts at 1 and drops each slot by a step that is itself scaled. With
		// step 0.1 and step multiplier 0.5 the sequence is 1, 0.9, 0.85, 0.825.
		float aiCopyRatioMultiplier = 1;
		float calcAiCopyRatioMultiplier = GlobalParams.instance.rivalsParams.aiCopyRatioMultiplierStep;
		float calcAiCopyRatioMultiplierMultiplier = GlobalParams.instance.rivalsParams.aiCopyRatioMultiplierStepMultiplier;

		/// Force mode block
		DB.Meta.RivalsBehaviourModelMeta forceRivalBehaviourModelMeta = null;
		var forceRivalsBehaviourModelName = GlobalParams.instance.rivalsParams.forceRivalsBehaviourModel;
		// When the global parameter names a model that exists, that model replaces the per-slot
		// model for every rival. If the name is not found, Find yields null and the per-slot
		// models are used.
		if (!forceRivalsBehaviourModelName.IsNullOrEmtpy())
		{
			forceRivalBehaviourModelMeta = model.QueryAll<DB.Meta.RivalsBehaviourModelMeta>().Find(x => x.name == forceRivalsBehaviourModelName);
		}
		// Берем машину соответствующую id уровня
		DB.Meta.StageRivalCarsMetaMivatro rivalStageCar = model.FindById<DB.Meta.StageRivalCarsMetaMivatro>(stageMeta.id);
		// A value of -1 means the stage has no fixed rival car.
		int stageCar = rivalStageCar != null ? rivalStageCar.rivalCarId : -1;

		for (int i = 0, n = startPositions.Length; i < n; i++)
		{
			// Start positions beyond the number of rival models are skipped, and a skipped slot
			// does not advance aiCopyRatioMultiplier.
			if (i < 0 || i >= rivalModelsMeta.Count)
			{
				Debug.LogWarningFormat("CarsManager->SpawnRivalCars: Index {0} outside the range of the number of opponents {1}! Stage ID: {2}", i, rivalModelsMeta.Count, stageMeta.id);
				continue;
			}

			// Ids are reused cyclically. With 3 ids and 5 rivals the order is id 0, 1, 2, 0, 1.
			var carId = carIds[carIdIndex++];
			if (carIdIndex >= carIds.Count)
			{
				carIdIndex = 0;
			}

			var rivalModelMeta = rivalModelsMeta[i];
			if (forceRivalBehaviourModelMeta != null) { rivalModelMeta = forceRivalBehaviourModelMeta; }
			// A null model still counts as a slot, so the multiplier decreases below for it too.
			if (rivalModelMeta == null)
			{
				Debug.LogWarning("CarsManager->SpawnRivalCars: Rival car is null, therefore ignored! Stage ID: " + stageMeta.id);
			}
			else
			{
				// A stage-specific car overrides the shuffled id for every rival in the stage.
				if (stageCar >= 0)
				{
					DB.Meta.RivalCarMetaMivatro rivalCar = model.GetById<DB.Meta.RivalCarMetaMivatro>(stageCar);
					carId = stageCar;
				}

				var rival = SpawnRivalCar(carId, startPositions[i], rivalModelMeta, aiCopyRatioMultiplier, ratingDelta);
			}

			aiCopyRatioMultiplier -= calcAiCopyRatioMultiplier;
			calcAiCopyRatioMultiplier *= calcAiCopyRatioMultiplierMultiplier;
		}
	}


	public void DespawnAllRivalCars()
	{
		// Iterates backwards because DespawnRivalCar removes entries from m_rivals.
		for (int i = m_rivals.Count - 1; i >= 0; i--)
		{
            DespawnRivalCar(m_rivals[i]);
		}
	}

	/// <summary>
	/// Visits the player car first, then rivals, then traffic. Each list runs from last to first,
	/// so an action that removes the current car from its list does not shift the indices still to
	/// visit.
	/// </summary>
	public void ForAllCars(Action<BaseCar> action)
	{
		if(m_playerCar)
		{
			action(m_playerCar.baseCar);
		}

		for (int i = m_rivals.Count - 1; i >= 0; i--)
			action(m_rivals[i].baseCar);
		for (int i = m_trafficCars.Count - 1; i >= 0; i--)
			action(m_trafficCars[i]);
	}

	public void ForRacerCars(Action<RacerCar> action)
	{
		if (m_playerCar)
		{
			action(m_playerCar.racerCar);
		}
		for (int i = m_rivals.Count - 1; i >= 0; i--)
			action(m_rivals[i].racerCar);
	}

	public void ForRivalCars(Action<RivalCar> action)
	{
		for(int i = m_rivals.Count - 1; i >= 0; i--)
			action(m_rivals[i]);
	}

	public void ForTrafficCars(Action<BaseCar> action)
	{
		for (int i = m_trafficCars.Count - 1; i >= 0; i--)
			action(m_trafficCars[i]);
	}

	/// <summary>
	/// Returns the first match in the same order as ForAllCars, or null if nothing matches.
	/// </summary>
	public BaseCar FindCar(Predicate<BaseCar> match)
	{
		if(m_playerCar && match(m_playerCar.baseCar))
		{
			return m_playerCar.baseCar;
		}

		for (int i = m_rivals.Count - 1; i >= 0; i--)
		{
			if (match(m_rivals[i].baseCar))
				return m_rivals[i].baseCar;
		}
		for (int i = m_trafficCars.Count - 1; i >= 0; i--)
		{
			if (match(m_trafficCars[i]))
				return m_trafficCars[i];
		}

		return null;
	}

	/// <summary>
	/// Matches on aiAgent.uid, with the player car checked first.
	/// </summary>
	public BaseCar FindCarByUID(int uid)
	{
		if (m_playerCar && m_playerCar.baseCar.aiAgent.uid == uid)
		{
			return m_playerCar.baseCar;
		}

		for (int i = m_rivals.Count - 1; i >= 0; i--)
		{
			if (m_rivals[i].baseCar.aiAgent.uid == uid)
				return m_rivals[i].baseCar;
		}
		for (int i = m_trafficCars.Count - 1; i >= 0; i--)
		{
			if (m_trafficCars[i].aiAgent.uid == uid)
				return m_trafficCars[i];
		}

		return null;
	}

	/// <summary>
	/// Warms one pooled instance for each prefab in every group whose spawnChance is positive.
	/// </summary>
	public void PreloadTraffic()
	{
		PreloadCars(m_trafficData.smallCars);
		PreloadCars(m_trafficData.fastCars);
		PreloadCars(m_trafficData.lightTrucks);
		PreloadCars(m_trafficData.heavyTrucks);
		PreloadCars(m_trafficData.policeCars);
	}


	public void StopSpawningTraffic()
	{
		m_spawnTrafficEnabled = false;
	}

	public void StartDespawnChecksOnly()
	{
		m_despawnTrafficEnabled = true;
	}

	public void StopDespawnChecksOnly()
	{
		m_despawnTrafficEnabled = false;
	}

	/// <summary>
	/// Stops both traffic passes and returns every traffic car through DespawnTrafficCar. With
	/// unloadCars, the pools are also cleared and the mappings dropped, so the next spawn builds
	/// fresh pools.
	/// </summary>
	public void ClearTraffic(bool unloadCars)
	{
		StopSpawningTraffic();
		StopDespawnChecksOnly();

		for (int i = m_trafficCars.Count-1; i >= 0; i--)
		{
			DespawnTrafficCar(m_trafficCars[i]);
		}

		if(unloadCars)
		{
			foreach (var kv in m_prefab2pool)
			{
				kv.Value.Clear(true);
			}
			m_prefab2pool.Clear();
			m_instance2pool.Clear();
		}
	}


	/// <summary>
	/// With the player at 500, a startup radius of 30 and a front distance of 80, the range is 530
	/// to 580.
	/// </summary>
	public void GetPrewarmDistances(out float startSpawnDistance, out float maxSpawnDistance)
	{
		float playerCarDistance = GetPlayerDistance();
		startSpawnDistance = playerCarDistance + m_startupSpawnMinRadius;
		maxSpawnDistance = playerCarDistance + m_frontSpawnDistance;
	}


	/// <summary>
	/// Returns the largest max length among the groups this road side enables. Police length is
	/// used only when none of those four groups produced a positive length.
	/// </summary>
	public float GetMaxCarLength(TrafficGenParams roadSide)
	{
		float length = 0f;
		if (roadSide.fastCars) { length = Mathf.Max(length, m_trafficData.GetMinMaxLength(TrafficData.CarGroup.FastCars).max); }
		if (roadSide.heavyTrucks) { length = Mathf.Max(length, m_trafficData.GetMinMaxLength(TrafficData.CarGroup.HeavyTrucks).max); }
		if (roadSide.lightTrucks) { length = Mathf.Max(length, m_trafficData.GetMinMaxLength(TrafficData.CarGroup.LightTrucks).max); }
		if (roadSide.smallCars) { length = Mathf.Max(length, m_trafficData.GetMinMaxLength(TrafficData.CarGroup.SmallCars).max); }
		if (length == 0) { length = Mathf.Max(length, m_trafficData.GetMinMaxLength(TrafficData.CarGroup.PoliceCars).max); }
		return length;
	}


    /// <summary>Расставляет уже имеющиеся на трассе транспортные средства.</summary>
	public void SpawnTraffic(LevelData level, DB.Meta.StageMetaMivatro stageMeta)
	{
		// Clears traffic but keeps the pools. If the user setting or the stage disables traffic,
		// spawning stays off.
		ClearTraffic(false);

		bool allowTraffic = UserSettings.isTrafficEnabled && stageMeta.spawnTraffic;
		if (!allowTraffic)
			return;

		// Stage spacing and mask are set before the generator is built. Startup generation runs
		// before the periodic pass is enabled.
		SetStageDependentParams(stageMeta);
		InitTrafficGenerator(stageMeta);
		m_trafficGenerator.GenerateTrafficOnStartup();

		m_spawnTrafficEnabled = true;
	}


	/// <summary>
	/// Walks forward from minPosition in steps of stepDistance, for at most 50 track items. In each
	/// item it checks lanes 1..laneCountIn and takes the first lane that is empty or has no entry
	/// within minCarDistance of the point. offset is relative to the start of the track item.
	/// Returns false if the track runs out or the 50 steps pass without a free spot.
	/// </summary>
	public bool FindFreePosition(BaseCar forCar, float minPosition, float stepDistance, float minCarDistance, out TrackLane lane, out float offset)
	{
		float position = minPosition;
		lane = null;
		offset = 0f;
		const int maxCycles = 50;

		for (int i = 0; i < maxCycles; i++)
		{
			TrackBuilder.TrackItemInfo info = m_trackBuilder.GetNearestVisibleTrackItem(position);
			if (info == null)
				break;

			float localPosition = position - info.data.distanceFromStart;

			for (int j = 1; j <= info.instance.laneCountIn; j++)
			{
				TrackLane l = info.instance.GetLane(j);
				if(l.vehiclesCount == 0)
				{
					lane = l;
					offset = localPosition;
					return true;
				}

				LaneEntry prev = l.firstEntry;
				LaneEntry prev_next = l.firstEntry.next;
				// Stops at the first entry past localPosition, treating entries as ordered by
				// alongLane. prev starts at firstEntry, so a point before every entry is compared
				// with the first one.
				for(; prev_next != null; prev_next = prev_next.next)
				{
					if (prev_next.alongLane > localPosition)
						break;
					prev = prev_next;
				}

				// Example with minCarDistance 10 and entries at 5 and 40. Point 20 has gaps of 15
				// and 20 and is accepted. Point 12 is only 7 from 5 and is rejected.
				if ((prev == null || Mathf.Abs(prev.alongLane - localPosition) >= minCarDistance) && (prev_next == null || Mathf.Abs(prev_next.alongLane - localPosition) >= minCarDistance))
				{
					lane = l;
					offset = localPosition;
					return true;
				}
			}

			position += stepDistance;
		}

		return false;
	}

	public void OnCarPositionUpdated(BaseCar car)
	{
		if(m_trafficGenerator != null)
		{
			m_trafficGenerator.OnCarPositionUpdated(car);
		}
	}

	/// <summary>
	/// Dependencies are injected before any of them is used. TrafficData is initialized, and then
	/// the global parameters may override the inspector distances.
	/// </summary>
	void Awake()
	{
		DependencyInjector.MakeDependenciesInjected(this);
		m_trafficData.Initialize();
		ReadGlobalParams();
	}


	
	/// <summary>
	/// The colour is picked from rivalCarsColors with the level's stable random. The rubber curve
	/// is tuned by ratingDelta. The car is added to m_rivals before its speed map and OnSpawn.
	/// </summary>
	RivalCar SpawnRivalCar(int carId, StartPosition startPosition, DB.Meta.RivalsBehaviourModelMeta behaviourModelMeta, float aiCopyRatioMultiplier, int ratingDelta)
	{
		Color carColor = DynamicModels.CurrentLevelData.LevelStableRandom<Color>(m_trafficData.rivalCarsColors);
		var rival = m_carFactory.CreateRivalCar(carId, carColor, behaviourModelMeta.id);
		if (behaviourModelMeta != null)
		{
			var curve = DB.RatingUtility.GetTunedRubberTargetCurve(behaviourModelMeta, ratingDelta, RaceContextData.lastRaceType);
			rival.InitBehaviourModel(behaviourModelMeta, curve);
		}
		rival.aiCopyRatioMultiplier = aiCopyRatioMultiplier;

		if (startPosition != null)
		{
			startPosition.Apply(rival.baseCar);
		}

		m_rivals.Add(rival);
		SetSpeedMap(rival.racerCar);
		InvokeOnSpawn(rival.baseCar);

		return rival;
	}

	void DespawnRivalCar(RivalCar rivalCar)
	{
		// Only a car still in m_rivals is announced and destroyed, so repeated calls do nothing.
		if(m_rivals.Remove(rivalCar))
		{
			InvokeOnDespawn(rivalCar.baseCar);
			Destroy(rivalCar);
		}
	}

	void InvokeOnSpawn(BaseCar baseCar)
	{
		// DontRequireReceiver means a car with no OnSpawn method raises no error.
		baseCar.SendMessage(OnSpawnMethodName, SendMessageOptions.DontRequireReceiver);
	}

	void InvokeOnDespawn(BaseCar baseCar)
	{
		baseCar.SendMessage(OnDespawnMethodName, SendMessageOptions.DontRequireReceiver);
	}

	void ReadGlobalParams()
	{
		if (m_useGlobalParams)
		{
			var param = GlobalParams.instance.trafficSpawnParams;

			m_frontSpawnDistance = param.frontSpawnDistance;
			m_backSpawnDistance = param.backSpawnDistance;
			m_frontDespawnDistance = param.frontDespawnDistance;
			m_backDespawnDistance = param.backDespawnDistance;
			m_startupSpawnMinRadius = param.startupSpawnMinRadius;
		}
	}

	void SetStageDependentParams(DB.Meta.StageMetaMivatro stageMeta)
	{
		// Example: trafficBlockLen 300 and 6 cars gives a gap of 50.
		m_deltaSpawnDistance = stageMeta.trafficCarCount > 0 ? (float)stageMeta.trafficBlockLen / (float)stageMeta.trafficCarCount : 0f;
		m_deltaSpawnDistanceOpp = stageMeta.trafficOppoCarCount > 0 ? (float)stageMeta.trafficBlockLen / (float)stageMeta.trafficOppoCarCount : 0f;
		m_carGroupMask = DB.Meta.StageMetaExt.GetCarGroupMask(stageMeta);
	}


	void InitTrafficGenerator(StageMetaMivatro stageMeta)
	{
		List<TrafficGenSector> sectors = stageMeta.trafficSectors;

		// The generator is created and initialized even when sectors are missing. That case is
		// only logged.
		m_trafficGenerator = new TrafficGenerator();
		if (sectors == null || sectors.Count == 0)
		{
			Trace.LogError("Incorrect Traffic Sectors in StageMetaMivatro: " + stageMeta.name);
		}
		m_trafficGenerator.Init(this, stageMeta);
	}


	void PreloadCars(TrafficData.CarData[] carsData, int quantity = 1)
	{
		// Preloaded instances get no parent. By default there is one per prefab.
		Transform parent = null;
		for (int i = 0, n = carsData.Length; i < n; i++)
		{
			TrafficData.CarData carData = carsData[i];
			if(carData.spawnChance > 0)
			{
				ItemPool<BaseCar> pool = RequestPool(carData.prefab);
				pool.Preload(quantity, parent);
			}
		}
	}


	/// <summary>
	/// Out-of-range cars are despawned first, then the generator fills up to the front spawn
	/// distance. The legacy spawner runs when there is no generator or its Update returns false.
	/// </summary>
	void UpdateTraffic()
	{
		float playerCarDistance = GetPlayerDistance();
		DespawnTraffic(playerCarDistance);

		float farthestInSpawnDistance = playerCarDistance + m_frontSpawnDistance;

		bool done = m_trafficGenerator != null && m_trafficGenerator.Update(farthestInSpawnDistance);

		if (!done)
		{
			LegacySpawnTraffic(playerCarDistance);
		}
	}

	/// <summary>
	/// There are three attempts: behind the player in forward lanes, ahead in forward lanes, and
	/// ahead in opposite lanes. Each keeps its own lane memory.
	/// </summary>
	void LegacySpawnTraffic(float playerCarDistance)
	{
		BaseCar fwdMin, fwdMax, oppMin, oppMax;
		GetBorderCars(out fwdMin, out fwdMax, out oppMin, out oppMax);

		//Логически следующие TryLegacySpawnTrafficCar должны быть разнесены, но в силу условий и алгоритмов их поведения они "убивают" друг друга 
		//      (здесь основное условие это наличие MaxCar, когда она не выполняется ! ), то есть спавн в выбраннной точке трасы смещается в bestDist вдоль направления трасы
		TryLegacySpawnTrafficCar(playerCarDistance - m_backSpawnDistance, true, false, fwdMin, fwdMax, ref m_prevRandomLaneIndex1);
		TryLegacySpawnTrafficCar(playerCarDistance + m_frontSpawnDistance, true, true, fwdMin, fwdMax, ref m_prevRandomLaneIndex2);
		TryLegacySpawnTrafficCar(playerCarDistance + m_frontSpawnDistance, false, true, oppMin, oppMax, ref m_prevRandomLaneIndex3);
	}


	/// <summary>
	/// Keeps cars whose position is valid and lies between player minus the back distance and
	/// player plus the front distance. With the player at 1000 and both distances at 100, that is
	/// 900 to 1100. Cars in range are offered to the generator's own despawn check, and the loop
	/// runs backwards because despawning removes entries.
	/// </summary>
	void DespawnTraffic(float playerCarDistance)
	{
		float behindDistance = playerCarDistance - m_backDespawnDistance;
		float farthestInDespawnDistance = playerCarDistance + m_frontDespawnDistance;

		for(int i = m_trafficCars.Count - 1; i >= 0; i--)
		{
			BaseCar car = m_trafficCars[i];
			PositionOnTrack position = car.positionOnTrack;

			if( !position.valid || position.distanceFromStart > farthestInDespawnDistance || position.distanceFromStart < behindDistance )
			{
				DespawnTrafficCar(car);
			}
			else if(m_trafficGenerator != null)
			{
				m_trafficGenerator.TryDespawnTrafficCar(playerCarDistance + m_frontSpawnDistance, car);
			}
		}
	}

	void DespawnTraffic()
	{
		float playerCarDistance = GetPlayerDistance();
		DespawnTraffic(playerCarDistance);
	}

	void SpawnLegacyTrafficCar(TrackSpawnPoint spawnPoint, float spawnDistance)
	{
		// The mask is the lane's groups, intersected with the stage mask, with police excluded. An
		// active generator sector replaces it with its own mask, where a non-negative
		// laneIdDirected counts as forward.
		TrafficData.CarGroup mask = spawnPoint.lane.carGroups & m_carGroupMask & (~TrafficData.CarGroup.PoliceCars);

		if(m_trafficGenerator != null && m_trafficGenerator.isCurrentSectorActive)
		{
			mask = m_trafficGenerator.GetCarsMask(spawnPoint.lane.laneIdDirected >= 0);
		}

		SpawnLegacyTrafficCar(spawnPoint, mask);
	}

	/// <summary>
	/// Converts a track distance into a distance along the lane spline. Example: an item starting
	/// at 100 with spline length 50 and trackDistance 120 gives t 0.4. An inverse lane turns that
	/// into 0.6, and a lane length of 60 gives 36.
	/// </summary>
	public BaseCar SpawnLegacyTrafficCar(float trackDistance, int laneId, TrafficData.CarGroup carGroupMask)
	{
		TrackBuilder.TrackItemInfo info = m_trackBuilder.GetNearestVisibleTrackItem(trackDistance);
		TrackLane lane = info.instance.GetLane(laneId);

		float t = (trackDistance - info.data.distanceFromStart) / info.instance.trackSpline.length;
		t = Mathf.Clamp01(t);
		float time = lane.isInverseMove ? 1f - t : t;
		float distance = time * lane.spline.length;

		var tsp = new TrackSpawnPoint() { distance = distance, lane = lane };
		var car = SpawnLegacyTrafficCar(tsp, carGroupMask);
		return car;
	}

	/// <summary>
	/// Returning true means skip the spawn. Fewer than 5 free slots below maxCarsInRace always
	/// skips, police included. Otherwise police is never skipped. Non-police cars are skipped
	/// randomly once free slots drop below leftCarsDownSpawnChance: with spawnChanceValue 70, draws
	/// 71 to 99 skip, which is 29 of 100.
	/// </summary>
	bool IsCanSkipSpawn(bool isPolice)
	{
		var leftCarsCount = m_trafficData.maxCarsInRace - trafficCarsCount;

		if (leftCarsCount < 5)
		{
			return true;
		}

		if (isPolice)
		{
			return false;
		}

		if(leftCarsCount < m_trafficData.leftCarsDownSpawnChance && UnityEngine.Random.Range(0, 100) > m_trafficData.spawnChanceValue)
		{
			return true;
		}

		return false;
	}

	BaseCar SpawnLegacyTrafficCar(TrackSpawnPoint point, TrafficData.CarGroup carGroupMask)
	{
		if (carGroupMask == 0)
			return null;

		// True when the mask includes police, which exempts the spawn from the random skip.
		var carSpawnAllow = !((carGroupMask & TrafficData.CarGroup.PoliceCars) == 0);
		if (IsCanSkipSpawn(carSpawnAllow))
		{
			return null;
		}

		float? speedLimit;
		Color? bodyColor;
		BaseCar prefab = m_trafficData.GetRandomCarPrefab(carGroupMask, out speedLimit, out bodyColor);

		BaseCar car = CreateTrafficCar(prefab);
		m_trafficCars.Add(car);

		if (bodyColor != null)
		{
			CarUtils.SetBodyColor(car, bodyColor.Value);
		}

		// The default is 90 km/h unless the chosen prefab data gives a limit, and the global
		// multiplier scales either value. The car starts already moving along the spawn direction
		// at that speed.
		float autopilotSpeed = CarUtils.KPH2MPS(90);
		if (speedLimit != null)
		{
			autopilotSpeed = CarUtils.KPH2MPS(speedLimit.Value);
		}
        autopilotSpeed *= GlobalParams.instance.trafficSpawnParams.speedLimitMultiplier;
		car.autoPilot.targetSpeedMPS = autopilotSpeed;
		// The handler is removed in DespawnTrafficCar. Without that, a recycled instance would
		// collect a second subscription when it is spawned again.
		car.autoPilot.NoPathEvent += NoPathEventHandler;
		Vector3 p, f;
		point.GetWorldPosition(out p, out f);

		float speed = autopilotSpeed;
		car.SetSpawnPosition(p, Quaternion.LookRotation(f), f * speed);
		InvokeOnSpawn(car);

		return car;
	}

	public void DespawnTrafficCar(BaseCar car)
	{
		// Only cars still in the list are processed, so a second call for the same car does
		// nothing.
		if (m_trafficCars.Remove(car))
		{
			car.autoPilot.NoPathEvent -= NoPathEventHandler;
			InvokeOnDespawn(car);
			DestroyTrafficCar(car);
		}
	}

	BaseCar CreateTrafficCar(BaseCar prefab)
	{
		ItemPool<BaseCar> pool = RequestPool(prefab);
		BaseCar car = pool.Instantiate();
		// The instance-to-pool entry is overwritten when a pooled instance is handed out again.
		m_instance2pool[car] = pool;
		return car;
	}

	/// <summary>
	/// Cars with a recorded pool go back to it. Any other car is destroyed.
	/// </summary>
	void DestroyTrafficCar(BaseCar car)
	{
		ItemPool<BaseCar> pool;
		if(m_instance2pool.TryGetValue(car, out pool))
		{
			pool.Recycle(car);
		}
		else
		{
			Destroy(car);
		}
	}

	void NoPathEventHandler(BaseCar car)
	{
		DespawnTrafficCar(car);
	}

	/// <summary>
	/// Creates a pool lazily, once per prefab, and pool instances are built through CarFactory.
	/// </summary>
	ItemPool<BaseCar> RequestPool(BaseCar prefab)
	{
		ItemPool<BaseCar> pool;
		if (!m_prefab2pool.TryGetValue(prefab, out pool))
		{
			pool = new ItemPool<BaseCar>(prefab, CreateTrafficCarFromPrefab);
			m_prefab2pool.Add(prefab, pool);
		}
		return pool;
	}

	BaseCar CreateTrafficCarFromPrefab(BaseCar prefab)
	{
		return m_carFactory.CreateTrafficCarFromPrefab(prefab);
	}
	


	/// <summary>
	/// Finds, in one pass, the nearest and farthest traffic car by distanceFromStart for each
	/// direction. A direction with no cars leaves both of its results null.
	/// </summary>
	void GetBorderCars(out BaseCar fwdMin, out BaseCar fwdMax, out BaseCar oppMin, out BaseCar oppMax)
	{
		fwdMin = null;
		fwdMax = null;
		oppMin = null;
		oppMax = null;

		float fwdMinDist = float.MaxValue;
		float fwdMaxDist = float.MinValue;
		float oppMinDist = float.MaxValue;
		float oppMaxDist = float.MinValue;

		for (int i = 0, n = m_trafficCars.Count; i < n; i++)
		{
			BaseCar car = m_trafficCars[i];
			bool isInOppositeWay = car.positionOnTrack.isInOppositeWay;
			float d = car.positionOnTrack.distanceFromStart;

			if (!isInOppositeWay)
			{
				if (d < fwdMinDist)
				{
					fwdMinDist = d;
					fwdMin = car;
				}

				if (d > fwdMaxDist)
				{
					fwdMaxDist = d;
					fwdMax = car;
				}
			}
			else
			{
				if (d < oppMinDist)
				{
					oppMinDist = d;
					oppMin = car;
				}

				if (d > oppMaxDist)
				{
					oppMaxDist = d;
					oppMax = car;
				}
			}
		}
	}


	/// <summary>
	/// A front spawn needs the farthest car at least deltaSpawnDistance behind the point. A back
	/// spawn needs the nearest car at least that far ahead. Example: with delta 50, a point at 1080
	/// and the farthest car at 1040, the gap of 40 skips the spawn.
	/// </summary>
	void TryLegacySpawnTrafficCar(float spawnDistance, bool isForwardDir, bool isFrontCar, BaseCar minCar, BaseCar maxCar, ref int prevRandomLaneIndex)
	{
		float deltaSpawnDistance = isForwardDir ? m_deltaSpawnDistance : m_deltaSpawnDistanceOpp;

		if (isFrontCar && maxCar != null)
		{
			float maxCarDist = maxCar.positionOnTrack.distanceFromStart;
			if (spawnDistance < maxCarDist // the car is still behind
				|| spawnDistance - maxCarDist < deltaSpawnDistance) // the car is still too close
			{
				return;
			}
		}

		if (!isFrontCar && minCar != null)
		{
			float minCarDist = minCar.positionOnTrack.distanceFromStart;
			if (spawnDistance > minCarDist // the car is still ahead
				|| minCarDist - spawnDistance < deltaSpawnDistance) // the car is still too close
			{
				return;
			}
		}

		TrackBuilder.TrackItemInfo info = m_trackBuilder.GetNearestVisibleTrackItem(spawnDistance);
		TrackSpawnPoint spawnPoint = m_trackBuilder.GetRandomSpawnPoint(info, spawnDistance, isForwardDir, ref prevRandomLaneIndex);

		SpawnLegacyTrafficCar(spawnPoint, spawnDistance);
	}


	/// <summary>
	/// Each timer fires on the first frame its accumulated time exceeds m_updateRate and then
	/// resets to 0, dropping any leftover. The generator's OnFinishUpdate runs every frame
	/// regardless of either flag.
	/// </summary>
	void Update()
	{
		float dt = Time.deltaTime;

		if (m_spawnTrafficEnabled)
		{
			m_spawnTrafficTimer += dt;
			if (m_spawnTrafficTimer > m_updateRate)
			{
				m_spawnTrafficTimer = 0;
				UpdateTraffic();
			}
		}

		if (m_despawnTrafficEnabled)
		{
			m_despawnTrafficTimer += dt;
			if (m_despawnTrafficTimer > m_updateRate)
			{
				m_despawnTrafficTimer = 0;
				DespawnTraffic();
			}

		}

		if (m_trafficGenerator != null)
		{
			m_trafficGenerator.OnFinishUpdate();
		}
	}

	/// <summary>
	/// The speed map is set only while a RaceGameCtx instance exists.
	/// </summary>
	void SetSpeedMap(RacerCar racerCar)
	{
		var raceGameCtx = RaceGameCtx.instance;
		if(raceGameCtx != null)
		{
			racerCar.baseCar.speedMap = raceGameCtx.speedMapCalculator.GetSpeedMap(racerCar.baseCar);
		}
	}
}

/// <summary>
/// Recolours the visible selected car when player data from the server is applied. It uses the
/// car's custom colour when customColorId is not -1, otherwise the car's default colour, and a
/// colour id with no meta leaves the car unchanged. The event subscription lasts from Start to
/// OnDestroy.
/// </summary>
public class CarSyncRepainter : MonoBehaviour
{
	void Start()
	{
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.EventHappened += OnSynchronized;
	}

	void OnSynchronized(Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent playerDataDownloadedFromServerEvent)
	{
		var carSelection = DynamicModels.DynamicModelManager.Get<DynamicModels.CarSelection>();
		if(carSelection != null)
		{
			var customizeCar = carSelection.visibleCar.GetComponent<CustomizeCar>();
			var carsSaveData = DI.DependencyInjector.Resolve<SaveData.SaveDataProxy>().Get<SaveData.PlayerCarsSaveData>();
			// The pattern match skips the repaint when there is no current car id.
			if (carSelection.currentCarId is int currentCarId)
			{
				var carPref = carsSaveData.GetCarPrefs(currentCarId);


				var model = DI.DependencyInjector.Resolve<DB.BaseModel>();
				if (carPref.customColorId != -1)
				{
					LoadColorAndSetIfNotNull(model, customizeCar, carPref.customColorId);
				}
				else
				{
					var playerCarMetaMivatro = model.GetById<DB.Meta.PlayerCarMetaMivatro>(currentCarId);
					if (playerCarMetaMivatro != null)
					{
						LoadColorAndSetIfNotNull(model, customizeCar, playerCarMetaMivatro.defaultColorId);
					}
				}
			}
		}
	}


	void LoadColorAndSetIfNotNull(DB.BaseModel model, CustomizeCar customizeCar, int colorId)
	{
		var color = model.GetById<DB.Meta.CarColorMetaMivatro>(colorId);
		if (color != null)
		{
			customizeCar.SetCarColor(color);
		}
	}

	void OnDestroy()
	{
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnSynchronized;
	}
}
