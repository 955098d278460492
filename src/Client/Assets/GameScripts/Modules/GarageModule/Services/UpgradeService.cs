using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;
using DB.Globals;
using DB.Meta;
using DB.Meta.NonStatic;
using DynamicModels;
using DynamicModels.Details;
using Skips;
using DG.Tweening;
using Prefs;
using SaveData;
using UnityEngine;
using Random = UnityEngine.Random;
using Ads;
using Utils;
using Utils.CustomEvents;
using Component = UnityEngine.Component;


public class UpgradeService : MonoBehaviour
{
    #region Dependency
    [DI.Dependency] private BaseModel m_model;
    [DI.Dependency] private TimeTracker m_timeTracker;
    [DI.Dependency] private AdsManager m_ads;
    private ContextOwner m_owner;
    private CarSelection m_carSelection;

    private Coroutine m_upgradeTickCoroutine;
    #endregion

    private readonly HashSet<int> m_ownedCarIds = new HashSet<int>();

    private int m_adskipCarId;
    private int m_cachedMaxUpgradeRating;

    // для рекламы буста на ускорение -- в общем случае так делать не нужно, но с учетом параллельного инвайта и скипа лучше не выносить в функцию
    private UpgradeName m_adskipUpgradeName;
    private int m_adskipUpgradeLevel;

    private PlayerCarsSaveData m_playerCarsSaveData;
    private CarMechanicSaveData m_mechanicsSaveData;
    private List<CarServiceUpgradeInfo> m_cachedMechanicsUpgrades;
    [DI.Dependency] private VIPService m_vipService;

    public static List<CarMechanicMetaMivatro> allMechanics { get; private set; }

    public static UpgradeService instance { get; private set; }

    public event Action<int, UpgradeName, int> UpgradeStartedEvent;
    public event Action<int, UpgradeName, int> UpgradeProcessedEvent;
    public event Action<int, UpgradeName, int> UpgradeInstalledEvent;
    public event Action<int, UpgradeName, int> UpgradeCollectedEvent;
    public event Action<int> PresetsInstalledEvent;
    public event Action<PlayerCar> ApplyCarUpgradesEvent;
    public event Action<float> UpgradeTimerChangeEvent;

    //загрузка данных
    private void Awake()
    {
        instance = this.InitInstance(instance);
        m_adskipCarId = -1;

        DI.DependencyInjector.MakeDependenciesInjected(this);
        m_carSelection = DynamicModelManager.Get<CarSelection>();

        GlobalEventSystem.GlobalEventSystem<CarPurchasedChangeEvent>.EventHappened += OnPlayerCarPurchased;
        GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnSynchronized;
        States.onEnterToNewState += OnEnterToNewState;

        var baseModel = DI.DependencyInjector.Resolve<BaseModel>();
        allMechanics = baseModel.QueryAll<CarMechanicMetaMivatro>();
        m_playerCarsSaveData = DI.DependencyInjector.Resolve<SaveDataProxy>().Get<PlayerCarsSaveData>();
        PrepareMechanicsSaveData();

        m_vipService.VIPLevelChangedEvent += OnVIPChanged;
    }

    void Start()
    {
        MigrateOldData();
        ActualOwnedCars();
        CheckUpgrades();
    }

    private void OnDestroy()
    {
        instance = this.ReleaseInstance(instance);

        StopAllCoroutines();
        GlobalEventSystem.GlobalEventSystem<CarPurchasedChangeEvent>.EventHappened -= OnPlayerCarPurchased;
        GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnSynchronized;
        States.onEnterToNewState -= OnEnterToNewState;

    }

    public void Link (ContextOwner owner)
    {
        m_owner = owner;
        CheckProcess();
        StartUpgradeTimer();
    }

    #region Loading
    private void OnSynchronized(Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent playerDataDownloadedFromServerEvent)
    {
        Load();
    }

    private void Load()
    {
        StartCoroutine(LoadCoroutine());
    }

    private IEnumerator LoadCoroutine()
    {
        m_playerCarsSaveData = DI.DependencyInjector.Resolve<SaveDataProxy>().Get<PlayerCarsSaveData>();
        PrepareMechanicsSaveData();
        yield return null;
        ActualOwnedCars();
        CheckUpgrades();
    }

    #endregion

    #region Events

    private void OnEnterToNewState(BaseState state)
    {
        if (state is WorldMapState || state is GarageGUIState)
        {
            ActualOwnedCarsAndCheckProcess();
            StartUpgradeTimer();
        }

        if (state is RaceRootState)
        {
            StopUpgradeTimer();
        }
    }

    #endregion

    #region Mechanics

    

    public static void PreCacheMechanicStates()
    {
        instance.m_cachedMechanicsUpgrades = instance.GetAllUpgrades(CarUpgradeState.InProcess);
    }

    public static CarMechanicMetaMivatro FindMechanicFromStoreItem(StoreItemMetaMivatro storeItem)
    {
        return allMechanics.Find(m => m.shopItemId == storeItem.id);
    }

    public static bool IsCheckCachedMechanicFree(int mechanicId)
    {
        if(instance.m_cachedMechanicsUpgrades == null) return false;

        return instance.m_cachedMechanicsUpgrades.Find(u => u.IsUseMechanic(mechanicId)) == null;
    }


    private void MigrateOldData()
    {
        m_playerCarsSaveData.InitCars();
    }

    public int GetMaxUpgradeRating()
    {
        if (m_cachedMaxUpgradeRating <= 0)
        {
            m_cachedMaxUpgradeRating = 0;
            var upgr = m_model.QueryAll<UpgradeMetaMivatro>();
            foreach (var upgradeData in upgr)
            {
                if(upgradeData.upgradeLevel > 5) continue;

                if (UpgradeMetaMivatro.currentlyAvailableUpgrades.IndexOf(upgradeData.upgradeName) == -1) continue;

                m_cachedMaxUpgradeRating += upgradeData.rating;
            }

            Debug.Log("Max upgrade rating addition: " + m_cachedMaxUpgradeRating);
        }

        return m_cachedMaxUpgradeRating;
    }
   

    private void CheckUpgrades()
    {
    }

    #endregion

    #region Cars

    private void OnPlayerCarPurchased(CarPurchasedChangeEvent e)
    {
        ActualOwnedCarsAndCheckProcess();
    }

    public int GetOveralCarRating(int carId)
    {
        var carData = m_playerCarsSaveData.GetCarPrefs(carId);
        if (carData.cachedRating != -1)
            return carData.cachedRating;

        return UpdateOveralCarRatingFor(carData);
    }

