/*
 * Builds car objects from Resources prefabs (player, garage, rival and ghost cars) or from a given
 * prefab (traffic cars), and equips each kind with the components and physics setup it needs.
 * Every instance goes through InstantiatePrefab, which preloads its textures. PrepareBaseCar runs
 * for all but ghost cars, PrepareRacerCar for player and rival cars, and GetPlayerCar then adds
 * player-only parts, mesh batching, shadows, upgrades and customization. Garage cars are loaded
 * asynchronously, one at a time, without gameplay components. Dependencies are injected in Awake,
 * before any creation call.
 */
using System.Collections;
using UnityEngine;
using DI;
using DB;
using DB.Meta;
using DB.Globals;
using SaveData;
using Prefs;
using Rendering;

public class CarFactory : MonoBehaviour {
  public const string PlayerCarsFolder = "Prefabs/Cars/";
  public const string RivalCarsFolder = "Prefabs/AICars/";
  public const string GhostCarsFolder = "Prefabs/GhostCars/";
  public const string GhostCar = "GhostCar";

  [Dependency] private BaseModel m_model;
  [Dependency] private UpgradeService m_carUpgradeService;

  /// <summary>
  /// Holds the running garage load so that a newer request can stop it.
  /// </summary>
  private Coroutine m_loadingCoroutine;

  /// <summary>
  /// Loaded on first use by GetPlayerCar and reused for every later car.
  /// </summary>
  private BatchMeshConfig m_carBatchMeshConfig;

  public BaseCar CreateGhostCar(int carId) {
    // The ghost prefab path is fixed. The instance gets no further preparation, and null is
    // returned if the prefab cannot be loaded.
    var path = GhostCarsFolder + GhostCar;
    return LoadAndInstantiatePrefab(path);
  }

  public RivalCar CreateRivalCar(int carId, Color color, int behaviourId) {
    RivalCar rivalCar = null;
    var meta = m_model.GetById<RivalCarMetaMivatro>(carId);
    string path = RivalCarsFolder + meta.prefabName;
    var baseCar = LoadAndInstantiatePrefab(path);
    rivalCar = PrepareRivalCar(baseCar, color, behaviourId);
    return rivalCar;
  }

  public PlayerCar CreatePlayerCar(int carId, PlayerCarAdvancedSpawnParams spawnParams = null, bool isPolice = false) {
    PlayerCar playerCar = null;
    var saveData = DependencyInjector.Resolve<SaveDataProxy>();
    var carPrefs = saveData.Get<PlayerCarsSaveData>().GetCarPrefs(carId);
    PlayerCarMetaMivatro carMeta = m_model.GetById<PlayerCarMetaMivatro>(carId);

    // Returns null, with an error logged, when the id has no saved prefs or no meta. It also
    // returns null when the prefab fails to load.
    if (carPrefs == null || carMeta == null) {
      Trace.LogError("Invalid car id: " + carId);
      return null;
    }

    var path = PlayerCarsFolder + carMeta.prefabName;

    var baseCar = LoadAndInstantiatePrefab(path);
    if (baseCar) {
      playerCar = GetPlayerCar(baseCar, carMeta, carPrefs, false, spawnParams, isPolice);
    }

    return playerCar;
  }

  public void CreateGarageCarAsync(int carId, System.Action<PlayerCar> onDone, bool isPolice = false) {
    // Stopping the earlier load means its onDone is never called, so only the latest request
    // delivers a car.
    if (m_loadingCoroutine != null) {
      StopCoroutine(m_loadingCoroutine);
      m_loadingCoroutine = null;
    }

    var saveData = DependencyInjector.Resolve<SaveDataProxy>();
    var playerCarPrefs = saveData.Get<PlayerCarsSaveData>().GetCarPrefs(carId);
    var playerCarMeta = m_model.GetById<PlayerCarMetaMivatro>(carId);
    string path = PlayerCarsFolder + playerCarMeta.prefabName;

    // onDone runs only if the prefab loads; a failed load never calls it.
    m_loadingCoroutine = StartCoroutine(LoadAndInstantiatePrefabAsync(path, carId, (newCar) => {
      var playerCar = GetPlayerCar(newCar, playerCarMeta, playerCarPrefs, true, null, isPolice);
      onDone(playerCar);
    }));
  }

