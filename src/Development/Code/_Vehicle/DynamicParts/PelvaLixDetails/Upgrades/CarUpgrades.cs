/*
 * Keeps the upgrade records of one car and answers queries by upgrade name, level and state.
 * Lookups by name and level take the first match, and a level with no record reads as Locked.
 * SetUpgradeState creates a record only when the name is listed in
 * UpgradeMetaMivatro.currentlyAvailableUpgrades, and then moves that record's state.
 * SetInstalledUpgradeLevel asks UpgradeService for the maximum level and rewrites the whole line,
 * so levels up to the target read Installed and the rest read Unlocked. SetupPresets applies this
 * to ten upgrade kinds from the preset data.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DB.Meta.SmallSerializables;
using FTRuntime;

public class CarUpgrades
{
    /// <summary>
    /// Makes Init take carId from the first call only; later calls change nothing, and Clone
    /// carries the flag over.
    /// </summary>
    private bool m_inited = false;
    public int carId;
    public List<CarServiceUpgradeInfo> upgrades = new List<CarServiceUpgradeInfo>();

    public CarUpgrades()
    {
    }

    public CarUpgrades Clone()
    {
        CarUpgrades clone = new CarUpgrades();
        clone.carId = carId;
        clone.m_inited = m_inited;
        // Each record is cloned, so state changes on the copy leave the original's records
        // untouched.
        clone.upgrades = new List<CarServiceUpgradeInfo>();
        for (int i = 0, count = upgrades.Count; i < count; i++)
            clone.upgrades.Add(upgrades[i].Clone());
        return clone;
    }


    public void Init(int carId)
    {
        if (!m_inited)
        {
            this.carId = carId;
            m_inited = true;
        }
    }

    public int GetInstalledUpgradeLevel(UpgradeName upgradeName)
    {
        // Returns the highest Installed level for the name, or 0 when no level is Installed. For
        // example, levels 1 and 2 Installed with level 3 InProcess gives 2.
        var maxLevel = 0;
        for (int i = upgrades.Count - 1; i >= 0; i--)
        {
            var u = upgrades[i];
            if (u.upgradeState == CarUpgradeState.Installed && u.upgradeLevel > maxLevel && u.upgradeName == upgradeName)
                maxLevel = u.upgradeLevel;
        }
        return maxLevel;
    }

    public bool HasUpgradeInState(CarUpgradeState state, UpgradeName upgradeName, int upgradeLevel)
    {
        var upgradeInfoState = GetUpgradeState(upgradeName, upgradeLevel);
        return upgradeInfoState == state;
    }

    /// <summary>
    /// The first record matching name and level decides. When there is no record the result is
    /// Locked, so HasUpgradeInState(Locked, ...) is also true for a missing record.
    /// </summary>
    public CarUpgradeState GetUpgradeState(UpgradeName upgradeName, int upgradeLevel)
    {
        foreach (var u in upgrades)
            if (u.upgradeName == upgradeName && u.upgradeLevel == upgradeLevel)
                return u.upgradeState;
        return CarUpgradeState.Locked;
    }

    public void AddUpgrade(CarServiceUpgradeInfo upgradeInfo)
    {
        // The class defines no Equals, so Contains compares references. It blocks only re-adding
        // the same instance, not a second record with the same name and level.
        if (!upgrades.Contains(upgradeInfo))
        {
            this.upgrades.Add(upgradeInfo);
        }
    }

    public void RemoveAllUpgrades(UpgradeName upgradeName)
    {
        upgrades.RemoveAll(u => u.upgradeName == upgradeName);
    }

    public bool HasUpgrade(UpgradeName upgradeName, int upgradeLevel)
    {
        CarServiceUpgradeInfo upgrade = FindUpgrade(upgradeName, upgradeLevel);
        return upgrade != null;
    }

    public CarServiceUpgradeInfo FindUpgrade(UpgradeName upgradeName, int upgradeLevel)
    {
        CarServiceUpgradeInfo upgrade = upgrades.Find(target => target.upgradeName == upgradeName && target.upgradeLevel == upgradeLevel);
        return upgrade;
    }

    public void SetUpgradeState(UpgradeName upgradeName, int upgradeLevel, CarUpgradeState state, float setupTime, int mechanicId)
    {
        if (!HasUpgrade(upgradeName, upgradeLevel))
        {
            // A missing record is created only for upgrade names listed as currently available.
            // For any other name the Find below returns null and the call changes nothing.
            if (UpgradeMetaMivatro.currentlyAvailableUpgrades.IndexOf(upgradeName) != -1)
            {
                var info = new CarServiceUpgradeInfo(carId, mechanicId, upgradeName, upgradeLevel, setupTime);
                AddUpgrade(info);
            }
        }

        CarServiceUpgradeInfo upgrade = upgrades.Find(u => u.upgradeName == upgradeName && u.upgradeLevel == upgradeLevel);
        if (upgrade != null)
        {
            // SetState and setupTime run only on a real change of state. A freshly created record
            // is Locked, so asking for Locked keeps the setupTime passed to its constructor.
            if (upgrade.upgradeState != state)
            {
                upgrade.SetState(state, mechanicId);
                // setupTime is refreshed only when the record enters InProcess.
                if (state == CarUpgradeState.InProcess)
                    upgrade.setupTime = setupTime;
            }
        }
    }

    public List<CarServiceUpgradeInfo> GetAllUpgrades(CarUpgradeState state)
    {
        return upgrades.FindAll(target => target.upgradeState == state);
    }

    public List<CarServiceUpgradeInfo> GetAllUpgrades(CarUpgradeState state, UpgradeName upgradeName)
    {
        // UpgradeName.None acts as a wildcard for any name.
        return upgrades.FindAll(target => target.upgradeState == state && (target.upgradeName == upgradeName || upgradeName == UpgradeName.None));
    }

    public int GetAllUpgradesCount(CarUpgradeState? state, UpgradeName upgradeName)
    {
        int count = 0;
        upgrades.ForEach((target) =>
        {
            // A null state counts every state and None counts every name, so (null, None) returns
            // the total number of records.
            if (state.HasValue == false || (target.upgradeState == state && state.HasValue == true))
            {
                if (upgradeName == UpgradeName.None || target.upgradeName == upgradeName)
                {
                    count++;
                }
            }
        });

        return count;
    }

    public bool SetInstalledUpgradeLevel(UpgradeName upgradeName, int upgradeLevel, bool useBest)
    {
        // With useBest the call only raises the level: an installed level of 3 with a target of 2
        // returns false and changes nothing. Without useBest the target is applied even when it is
        // lower.
        if (useBest == false || GetInstalledUpgradeLevel(upgradeName) < upgradeLevel)
        {
            return SetInstalledUpgradeLevel(upgradeName, upgradeLevel);
        }

        return false;
    }

    public bool SetInstalledUpgradeLevel(UpgradeName upgradeName, int upgradeLevel)
    {
        UpgradeService upgradeService = UpgradeService.instance;
        var apgradeMaxLevel = upgradeService.GetMaxUpgradeLevel(carId, upgradeName);
        if (upgradeLevel <= apgradeMaxLevel)
        {
            // Rewrites levels 1 through max. With max 5 and target 3, levels 1 to 3 become
            // Installed and levels 4 and 5 become Unlocked. A target above max changes nothing and
            // returns false.
            for (int ulevel = 1; ulevel <= apgradeMaxLevel; ulevel++)
            {
                var state = ulevel <= upgradeLevel ? CarUpgradeState.Installed : CarUpgradeState.Unlocked;
                // Written with setup time 0 and mechanic -1, through SetUpgradeState, so names
                // that are not currently available get no records.
                SetUpgradeState(upgradeName, ulevel, state, 0, -1);
            }

            var currentLevel = GetInstalledUpgradeLevel(upgradeName);
            if (upgradeLevel > currentLevel)
            {
                return true;
            }
        }

        return false;
    }

    public void SetupPresets(UpgradePresetsData presetsData, bool useBest)
    {
        if (presetsData == null)
        {
            UnityEngine.Debug.LogWarning($"[Car Presets] CarUpgrades -> SetupPresets: presetsData is null! carId: {carId}");
            return;
        }

        // Each kind is applied on its own. A preset level of 0 turns all levels Unlocked when
        // useBest is false, and leaves them alone when useBest is true.
        this.SetInstalledUpgradeLevel(UpgradeName.Turbo, presetsData.turbo, useBest);
        this.SetInstalledUpgradeLevel(UpgradeName.Ecu, presetsData.ecu, useBest);
        this.SetInstalledUpgradeLevel(UpgradeName.PistonBlock, presetsData.pistonBlock, useBest);
        this.SetInstalledUpgradeLevel(UpgradeName.Exhaust, presetsData.exhaust, useBest);
        this.SetInstalledUpgradeLevel(UpgradeName.Crankshaft, presetsData.crankshaft, useBest);
        this.SetInstalledUpgradeLevel(UpgradeName.Clutch, presetsData.clutch, useBest);
        this.SetInstalledUpgradeLevel(UpgradeName.Differential, presetsData.differential, useBest);
        this.SetInstalledUpgradeLevel(UpgradeName.Gearbox, presetsData.gearbox, useBest);
        this.SetInstalledUpgradeLevel(UpgradeName.Dampers, presetsData.dampers, useBest);
        this.SetInstalledUpgradeLevel(UpgradeName.AntiRoll, presetsData.antiRoll, useBest);
    }

    public void ResetUpgrades()
    {
        upgrades.Clear();
    }

    public CarServiceUpgradeInfo GetUpgradeInProcess(CarServiceUpgradeInfo upgradeInfo)
    {
        return GetUpgradeInProcess(upgradeInfo.upgradeName, upgradeInfo.upgradeLevel);
    }

    public CarServiceUpgradeInfo GetUpgradeInProcess(UpgradeName upgradeName, int upgradeLevel = -1)
    {
        return GetUpgrade(upgrades, CarUpgradeState.InProcess, upgradeName, upgradeLevel);
    }

    public CarServiceUpgradeInfo GetProcessedUpgrades(UpgradeName upgradeName, int upgradeLevel = -1)
    {
        return GetUpgrade(upgrades, CarUpgradeState.Processed, upgradeName, upgradeLevel);
    }

    public CarServiceUpgradeInfo GetUpgrade(UpgradeName upgradeName, int upgradeLevel = -1)
    {
        return GetUpgrade(upgrades, upgradeName, upgradeLevel);
    }

    public bool HasAnyUpgradeInState(params CarUpgradeState[] states)
    {
        // A null or empty set of states returns false. Otherwise the method returns true at the
        // first record whose state HasAny finds in the set.
        if (states == null || states.Length == 0)
        {
            return false;
        }

        foreach (CarServiceUpgradeInfo upgrade in upgrades)
        {
            bool hasState = states.HasAny(state => upgrade.upgradeState == state);
            if (hasState)
            {
                return true;
            }
        }

        return false;
    }

    static CarServiceUpgradeInfo GetUpgrade(List<CarServiceUpgradeInfo> list, CarUpgradeState state, UpgradeName upgradeName, int upgradeLevel = -1)
    {
        // The state is checked only on the first record found by name (and by level when one is
        // given). With level -1, a later record of the same name in the wanted state is not
        // returned.
        CarServiceUpgradeInfo result = GetUpgrade(list, upgradeName, upgradeLevel);
        return result != null && result.upgradeState == state ? result : null;
    }

    static CarServiceUpgradeInfo GetUpgrade(List<CarServiceUpgradeInfo> list, UpgradeName upgradeName, int upgradeLevel = -1)
    {
        if (list == null || list.Count <= 0)
        {
            return null;
        }

        foreach (var u in list)
        {
            // Null entries in the list are skipped.
            if (u == null)
            {
                continue;
            }

            if (u.upgradeName == upgradeName)
            {
                // A negative level, such as the default -1, matches any level of the name.
                bool byLevel = upgradeLevel >= 0;
                if (!byLevel || u.upgradeLevel == upgradeLevel)
                    return u;
            }
        }
        return null;
    }
}