    private int GetUpgradeRating(int carId, CarServiceUpgradeInfo upgradeInfo)
    {
        var rating = upgradeInfo.GetCachedRating();
        if (rating == -1)
        {
            rating = 0;
            var upgrade =
                GetUpgradeByLevel<IUpgrade>(upgradeInfo.upgradeName, upgradeInfo.upgradeLevel, carId);
            if(upgrade != null)
                rating = upgrade.baseUpgradeData.rating;

            upgradeInfo.SetCachedRating(rating);
        }

        return rating;
    }

    private int UpdateOveralCarRatingFor(PlayerCarPrefs carData)
    {
        var rating = CalcOveralCarRatingFor(carData);
        carData.cachedRating = rating;
        return rating;
    }

    private int CalcOveralCarRatingFor(int carId)
    {
        var carData = m_playerCarsSaveData.GetCarPrefs(carId);
        return CalcOveralCarRatingFor(carData);
    }

    private int CalcOveralCarRatingFor(PlayerCarPrefs carData)
    {
        var carId = carData.carId;
        var rating = GetBaseCarRating(carId);

        ForCarEachUpgrade(carData,
            upgradeInfo =>
            {
                if (upgradeInfo.upgradeState == CarUpgradeState.Installed)
                {
                    rating += GetUpgradeRating(carId, upgradeInfo);
                }
            });
        return rating;
    }

    #endregion

    #region Upgrades

    /// <summary>
    /// Find upgrade in list of upgrades
    /// </summary>
    /// <param name="upgradeName">Upgrade name - type of upgrade</param>
    /// <param name="upgradeId">Level of upgrade</param>
    public T GetUpgrade<T>(UpgradeName upgradeName, int upgradeId) where T: class, IUpgrade
    {
        return m_model.carUpgrades.Get<T>(upgradeName, upgradeId);
    }

    public T GetUpgradeByLevel<T>(UpgradeName upgradeName, int upgradeLevel, int carId) where T : class, IUpgrade
    {
        return m_model.carUpgrades.GetByLevel<T>(upgradeName, upgradeLevel, carId); 
    }

    public List<T> GetUpgradesTyped<T>(UpgradeName upgradeName) where T : class, IUpgrade
    {
        return m_model.carUpgrades.GetTyped<T>(upgradeName);
    }

    /// <summary>
    /// Create and return dat of asked type of upgrade
    /// </summary>
    /// <param name="upgradeName">Asked upgrade</param>
    public List<IUpgrade> GetAllUpgradesFromDB(UpgradeName upgradeName)
    {
        
        return m_model.carUpgrades.Get(upgradeName);
    }

    /// <summary>
    /// Возвращает ID апгрейда колеса по заданному ID машины и уровню апгрейда
    /// </summary>
    public int GetWheelUpgradeIdByCarAndLevel(int carId, int upgradeLevel)
    {
        var cfg = m_model.carUpgrades.GetWheelsForCars().Find(x => x.carId == carId);

        if (cfg != null)
        {
            var maxLevelForCar = GetMaxUpgradeLevel(carId, UpgradeName.Wheels);
            if (upgradeLevel > maxLevelForCar)
            {
                Trace.LogError("Inconsistent wheel upgrade level for car " + carId);
                return 1;
            }

            switch (upgradeLevel)
            {
                case 1: return cfg.level1;
                case 2: return cfg.level2;
                case 3: return cfg.level3;
            }
        }

        return 1;
    }

    public void GetUpgradeProgress(int carId, UpgradeName upgradeName, out int currentLevel, out int maxLevel)
    {
        currentLevel = 0;
        maxLevel = 0;

        var car = m_model.GetById<PlayerCarMetaMivatro>(carId);
        if(car == null) return;

        foreach (var upgr in UpgradeMetaMivatro.currentlyAvailableUpgrades)
        {
            if(upgr != upgradeName) continue;
            maxLevel = 5;
            for (var i = 0; i < maxLevel; ++i)
            {
                if (IsUpgradeState(carId, upgradeName, i + 1, CarUpgradeState.Installed))
                {
                    currentLevel = i + 1;
                }
                else break;
            }
        }
    }



    /// <summary>
    /// Метод возвращает параметры для последнего проихзведенного апгрейда
    /// если нет апгрейдов, то возвращает null
    /// </summary>
    public T GetLastInstalledUpgrade<T>(int carId, UpgradeName upgType) where T : class, IUpgrade
    {
        var carData = m_playerCarsSaveData.GetCarPrefs(carId);

        int level = carData.upgrades.GetInstalledUpgradeLevel(upgType);
        
        if (level <= 0) return null; // нет апгрейдов
        
        var upgradeData = GetUpgradeByLevel<T>(upgType, level, carId);

        return upgradeData;
    }

    public int GetInstalledUpgradeLevel(int carId, UpgradeName upgType)
    {
        var carData = m_playerCarsSaveData.GetCarPrefs(carId);

        return carData.upgrades.GetInstalledUpgradeLevel(upgType);
    }

    public int GetOverallOwnedCarsRating()
    {
        return GetOverallOwnedCarsRatingFromSave(m_playerCarsSaveData); 
    }

    private void PrepareMechanicsSaveData()
    {
        m_mechanicsSaveData = DI.DependencyInjector.Resolve<SaveDataProxy>().Get<CarMechanicSaveData>();
        var mechanics = m_mechanicsSaveData.m_mechanics;
        for (var i = 0; i < mechanics.Count; i++)
        {
            var mech = mechanics[i];
            if (allMechanics.Find(m => m.id == mech.id) == null)
            {
                mechanics.RemoveAt(i--);
            }
            
        }

        foreach (var metaData in allMechanics)
        {
            var mech = mechanics.Find(m => m.id == metaData.id);
            if (mech == null)
            {
                mechanics.Add(new CarMechanicData
                {
                    id = metaData.id,
                    meta = metaData
                });
            }
            else
            {
                mech.meta = metaData;
            }
        }
    }

    private void CheckMechanics()
    {
        int all, used;
        var free = GetMechanicsUsageInfo(out all, out used);

    }

    public bool IsMechanicOwned(int id)
    {
        var mechanic = m_mechanicsSaveData.FindMechanic(id);
        return IsOwnedMechanic(mechanic);
    }

    public bool IsOwnedMechanic(CarMechanicData mechanic)
    {
        if (mechanic != null)
        {
            var metaData = mechanic.meta;
            if (metaData.costType == CostType.Free) return true;
            if (metaData.costType == CostType.VIP) return m_vipService.currentVIPLevel >= mechanic.meta.costValue;
            if (metaData.costType == CostType.Card) return mechanic.isPurchased;
        }

        return true;
    }

    public int GetMechanicsUsageInfo(out int free, out int used)
    {
        free = 0;
        used = 0;

        var arrMech = m_mechanicsSaveData.m_mechanics;
        PreCacheMechanicStates();

        for (var i = 0; i < arrMech.Count; i++)
        {
            var mechanic = arrMech[i];
            if (IsOwnedMechanic(mechanic))
            {
                if (IsCheckCachedMechanicFree(mechanic.id))
                    ++free;
                else ++used;
            }
        }

        return free + used;
    }