  public BaseCar CreateTrafficCarFromPrefab(BaseCar prefab) {
    // Traffic cars come from a prefab reference rather than a Resources path.
    var newCar = InstantiatePrefab(prefab);
    return GetTrafficCar(newCar);
  }

  void Awake() {
    DependencyInjector.MakeDependenciesInjected(this);
    // OnLowMemory unloads unused assets whenever the platform reports low memory.
    Application.lowMemory += OnLowMemory;
  }

  void PrepareBaseCar(BaseCar car, bool isGarageCar) {
    // Garage cars skip the simple ray tracer, shadowmap receiver and particle handler. Every car
    // still gets the shadow plane and has the displacement map turned off.
    if (!isGarageCar) {
      car.SetSimpleRayTracer();
      car.GetOrAddComponent<Rendering.ShadowmapRendererReciever>();
      car.GetOrAddComponent<CarParticlesWorldHandler>();
    }

    car.GetOrAddComponent<CarShadowPlane>();

    car.pelvaLix.useDispMap = false;
  }

  void PrepareRacerCar(RacerCar car, bool isGarageCar) {
    // Only racing cars get track reset, skidmarks, the trick detector child and nitro recovery.
    if (!isGarageCar) {
      car.GetOrAddComponent<CarResetToTrack>();
      car.GetOrAddComponent<SkidmarksFloating>();

      var trickDetectorGo = new GameObject("Trick Detector");
      car.gameObject.AddChildResetPRS(trickDetectorGo);
      trickDetectorGo.AddComponent<TrickDetector>().Init(car);

      car.GetOrAddComponent<CarNitroRecovery>();
    }

    // This method should be called even if it's a garage car.
    car.baseCar.PreparePhysicsInterpolator(isGarageCar);
  }

  BaseCar GetTrafficCar(BaseCar car) {
    PrepareBaseCar(car, false);
    var pelvaLix = car.pelvaLix;
    pelvaLix.gearShifting = PelvaLix.GearShiftType.Auto;
    pelvaLix.useTC = true;
    pelvaLix.useABS = true;

    // Non-cop traffic gets a collider scaler and lighter physics. For example, a 1500 mass becomes
    // 750.
    if (!car.GetComponent<CopCar>()) {
      car.GetOrAddComponent<BoxColliderScaler>();
      ModifyMass(car, 0.5f, 2000);
    }

    CarUtils.SetTrafficPhysicsMode(car);
    CarUtils.SetControlAsTraffic(car);

    return car;
  }

  PlayerCar GetPlayerCar(BaseCar car, PlayerCarMetaMivatro carMeta, PlayerCarPrefs carData, bool isGarageCar,
    PlayerCarAdvancedSpawnParams spawnParams = null, bool isPolice = false) {
    PrepareBaseCar(car, isGarageCar);

    // This replaces the simple ray tracer that PrepareBaseCar set on non-garage cars, so it must
    // stay after that call.
    CarUtils.SetAdvancedPhysicsMode(car);
    car.ResetToDefaultRayTracer();

    var racerCar = car.GetOrAddComponent<RacerCar>();
    PrepareRacerCar(racerCar, isGarageCar);

    var playerCar = car.GetOrAddComponent<PlayerCar>();
    playerCar.meta = carMeta;

    if (isGarageCar) {
      car.pelvaLix.ShutdownEngine();
      // Freezing X and Z keeps the garage car in place while leaving vertical movement and
      // rotation free.
      car.cachedRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
    } else {
      var trickSoundGo = new GameObject("Trick Sound");
      playerCar.gameObject.AddChildResetPRS(trickSoundGo);
      trickSoundGo.AddComponent<CarTrickSoundPlayer>();

      playerCar.gameObject.GetOrAddComponent<PlayerCarSplineLinker>();
      playerCar.gameObject.GetOrAddComponent<PlayerRespawner>();
      playerCar.gameObject.GetOrAddComponent<PlayerCarGlobalEvents>();
      playerCar.gameObject.GetOrAddComponent<PlayerCarCollisionHandler>();
      AddDriver(playerCar);
    }

    var batchMesh = car.GetOrAddComponent<BatchMesh>();
    if (m_carBatchMeshConfig == null) {
      m_carBatchMeshConfig = Resources.Load<BatchMeshConfig>("Car");
    }
    batchMesh.config = m_carBatchMeshConfig;
    batchMesh.Batch();

    car.GetOrAddComponent<CarDynamicShadow>();

    AddBlobShadow(car);

    // Spawn params force a given upgrade level instead of the saved upgrades.
    if (spawnParams != null) {
      UpgradeCarToSpecificLevelOnce(playerCar, spawnParams.upgradesLevel);
    } else {
      ApplyUpgrades(playerCar);
    }
    ApplyCustomization(playerCar, carData, isPolice);
    // Police vinyl and flashing light are applied after ApplyCustomization has set the police
    // color, and only when the meta defines a police visual.
    if (isPolice && carMeta.policeVisual != null) {
      ApplyVinyl(playerCar, carMeta.policeVisual.vinylData);
      ApplyFlashingLight(playerCar, carMeta.policeVisual.flashingLightData);
    }
    return playerCar;
  }