    public bool HasFreeMechanics()
    {
        int all, used;
        GetMechanicsUsageInfo(out all, out used);

        return all > 0;
    }

    public CarMechanicData FindNextFreeMechanic()
    {
        var usedMechanics = new List<int>();
        ForEachAllUpgrades(u => usedMechanics.AddOnce(u.GetUsedMechanic()));

        return m_mechanicsSaveData.m_mechanics.Find(
            m => IsOwnedMechanic(m) &&
                 usedMechanics.IndexOf(m.id) == -1);
    }

    public CarMechanicData GetUsedMechanicBy(CarServiceUpgradeInfo upgradeInfo)
    {
        return m_mechanicsSaveData.FindMechanic(upgradeInfo.mechanicId);
    }

    public CarServiceUpgradeInfo FindMechanicUpgrade(int mechanicId)
    {
        CarServiceUpgradeInfo processUpgrade = null, doneUpgrade = null;
        ForEachAllUpgrades(u =>
        {
            if (u.mechanicId == mechanicId)
            {
                if (u.upgradeState == CarUpgradeState.InProcess) processUpgrade = u;
                else if (u.upgradeState == CarUpgradeState.Processed) doneUpgrade = u;
            }
        });

        if (processUpgrade != null) return processUpgrade;

        return doneUpgrade;
    }

    public void SendMechanicsCountChangedEvent()
    {
        int free;
        int used;
        var all = GetMechanicsUsageInfo(out free, out used);

        GlobalEventSystem.GlobalEventSystem<MechanicsCountChangedEvent>.Raise(new MechanicsCountChangedEvent
        {
            freeCount = free,
            maxCount = all
        });
    }

    #endregion

    #region Services Method
    // сервисные функции для работы с машинками и апргейдами
    public int GetOverallOwnedCarsRatingFromSave(PlayerCarsSaveData playerCarsSaveData)
    {
        if(playerCarsSaveData == null) return 0;
        var rating = 0;
        var dict = playerCarsSaveData.GetCarsData();
        foreach (var kvp in dict)
        {
            var carId = kvp.Key;
            var carData = kvp.Value;
            if (carId <= 0) continue;
            if (playerCarsSaveData.IsCarPurchased(carId) == false) continue;

            rating += GetBaseCarRating(carId);
            foreach (var upgrade in UpgradeMetaMivatro.currentlyAvailableUpgrades)
            {
                if (upgrade == UpgradeName.None) continue;
                var installedUpgradeLevel = carData.upgrades.GetInstalledUpgradeLevel(upgrade);
                for (var i = 0; i < installedUpgradeLevel; ++i)
                {
                    var upgradeData = GetUpgradeByLevel<IUpgrade>(upgrade, i + 1, carId);
                    if (upgradeData == null) continue;
                    rating += upgradeData.baseUpgradeData.rating;
                }
            }
        }

        return rating;
    }

    public void ForEachAllUpgrades(Action<CarServiceUpgradeInfo> action)
    {
        var values = m_playerCarsSaveData.m_savedCarsData.Values;
        foreach (var carPrefs in values)
        {
            var arrUpg = carPrefs.upgrades.upgrades;
            for (var u = 0; u < arrUpg.Count; u++)
            {
                var upgradeInfo = arrUpg[u];
                action(upgradeInfo);
            }
        }
    }

    public void ForCarEachUpgrade(PlayerCarPrefs carData, Action<CarServiceUpgradeInfo> action)
    {
        var arrUpg = carData.upgrades.upgrades;
        for (var u = 0; u < arrUpg.Count; u++)
        {
            var upgradeInfo = arrUpg[u];
            action(upgradeInfo);
        }
    }

    public int GetBaseCarRating(int carId)
    {
        var carData = m_model.GetById<PlayerCarMetaMivatro>(carId);
        return carData != null ? carData.baseRating : 0;
    }

    public int GetMaxCarRating(int carId)
    {
        return GetBaseCarRating(carId) + GetMaxUpgradeRating();
    }

    public bool IsUpgradeInstalled(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        var carData = m_playerCarsSaveData.GetCarPrefs(carId);
        var maxUpgradeLevel = GetMaxUpgradeLevel(carId, upgradeName);
        var installedUpgradeLevel = carData.upgrades.GetInstalledUpgradeLevel(upgradeName);
        installedUpgradeLevel = Mathf.Min(installedUpgradeLevel, maxUpgradeLevel);
        return upgradeLevel <= installedUpgradeLevel;
    }

    /// <summary>
    /// Устанавливает апгрейды с заданного уровня, остальные снимает
    /// </summary>
    public bool InstallUpgrade(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        var carData = m_playerCarsSaveData.GetCarPrefs(carId);
        if (carData.isPurchased == false)
        {
            return false;
        }

        carData.InvalidateCachedRating();

        return carData.upgrades.SetInstalledUpgradeLevel(upgradeName, upgradeLevel);
    }

    /// <summary>
    /// Устанавливает апгрейд для заданного типа на максимальный уровень, игнорируя время установки
    /// </summary>
    public void FastInstallUpgradeForCar(int carId, UpgradeName type, int level = 1)
    {
        var carData = m_playerCarsSaveData.GetCarPrefs(carId);
        if (carData.isPurchased == false) return;

        carData.InvalidateCachedRating();

        carData.upgrades.SetInstalledUpgradeLevel(type, level);
        Statistics.SetUpgradeInstalled(carId, type, level);

        SaveCarUpgrades(carId);
    }

    /// <summary>
    /// Устанавливает апгрейды на полную
    /// </summary>
    public void InstallAllUpgradeForCar(int carId)
    {
        foreach (var upgradeName in UpgradeMetaMivatro.currentlyAvailableUpgrades)
        {
            if(upgradeName == UpgradeName.None) continue;
            var maxLevel = GetMaxUpgradeLevel(carId, upgradeName);
            if (InstallUpgrade(carId, upgradeName, maxLevel))
            {
                Statistics.SetUpgradeInstalled(carId, upgradeName, maxLevel);
            }
        }
        SaveCarUpgrades(carId);
    }

    public bool UninstallUpgrade(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        if (upgradeLevel > 0)
        {
            var carData = m_playerCarsSaveData.GetCarPrefs(carId);

            carData.InvalidateCachedRating();
            return carData.upgrades.SetInstalledUpgradeLevel(upgradeName, upgradeLevel-1);
        }

        return false;
    }

    public void UninstallAllUpgradeForCar(int carId, bool resetInstalling = false)
    {
        var playerData = m_playerCarsSaveData.GetCarPrefs(carId);
        var names = Enum.GetValues(typeof(UpgradeName));
        foreach (var upgradeNameObj in names)
        {
            var upgradeName = (UpgradeName) upgradeNameObj;
            if (upgradeName == UpgradeName.None) continue;
            playerData.upgrades.RemoveAllUpgrades(upgradeName);
        }

        if (resetInstalling)
        {
            playerData.upgrades.ResetUpgrades();
        }

        SaveCarUpgrades(carId);
    }

    public void UpgradeCarToSpecificLevelOnce(PlayerCar car, TotalUpgradeLevel totalUpgradeLevel)
    {
        var upgradeLvl = (int) totalUpgradeLevel;
        if (upgradeLvl <= 0) return;

        var carId = car.meta.id;
        var carUpgradeInfo = car.GetExistingComponent<CarUpgradeInfo>();
        var desc = carUpgradeInfo.minUpgrade.Clone();

        var upgradesNames = UpgradeMetaMivatro.genuineUpgradeNames;
        foreach (var upgradeName in upgradesNames)
        {
            for (var lvl = 1; lvl <= upgradeLvl; ++lvl)
            {
                var upgrade = GetUpgradeByLevel<IUpgrade>(upgradeName, lvl, carId);
                if (upgrade != null)
                {
                    upgrade.Apply(desc, carUpgradeInfo);
                }
            }
        }

        car.SetUpgradeDesc(desc);
    }

    public void ApplyCurrentCarUpgrades()
    {
        m_carSelection = DynamicModelManager.Get<CarSelection>();
        var car = m_carSelection != null ? m_carSelection.visibleCar : null;
        if (car != null)
        {
            ApplyCarUpgrades(car);
        }
    }

    public void ApplyCarUpgrades(PlayerCar car)
    {
        if (car == null) return;
        var carUpgradeInfo = car.GetExistingComponent<CarUpgradeInfo>();
        if (carUpgradeInfo == null) return;

        var desc = carUpgradeInfo.minUpgrade.Clone();

        for (var i = 0; i < UpgradeMetaMivatro.genuineUpgradeNames.Length; i++)
        {
            var upgradeName = UpgradeMetaMivatro.genuineUpgradeNames[i];
            var upgrade = GetLastInstalledUpgrade<IUpgrade>(car.meta.id, upgradeName);
            if (upgrade != null) upgrade.Apply(desc, carUpgradeInfo);
        }

        car.SetUpgradeDesc(desc);
        ApplyCarUpgradesEvent.Call(car);
    }

    public void SaveCarUpgrades(int carId)
    {
        var playerCarPrefs = m_playerCarsSaveData.GetCarPrefs(carId);
        m_playerCarsSaveData.SetCarPrefs(carId, playerCarPrefs);
    }

    public CarSpecs GetCarSpecs(PlayerCar car)
    {
        return GetCarSpecs(car, null);
    }

    /// <summary>
    /// Вычисляет характеристики машины.
    /// В данный момент это "время разгона до сотни", "максимальная скорость"
    /// </summary>
    public CarSpecs GetCarSpecs(PlayerCar car, int? carId)
    {
        float engK, engB, gearK, gearB, torqueK, torqueB, bbs, bbt;
        car.baseCar.pelvaLix.CalcMaxAccel(4, CarUtils.KPH2MPS(200f), Vector3.forward, Vector3.right, Vector3.zero, out engK, out engB, out gearK, out gearB, out torqueK, out torqueB, out bbs, out bbt);
        var g = Physics.gravity.magnitude;
        torqueB /= g;

        float maxPower, maxTorque, accelTorqueAt, steeringAngleAt;
        car.baseCar.pelvaLix.CalcMaxPowerMaxTorque(out maxPower, out maxTorque, out accelTorqueAt, out steeringAngleAt);

        return new CarSpecs
        {
            carId = car.meta.id,
            accel100 = car.baseCar.pelvaLix.CalcAccelTime(0f, CarUtils.KPH2MPS(100f)),
            topSpeed = Mathf.RoundToInt(CarUtils.MPS2KPH(car.baseCar.pelvaLix.CalcTopSpeed())),

            horsePower = maxPower,
            sideAccel = torqueB,
            rating = carId != null ? CalcOveralCarRatingFor(carId.Value) : 0
        };
    }

    /// <summary>
    /// Предыдущий апгрейд в стеке многоуровневых
    /// </summary>
    public T GetRequiredUpgradeFor<T>(int carId, UpgradeMetaMivatro upgrade, UpgradeName upgradeName) where T : class, IUpgrade
    {
        T requiredUpgradeData = null;
        if (upgrade.upgradeLevel > 1)
        {
            requiredUpgradeData = GetUpgradeByLevel<T>(upgradeName, upgrade.upgradeLevel - 1, carId);
        }

        return requiredUpgradeData;
    }

    public CarServiceUpgradeInfo GetUpgradeInProcess(int carId, UpgradeName upgradeName, int upgradeLevel = -1)
    {
        var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
        return playerCarData.upgrades.GetUpgradeInProcess(upgradeName, upgradeLevel);
    }

    public int GetUpgradeMechanicId(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
        var upgrade = playerCarData.upgrades.GetUpgrade(upgradeName, upgradeLevel);
        return upgrade != null ? upgrade.mechanicId : -1;
    }

    public void SetUpgradeMechanicId(int carId, UpgradeName upgradeName, int upgradeLevel, int mechanicId)
    {
        var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
        var upgrade = playerCarData.upgrades.GetUpgrade(upgradeName, upgradeLevel);
        if(upgrade != null) upgrade.mechanicId = mechanicId;
    }

    public CarServiceUpgradeInfo GetProcessedUpgrades(int carId, UpgradeName upgradeName, int upgradeLevel = -1)
    {
        var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
        return playerCarData.upgrades.GetProcessedUpgrades(upgradeName, upgradeLevel);
    }

    public CarServiceUpgradeInfo GetNearestUpgradeInProcess()
    {
        return GetNearestUpgradeInProcess(-1);
    }

    public CarServiceUpgradeInfo GetNearestUpgradeInProcess(int carId)
    {
        return GetNearestUpgradeInProcess(carId, UpgradeName.None);
    }

    public CarServiceUpgradeInfo GetNearestUpgradeInProcess(int carId, UpgradeName upgradeName)
    {
        var tmp = GetAllUpgrades(CarUpgradeState.InProcess, carId, upgradeName);
        CarServiceUpgradeInfo oneNearestUpgradeInfo = null;
        if (tmp.Count > 0)
        {
            oneNearestUpgradeInfo = tmp[0];
            var estTime = GetEstimateTime(oneNearestUpgradeInfo);
            foreach (var carServiceModelData in tmp)
            {
                var curEstTime = GetEstimateTime(carServiceModelData);
                if (curEstTime >= 0f && (estTime < 0f || curEstTime < estTime))
                {
                    oneNearestUpgradeInfo = carServiceModelData;
                    estTime = curEstTime;
                }
            }
        }

        return oneNearestUpgradeInfo;
    }