  RivalCar PrepareRivalCar(BaseCar car, Color color, int behaviourId) {
    PrepareBaseCar(car, false);
    var pelvaLix = car.pelvaLix;

    pelvaLix.gearShifting = PelvaLix.GearShiftType.Auto;
    pelvaLix.useTC = true;
    pelvaLix.useABS = true;

    CarUtils.SetTrafficPhysicsMode(car);

    var racerCar = car.GetOrAddComponent<RacerCar>();

    PrepareRacerCar(racerCar, false);
    // This marker is later destroyed by CarHealth.Set if that component is set up on the car.
    AddCarPositionMarker(racerCar, behaviourId);

    var rivalCar = car.GetOrAddComponent<RivalCar>();

    // Rivals share the traffic driving aids and physics mode but also get racer components and a
    // body color.
    CarUtils.SetBodyColor(car, color);

    return rivalCar;
  }

  BaseCar InstantiatePrefab(BaseCar prefab) {
    BaseCar car = Instantiate(prefab);
    // Textures are preloaded only when instantiation produced an object.
    if (car) {
      TexturePreloader.PreloadObject(car.gameObject);
    }
    return car;
  }

  BaseCar LoadAndInstantiatePrefab(string path) {
    BaseCar car = null;

    // An empty path or a missing prefab yields null.
    if (!string.IsNullOrEmpty(path)) {
      var prefab = Resources.Load<BaseCar>(path);
      if (prefab) {
        car = InstantiatePrefab(prefab);
      }
    }

    return car;
  }

  /// <summary>
  /// The context menu entry lets the low-memory handling be triggered from the inspector.
  /// </summary>
  [ContextMenu("Simulate LowMemory")]
  void OnLowMemory() {
    Resources.UnloadUnusedAssets();
  }

  IEnumerator LoadAndInstantiatePrefabAsync(string path, int carId, System.Action<BaseCar> OnDone) {
    if (!string.IsNullOrEmpty(path)) {
      var request = Resources.LoadAsync<BaseCar>(path);
      // Waits until the asynchronous load finishes before reading the asset.
      yield return request;
      var prefab = request.asset as BaseCar;
      if (prefab) {
        var car = InstantiatePrefab(prefab);
        OnDone(car);
      }
    }

    yield break;
  }

  //sets up the blob shadow
  void AddBlobShadow(BaseCar car) {
    var prov = CarResourceProvider.instance;
    if (prov && prov.blobShadowPrefab) {
      var prefab = Instantiate(prov.blobShadowPrefab);
      car.gameObject.AddChildResetPRS(prefab);
    }
  }

  void AddDriver(PlayerCar playerCar) {
    var prov = CarResourceProvider.instance;
    var customizeCar = playerCar.GetComponent<CustomizeCar>();
    // No driver is attached unless the provider, its driver prefab and a CustomizeCar component
    // all exist.
    if (prov && prov.driverPrefab && customizeCar) {
      var prefab = Instantiate(prov.driverPrefab);
      customizeCar.AttachDriver(prefab);
    }
  }

  void UpgradeCarToSpecificLevelOnce(PlayerCar car, TotalUpgradeLevel upgradesLevel) {
    m_carUpgradeService.UpgradeCarToSpecificLevelOnce(car, upgradesLevel);
  }