    public List<CarServiceUpgradeInfo> GetAllUpgrades(params CarUpgradeState[] states)
    {
        var upgrades = new List<CarServiceUpgradeInfo>();
        foreach (var state in states)
        {
            upgrades.AddRange(GetAllUpgrades(state, -1));
        }

        return upgrades;
    }

    public List<CarServiceUpgradeInfo> GetAllUpgrades(CarUpgradeState state)
    {
        return GetAllUpgrades(state, -1);
    }

    public List<CarServiceUpgradeInfo> GetAllUpgrades(CarUpgradeState state, int carId)
    {
        return GetAllUpgrades(state, carId, UpgradeName.None);
    }

    public List<CarServiceUpgradeInfo> GetAllUpgrades(CarUpgradeState state, int carId, UpgradeName upgradeName)
    {
        var upgrades = new List<CarServiceUpgradeInfo>();
        var carIdSet = carId == -1 ? m_ownedCarIds : new HashSet<int> {carId};

        foreach (var cId in carIdSet)
        {
            var playerCarData = m_playerCarsSaveData.GetCarPrefs(cId);
            upgrades.AddRange(playerCarData.upgrades.GetAllUpgrades(state, upgradeName));
        }

        return upgrades;
    }

    public int GetCarUpgradesCount(CarUpgradeState? state, int carId, UpgradeName upgradeName)
    {
        var carIdSet = carId == -1 ? m_ownedCarIds : new HashSet<int> {carId};
        var cnt = 0;

        foreach (var cId in carIdSet)
        {
            var playerCarData = m_playerCarsSaveData.GetCarPrefs(cId);
            cnt += playerCarData.upgrades.GetAllUpgradesCount(state, upgradeName);
        }

        return cnt;
    }

    public CarServiceUpgradeInfo GetFirstTimedUpgrade(CarUpgradeState state, int carId = -1)
    {
        var upgrades = GetAllUpgrades(state, carId);
        if (upgrades.Count == 0) return null;

        return upgrades.OrderBy(target => target.deliveryDateTime).ToList()[0];
    }

    public CarServiceUpgradeInfo GetLastTimedUpgrade(CarUpgradeState state, int carId = -1)
    {
        var upgrades = GetAllUpgrades(state, carId);
        if (upgrades.Count == 0) return null;

        return upgrades.OrderByDescending(target => target.deliveryDateTime).ToList()[0];
    }

    public bool HasAnyUpgradesInState(int carId = -1, params CarUpgradeState[] states)
    {
        if (carId != -1)
        {
            var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
            return playerCarData != null && playerCarData.upgrades.HasAnyUpgradeInState(states);
        }

        foreach (var cId in m_ownedCarIds)
        {
            var playerCarData = m_playerCarsSaveData.GetCarPrefs(cId);
            if (playerCarData.upgrades.HasAnyUpgradeInState(states)) return true;
        }

        return false;
    }

    public bool HasAnyUpgradesProcessed(int carId = -1)
    {
        return HasAnyUpgradesInState(carId, CarUpgradeState.Processed);
    }

    public bool HasAnyUpgradesInProcess(int carId = -1)
    {
        return HasAnyUpgradesInState(carId, CarUpgradeState.InProcess);
    }

    public bool HasAnyUpgradesInProcessOrProcessed(int carId = -1)
    {
        return HasAnyUpgradesInState(carId, CarUpgradeState.InProcess, CarUpgradeState.Processed);
    }

    public bool HasAnyLevelUpgradeInProcess(int carId, UpgradeName upgradeName)
    {
        int maxLevel = GetMaxUpgradeLevel(carId, upgradeName);

        for (int i = 0; i < maxLevel; ++i)
        {
            var upgradeInProcess = GetUpgradeInProcess(carId, upgradeName, i + 1);
            if (upgradeInProcess != null) return true;
            }
        return false;
    }

    /// <summary>
    /// Задан ли апгрейд в требуемом состоянии
    /// </summary>
    public bool IsUpgradeState(int carId, UpgradeName upgradeName, int upgradeLevel, CarUpgradeState state)
    {
        var curState = GetUpgradeState(carId, upgradeName, upgradeLevel);
        return curState == state;
    }

    /// <summary>
    /// Задан ли апгрейд в требуемом состоянии
    /// </summary>
    public CarUpgradeState GetUpgradeState(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
        var carState = playerCarData.upgrades.GetUpgradeState(upgradeName, upgradeLevel);
        if (carState != CarUpgradeState.Locked && carState != CarUpgradeState.Unlocked)
        {
            return carState;
        }

        if (upgradeLevel > 1)
        {
            carState = IsUpgradeInstalled(carId, upgradeName, upgradeLevel - 1)
                ? CarUpgradeState.Unlocked
                : CarUpgradeState.Locked;
        }
        else
        {
            carState = CarUpgradeState.Unlocked;
        }

        return carState;
    }

    public bool HasUpgradeInState(CarUpgradeState state, int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
        return playerCarData.upgrades.HasUpgradeInState(state, upgradeName, upgradeLevel);
    }

    public bool HasUpgradeInProcess(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        var upgradeInProcess = GetUpgradeInProcess(carId, upgradeName, upgradeLevel);
        return upgradeInProcess != null;
    }

    public bool HasProcessedUpgrade(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        var upgradeProcessed = GetProcessedUpgrades(carId, upgradeName, upgradeLevel);
        return upgradeProcessed != null;
    }

    public int GetSkipCost(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        var time = GetSetupTimer(carId, upgradeName, upgradeLevel);

        if (time == -1)
        {
            var upgradeData = GetUpgradeByLevel<IUpgrade>(upgradeName, upgradeLevel, carId);
            var upgrade = upgradeData != null ? upgradeData.baseUpgradeData : null;
            time = upgrade != null ? upgrade.actualSetupTime : -1;
        }

        return SkipFunction.CalculateSkipCost(time);
    }

    public void SetUpgradeCollected(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        SetUpgradeState(carId, upgradeName, upgradeLevel, CarUpgradeState.Collected);
    }

    public bool SetUpgradeInProcess(int carId, UpgradeName upgradeName, int upgradeLevel, float setupTime)
    {
        return SetUpgradeState(carId, upgradeName, upgradeLevel, CarUpgradeState.InProcess, setupTime);
    }

    public bool SetUpgradeInstalled(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        return SetUpgradeState(carId, upgradeName, upgradeLevel, CarUpgradeState.Installed);
    }

    public bool SetUpgradeState(int carId, UpgradeName upgradeName, int upgradeLevel, CarUpgradeState state, float setupTime = 0f, bool cheat = false)
    {
        if (!cheat)
        {
            if (state == CarUpgradeState.InProcess && setupTime == 0f)
            {
                return SetUpgradeState(carId, upgradeName, upgradeLevel, CarUpgradeState.Processed, setupTime, cheat);
            }
        }

        m_timeTracker = m_timeTracker ?? DI.DependencyInjector.Resolve<TimeTracker>();

        var timerName = MakeTimerName(carId, (int) upgradeName, upgradeLevel);
        var mechanicId = -1;

        if (!cheat && state == CarUpgradeState.InProcess)
        {
            var mechanic = FindNextFreeMechanic();
            if (mechanic == null)
            {
                return false;
            }

            mechanicId = mechanic.id;
            m_timeTracker.SetupTimer(timerName, Convert.ToInt64(setupTime));
        }

        var carPrefs = m_playerCarsSaveData.GetCarPrefs(carId);
        carPrefs.InvalidateCachedRating();

        carPrefs.upgrades.SetUpgradeState(upgradeName, upgradeLevel, state, setupTime, mechanicId);

        if (state == CarUpgradeState.Collected)
        {
            UpgradeCollectedEvent.Call(carId, upgradeName, upgradeLevel);
        }
        else if (state == CarUpgradeState.InProcess)
        {
            if (!m_timeTracker.DoesTimerExist(timerName))
            {
                m_timeTracker.SetupTimer(timerName, Convert.ToInt64(setupTime));
            }

            UpgradeStartedEvent.Call(carId, upgradeName, upgradeLevel);

            if (!cheat)
            {
                SendMechanicsCountChangedEvent();
            }
        }
        else if (state == CarUpgradeState.Processed)
        {
            if (m_timeTracker.DoesTimerExist(timerName))
            {
                m_timeTracker.RemoveTimer(timerName);
            }

            SendMechanicsCountChangedEvent();
        }
        else if (state == CarUpgradeState.Installed)
        {
            carPrefs.InvalidateCachedRating();

            carPrefs.upgrades.SetInstalledUpgradeLevel(upgradeName, upgradeLevel);
            Statistics.SetUpgradeInstalled(carId, upgradeName, upgradeLevel);

            UpgradeInstalledEvent.Call(carId, upgradeName, upgradeLevel);

            if (IsCurrentCar(carId))
            {
                ApplyCurrentCarUpgrades();
            }
        }
        else if (state == CarUpgradeState.Unlocked)
        {
            var cpsd = carPrefs.upgrades.FindUpgrade(upgradeName, upgradeLevel);
            if (!cheat && cpsd != null && cpsd.upgradeState == CarUpgradeState.InProcess)
            {
                if (m_timeTracker.DoesTimerExist(timerName))
                {
                    m_timeTracker.RemoveTimer(timerName);
                }
            }
        }

        if (!cheat)
        {
            m_playerCarsSaveData.SetCarPrefs(carId, carPrefs);

            var upgrade = carPrefs.upgrades.FindUpgrade(upgradeName, upgradeLevel);
            OnUpgradeProcessDone(upgrade);
        }

        return true;
    }

    #endregion

    #region PresetsUpgrades

    public void SetupPreset(int carId, string presetsName, bool useBest)
    {
        var presetsMeta = CarPresetsUtils.GetPresets(presetsName, m_model);

        if (presetsMeta == null)
        {
            Debug.LogWarningFormat(
                "[Car Presets] Upgrade Service -> SetupPreset: presetsMeta '{0}' is null! carId: {1}", presetsName,
                carId);
            return;
        }

        SetupPreset(carId, presetsMeta, useBest);
    }

    public void SetupPreset(int carId, CarPresetsMetaMivatro presetsMeta, bool useBest)
    {
        if (presetsMeta == null)
        {
            Debug.LogWarning("[Car Presets] Upgrade Service -> SetupPreset: presetsMeta is null! carId: " + carId);
            return;
        }

        var carPrefs = m_playerCarsSaveData.GetCarPrefs(carId);
        carPrefs.upgrades.SetupPresets(presetsMeta.upgrades, useBest);
        ApplyCurrentCarUpgrades();

        UpdateOveralCarRatingFor(carPrefs);

        PresetsInstalledEvent.Call(carId);
        SendMechanicsCountChangedEvent();
    }

    #endregion

    #region Timers

    private bool IsCurrentCar(int carId)
    {
        m_carSelection = m_carSelection ?? DynamicModelManager.Get<CarSelection>();
        return m_carSelection.IsCurrentCar(carId);
    }

    private float GetSetupTimer(int carId, CarServiceUpgradeInfo carUpgrade)
    {
        if (carUpgrade != null)
        {
            var timerName = MakeTimerName(carId, carUpgrade);
            if (m_timeTracker.DoesTimerExist(timerName))
            {
                return m_timeTracker.GetTimeLeft(timerName);
            }
        }

        return -1;
    }

    public float GetSetupTimer(int carId, UpgradeName type, int level)
    {
        var upgradeInProcess = GetUpgradeInProcess(carId, type, level);
        return GetSetupTimer(carId, upgradeInProcess);
    }

    public float GetSetupTimer(int carId, UpgradeName upgradeName)
    {
        var carUpgrade = GetUpgradeInProcess(carId, upgradeName);
        return GetSetupTimer(carId, carUpgrade);
    }

    public float GetSetupRatio(int carId, UpgradeName upgradeName, int level)
    {
        var upgradeInProcess = GetUpgradeInProcess(carId, upgradeName, level);
        if (upgradeInProcess != null && upgradeInProcess.setupTime > 0)
        {
            return GetSetupTimer(carId, upgradeInProcess) / upgradeInProcess.setupTime;
        }

        return 1;
    }

    #endregion Timers

#if UNITY_EDITOR || DEVELOPMENT_BUILD
    public void ForceDeliveryUpgrade(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        SetUpgradeState(carId, upgradeName, upgradeLevel, CarUpgradeState.Processed);
    }
#endif

    public void SkipAllTimeForUpgradeInProcess(int carId, UpgradeName upgradeName, int level)
    {
        var upgradeAndMechanic = GetUpgradeInProcess(carId, upgradeName, level);
        if (upgradeAndMechanic != null)
        {
            SkipTimeForUpgradeInProcess(carId, upgradeName, level, upgradeAndMechanic.setupTime);
        }
    }

    public void SkipTimeForUpgradeInProcess(int carId, UpgradeName upgradeName, int level, float timeToSkip)
    {
        var upgradeAndMechanic =
            GetUpgradeInProcess(carId, upgradeName, level);
        if (upgradeAndMechanic != null)
        {
            var timerName = MakeTimerName(carId, upgradeAndMechanic);

            if (m_timeTracker.DoesTimerExist(timerName))
            {
                var time = m_timeTracker.GetTimeLeft(timerName);
                time = Math.Max(0, Convert.ToInt64(time - timeToSkip));
                m_timeTracker.SetupTimer(timerName, time);
                if (time == 0)
                {
                    UpdateUpgrades(carId);
                }

                SaveCarUpgrades(carId);
            }
            else
            {
                UpdateUpgrades(carId); // отберет все, что надо и применит
            }
        }
    }