  void ApplyUpgrades(PlayerCar car) {
    m_carUpgradeService.ApplyCarUpgrades(car);
  }

  void ApplyCustomization(PlayerCar car, PlayerCarPrefs carData, bool isPolice = false) {
    CustomizeCar carCustomizer = car.GetComponent<CustomizeCar>();
    if (carCustomizer) {
      // A saved custom color above 0 wins over the meta default, and police mode overrides both.
      // For example, custom 0 with default 3 gives 3.
      var carColorId = carData.customColorId > 0 ? carData.customColorId : car.meta.defaultColorId;
      if (isPolice) {
        carColorId = GlobalParams.instance.policeModeParams.carColorId;
      }
      CarColorMetaMivatro carColor = m_model.FindById<CarColorMetaMivatro>(carColorId);
      // An unknown color id leaves the car's current color unchanged.
      if (carColor != null) {
        carCustomizer.SetCarColor(carColor);
      }

      // Wheel caps are applied only for a default id above 0. An id with no meta logs an error
      // instead.
      if (car.meta.defaultWheelCapId > 0) {
        var wheelCaps = m_model.GetById<WheelRimMeta>(car.meta.defaultWheelCapId);
        if (wheelCaps != null) {
          carCustomizer.SetWheelCaps(wheelCaps);
        }
        else {
          Trace.LogError("Cannot find wheel caps id = " + car.meta.defaultWheelCapId + " for car " + car.name);
        }
      }
    }
  }

  void ApplyVinyl(PlayerCar car, DB.Meta.SmallSerializables.VisualVinylData vinylData) {
    CustomizeCar carCustomizer = car.GetComponent<CustomizeCar>();
    if (carCustomizer != null) {
      carCustomizer.SetVinyl(vinylData);
    }
  }

  void ApplyFlashingLight(PlayerCar car, DB.Meta.SmallSerializables.VisualFlashingLightData flashingLightData) {
    CustomizeCar carCustomizer = car.GetComponent<CustomizeCar>();
    if (carCustomizer != null) {
      carCustomizer.SetFlashingLight(flashingLightData);
    }
  }

  void AddCarPositionMarker(RacerCar car, int behaviourId) {
    var prov = CarResourceProvider.instance;
    if (prov && prov.carPositionMarker) {
      var obj = Instantiate(prov.carPositionMarker);
      obj.Attach(car, behaviourId);
    }
  }

  void ModifyMass(BaseCar baseCar, float mult, float max) {
    var desc = baseCar.GetBaseDesc();

    float mass = desc.pelvaLixDesc.weight.mass;
    mass *= mult;
    mass = Mathf.Min(mass, max);
    // The effective multiplier is recomputed after the cap. For example, mass 5000 times 0.5 is
    // 2500, which is capped to 2000, so the multiplier becomes 0.4.
    mult = mass / desc.pelvaLixDesc.weight.mass;

    desc.pelvaLixDesc.weight.mass = mass;
    // Brake torque and both suspensions are scaled by the same effective ratio. Each
    // sub-description is read into a local, scaled and assigned back.
    var brakeDesc = desc.pelvaLixDesc.brakes;
    brakeDesc.maxTorque *= mult;
    desc.pelvaLixDesc.brakes = brakeDesc;

    var suspDesc = desc.pelvaLixDesc.frontSuspension;
    suspDesc.stiffness *= mult;
    suspDesc.fastBump *= mult;
    suspDesc.fastRebound *= mult;
    suspDesc.slowBump *= mult;
    suspDesc.slowRebound *= mult;
    desc.pelvaLixDesc.frontSuspension = suspDesc;

    suspDesc = desc.pelvaLixDesc.rearSuspension;
    suspDesc.stiffness *= mult;
    suspDesc.fastBump *= mult;
    suspDesc.fastRebound *= mult;
    suspDesc.slowBump *= mult;
    suspDesc.slowRebound *= mult;
    desc.pelvaLixDesc.rearSuspension = suspDesc;

    // The modified description is handed back to the car here; the edits above act on the copy
    // obtained from GetBaseDesc.
    baseCar.SetBaseDesc(desc);
  }
}