    public void SkipTimeForUpgradeWithAD(int carId, UpgradeName upgradeName, int level)
    {
        if (m_adskipCarId >= 0) return;
        if (HasUpgradeInProcess(carId, upgradeName, level) == false) return;
        m_adskipCarId = carId;

        m_adskipUpgradeName = upgradeName;
        m_adskipUpgradeLevel = level;

        m_ads.RewardedAdResultEvent += OnSkipWithAD;
        if (!m_ads.ShowRewardedVideoAd())
        {
            m_ads.RewardedAdResultEvent -= OnSkipWithAD;
            m_adskipCarId = -1;
        }
    }

    #region UpdateUpgrades

    private void ActualOwnedCarsAndCheckProcess()
    {
        ActualOwnedCars();
        CheckProcess();
    }

    private void ActualOwnedCars()
    {
        m_playerCarsSaveData.ForEachPurchasedAndDeliveredCar(car =>
        {
            if (!m_ownedCarIds.Contains(car.id))
            {
                m_ownedCarIds.Add(car.id);
            }
        });
    }

    private void CheckProcess()
    {
        var show = false;
        foreach (var carId in m_ownedCarIds)
        {
            if (UpdateUpgrades(carId))
            {
                show = true;
            }
        }
        if (show)
        {
            Invoke("ShowProcessUpgrades", 0.5f);
        }
    }

    private void UpdateOwnedCars()
    {
        if (m_ownedCarIds.Count > 0)
        {
            foreach (var carId in m_ownedCarIds)
            {
                UpdateUpgrades(carId);
            }
        }
    }

    private bool UpdateUpgrades(int carId)
    {
        var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
        var clearUpgrades = new List<ClearedUpgrade>();

        var carUpgrades = GetAllUpgrades(CarUpgradeState.InProcess, carId);

        if (carUpgrades.Count <= 0)
            return false;

        foreach (var upgrade in carUpgrades)
        {
            if (upgrade == null || upgrade.carId != carId) continue;

            var timerName = MakeTimerName(carId, (int) upgrade.upgradeName, upgrade.upgradeLevel);

            var timeLeft = m_timeTracker.DoesTimerExist(timerName) ? m_timeTracker.GetTimeLeft(timerName) : -1;

            if (timeLeft <= 0)
            {
                var type = upgrade.upgradeName;
                var installedLevel = playerCarData.upgrades.GetInstalledUpgradeLevel(type);
                if (upgrade.upgradeLevel > installedLevel)
                    clearUpgrades.Add(new ClearedUpgrade(carId, upgrade));
            }
        }

        foreach (var up in clearUpgrades)
        {
            SetUpgradeState(playerCarData.carId, up.name, up.level, CarUpgradeState.Processed);
        }

        return clearUpgrades.Count > 0;
    }

    private void OnUpgradeProcessDone(CarServiceUpgradeInfo upgrade)
    {
        if (upgrade != null && upgrade.upgradeState == CarUpgradeState.Processed)
        {
            MarkProcessedUpgradesAsSeen(upgrade.carId, false);

            ApplyCurrentCarUpgrades();

            UpgradeProcessedEvent.Call(upgrade.carId, upgrade.upgradeName, upgrade.upgradeLevel);

            ShowProcessUpgrades();
        }
    }

    public bool ShowProcessUpgrades()
    {
        return ShowProcessUpgrades(false);
    }

    /// <summary>
    /// показывает элемент окна апгрейда машин, если есть апгрейды в процессе
    /// </summary>
    public bool ShowProcessUpgrades(bool forcibly)
    {
        if (m_owner != null && m_owner.canvas != null)
        {
            if (forcibly)
            {
                m_owner.Push<UIMechanicsWorkshopContext>();
                return true;
            }

            if (m_owner.IsActive<UICarUpgradeDetailsPanel>())
            {
                return false;
            }

            var any = HasAnyUpgradesInState(-1, CarUpgradeState.Processed, CarUpgradeState.InProcess);
            if (any)
            {
                GameNotifyManager.instance.AddGameEvent(new GameEvent_UpgradeComplete());
                return true;
            }
        }
        return false;
    }

    #endregion

    public int GetUpgradesCount(UpgradeName upgrade)
    {
        return 5;
    }

    public void MarkProcessedUpgradesAsSeen(int carId, bool seen = true)
    {
        var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
        playerCarData.SetSeenProcessedUpgrades(seen);
        m_playerCarsSaveData.SetCarPrefs(carId, playerCarData);
    }

    public void MarkProcessedUpgradesAsSeenForAllCars()
    {
        m_playerCarsSaveData.ForEachPurchasedAndDeliveredCar(car => MarkProcessedUpgradesAsSeen(car.id));
    }

    public bool HasNotSeenProcessedUpgrades()
    {
        foreach (var car in CarServiceManager.allVisibleCars)
        {
            if (car.id != -1 && HasNotSeenProcessedUpgrades(car.id))
                return true;
        }

        return false;
    }

    public bool HasNotSeenProcessedUpgrades(int carId)
    {
        if (carId == -1) return HasNotSeenProcessedUpgrades();

        if (m_playerCarsSaveData.IsCarPurchased(carId))
        {
            var playerCarData = m_playerCarsSaveData.GetCarPrefs(carId);
            if (!playerCarData.isSeenProcessedUpgrades)
                return true;
        }

        return false;
    }

    #region Skip with ad

    private void OnSkipWithAD(CustomShowAdResult res)
    {
        m_ads.RewardedAdResultEvent -= OnSkipWithAD;
        if (res == CustomShowAdResult.Finished)
        {
            SkipTimeForUpgradeInProcess(m_adskipCarId, m_adskipUpgradeName, m_adskipUpgradeLevel,
                GlobalParams.instance.ads.upgradeSkipTimeSec);
        }

        m_adskipCarId = -1;
    }

    #endregion

    #region Upgrade Timer

    private void StartUpgradeTimer()
    {
        StopUpgradeTimer();
        m_upgradeTickCoroutine = TimeController.RunCoroutine(UpgradeTickCoroutine());
    }

    private void StopUpgradeTimer()
    {
        TimeController.EndCoroutine(m_upgradeTickCoroutine);
    }

    private IEnumerator UpgradeTickCoroutine()
    {
        const float deltaTime = 1f;
        while (true)
        {
            UpdateOwnedCars();

            UpgradeTimerChangeEvent.Call(deltaTime);

            yield return new WaitForSeconds(deltaTime);
        }
    }

    private static string MakeTimerName(int carId, CarServiceUpgradeInfo upgr) =>
        MakeTimerName(carId, (int) upgr.upgradeName, upgr.upgradeLevel);

    private static string MakeTimerName(int carId, int type, int level)
    {
        return String.Format("C{0}_U{1}_L{2}_Upgr", carId, type, level);
    }

    #endregion

    #region Helpers

    public int GetMaxUpgradeLevel(int carId, UpgradeName upgradeName)
    {
        return 5;
    }

    /// <summary>
    /// Заменить время установки на время с учетом улучшений
    /// </summary>
    public static int GetActualSetupTime(int setupTime)
    {
        if (instance != null)
        {
            setupTime = Mathf.RoundToInt(instance.m_currentUpgradeTimerFactor * setupTime);
        }
        else
        {
            Debug.LogError("Where is CarServiceManager?!");
        }

        return setupTime;
    }

    #endregion

    #region VIP

    private float m_currentUpgradeTimerFactor = 1f;

    private void OnVIPChanged(VIPLevelsMetaMivatro vipLevel, VIPLevelsMetaMivatro prevVIPLevel)
    {
        var timerFactor = VIPService.GetUpgradeDeliveryTimeDurationFactor(vipLevel);
        var prevTimerFactor = VIPService.GetUpgradeDeliveryTimeDurationFactor(prevVIPLevel);

        m_currentUpgradeTimerFactor = timerFactor;

        if (vipLevel == prevVIPLevel) return;

        var upgradesInProcess = GetAllUpgrades(CarUpgradeState.InProcess);

        foreach (var upgrade in upgradesInProcess)
        {
            var upgradeTimerName = MakeTimerName(upgrade.carId, upgrade);
            VIPService.CorrectTimer(m_timeTracker, upgradeTimerName, timerFactor, prevTimerFactor);
        }

        SendMechanicsCountChangedEvent();
    }

    public static float GetEstimateTime(CarServiceUpgradeInfo upgradeInfo)
    {
        if (instance != null)
        {
            var timerName = MakeTimerName(upgradeInfo.carId, upgradeInfo);
            if (instance.m_timeTracker.DoesTimerExist(timerName))
            {
                var estimateTime = instance.m_timeTracker.GetTimeLeft(timerName);
                return estimateTime;
            }
        }

        return -1;
    }

    #endregion

    #region Car Price Multiplier

    private float GetCarUpgradeCostMultiplier(int? carId)
    {
        var multiplier = 1f;
        if (carId == null) return multiplier;

        var car = m_model.GetById<PlayerCarMetaMivatro>((int) carId);
        if (car == null) return multiplier;

        return car.upgradePriceMultiplier;
    }

    #endregion Car Price Multiplier

    #region UpgradeRealCost

    #region UIPrice

    public int GetUpgradeCost(UpgradeName upgradeName, int upgradeLevel, int carId)
    {
        var upgrade = GetUpgradeByLevel<IUpgrade>(upgradeName, upgradeLevel, carId);
        return GetUpgradeCost(upgrade, carId);
    }

    public int GetUpgradeCost(IUpgrade upgrade, int carId)
    {
        if (upgrade != null)
        {
            var carMultiplier = GetCarUpgradeCostMultiplier(carId);
            var upgradeCost = (int)(upgrade.creditsCostInterfaceGetter * carMultiplier);
            return upgradeCost.CeilingToNearestX(50);
        }

        return 0;
    }
    #endregion

    #endregion UpgradeRealCost

    #region Services #UIUpgradePack

    public CarSpecs GetCarSpecsForPreview(UpgradeName upgradeType, int upgradeLevel)
    {
        var result = new CarSpecs();
        m_carSelection = DynamicModelManager.Get<CarSelection>();
        var carId = m_carSelection.currentCarId.Value;

        var isCurrentlyInstalled = IsUpgradeInstalled(carId, upgradeType, upgradeLevel);

        var car = m_carSelection.visibleCar;
        if (car == null) return result;

        var upgrade = GetUpgradeByLevel<IUpgrade>(upgradeType, upgradeLevel, carId).baseUpgradeData;

        var maxUpgradeLevelAvailable = GetMaxUpgradeLevel(carId, upgradeType);

        var brandNewLevelizedUpgrade = false;
        if (isCurrentlyInstalled && upgradeLevel == maxUpgradeLevelAvailable)
        {
            brandNewLevelizedUpgrade = true;
        }

        if (!isCurrentlyInstalled || upgradeLevel < maxUpgradeLevelAvailable)
        {
            var mechanicId = GetUpgradeMechanicId(carId, upgradeType, upgradeLevel);
            var state = GetUpgradeState(carId, upgradeType, upgradeLevel);
            InstallUpgrade(carId, upgradeType, upgradeLevel);
            ApplyCarUpgrades(car);
            result = GetCarSpecs(car, carId);

            SetUpgradeState(carId, upgradeType, upgradeLevel, state, cheat: true);
            SetUpgradeMechanicId(carId, upgradeType, upgradeLevel, mechanicId);
            ApplyCarUpgrades(car);
        }
        else
        {
            ApplyCarUpgrades(car);
            result = GetCarSpecs(car, carId);
        }

        GlobalEventSystem.GlobalEventSystem<CarSpecsChangedEvent>.Raise(new CarSpecsChangedEvent
        {
            specs = result,
            upgrade = upgrade,
            isMax = brandNewLevelizedUpgrade
        });

        return result;
    }

    /// <summary>
    /// packLevel - до какого уровня покупается пак
    /// </summary>
    public CarSpecs GetCarSpecsFullForPreview(int carId, int packLevel)
    {
        var result = new CarSpecs();

        m_carSelection = DynamicModelManager.Get<CarSelection>();

        var car = m_carSelection.visibleCar;
        if (car == null) return result;

        var upgradeNames = UpgradeMetaMivatro.currentlyAvailableUpgrades;
        var carData = m_playerCarsSaveData.GetCarPrefs(carId);
        var upgrades = carData.upgrades.Clone();

        for (int i = 0, n = upgradeNames.Length; i < n; ++i)
        {
            var upgradeName = upgradeNames[i];
            if (GetUpgradesCount(upgradeName) > 0)
            {
                var chech = GetInstalledUpgradeLevel(carId, upgradeName);
                var maxLevel = GetMaxUpgradeLevel(carId, upgradeName);
                if (chech < maxLevel)
                {
                    var level = chech + 1;
                    if (level <= packLevel)
                    {
                        InstallUpgrade(carId, upgradeName, packLevel);
                    }
                }
            }
        }

        ApplyCarUpgrades(car);

        result = GetCarSpecs(car, carId);

        carData.upgrades = upgrades;
        m_playerCarsSaveData.SetCarPrefs(carId, carData);

        ApplyCarUpgrades(car);

        return result;
    }

    #endregion Services

}
