/*
 * Keeps two booster lists: boosters the player has selected and boosters made active for play.
 * Selection is edited with SelectBooster. SwitchSelectedBoostersToActive moves the whole selection
 * into the active list and empties the selection. ApplyBoostersIfAny then turns active RPM
 * boosters into car perks. Both lists are cleared whenever the game enters the world map state.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Enums;
using DB.Meta;
using Debugger = DevelopmentSpace.Debugger;
using DI;
using UnityEngine;

public class BoostersManager : MonoBehaviour
{
    [Dependency] private BaseModel m_model;

    public List<BoosterMetaMivatro> selectedBoosters { get; private set; }
    public List<BoosterMetaMivatro> activeBoosters { get; private set; }

    private void Awake()
    {
        DependencyInjector.MakeDependenciesInjected(this);
        selectedBoosters = new List<BoosterMetaMivatro>();
        activeBoosters = new List<BoosterMetaMivatro>();
        // This subscribes to a static event, and OnDestroy removes the handler so the event stops
        // calling this component once it is destroyed.
        States.onEnterToNewState += OnEnterToNewState;
    }

    private void OnDestroy()
    {
        States.onEnterToNewState -= OnEnterToNewState;
    }

    protected virtual void OnEnterToNewState(BaseState state)
    {
        if(state is WorldMapState)
        {
            Reset();
        }
    }
    
    public void SelectBooster(BoosterMetaMivatro booster, bool isSelected)
    {
        if(isSelected)
        {
            selectedBoosters.AddOnce(booster);
        }
        else
        {
            // If the booster was not selected, Remove does nothing.
            selectedBoosters.Remove(booster);
        }
    }

    public void SwitchSelectedBoostersToActive()
    {
        // The previous active set is replaced, not appended to. The selection is cleared only
        // after it has been copied, so the active list keeps the same booster objects.
        ClearActiveBoosters();
        for(int i = 0, count = selectedBoosters.Count; i < count; i++)
        {
            var booster = selectedBoosters[i];
            activeBoosters.Add(booster);
        }
        ClearSelectedBoosters();
    }

    public void ApplyBoostersIfAny()
    {
        PlayerCar playerCar = RaceGameCtx.instance.playerCar;
        for(int i = 0, count = activeBoosters.Count; i < count; i++)
        {
            var booster = activeBoosters[i];
            BoosterType type = booster.type;
            // Only RPM boosters have an effect here; any other active booster type is skipped.
            switch(type)
            {
                case BoosterType.RPM:
                {
                    ApplyBoosterRpm(playerCar, booster.value);
                    break;
                }
            }
        }
    }

    public BoosterMetaMivatro GetActiveBoosterIfAny(BoosterType boosterType)
    {
        // Returns the first active booster of the requested type, or null when none matches.
        for(int i = 0, count = activeBoosters.Count; i < count; i++)
        {
            var booster = activeBoosters[i];
            if(booster.type == boosterType)
            {
                return booster;
            }
        }
        return null;
    }

    public bool IsBoosterPresentAsCurrent(BoosterType boosterType)
    {
        // Nitro and NitroRecovery2 count as one family. Asking for Nitro with only NitroRecovery2
        // selected returns true. Only the selected list is searched, not the active one.
        switch(boosterType)
        {
            case BoosterType.Nitro:
            case BoosterType.NitroRecovery2:
            {
                return selectedBoosters.Find(booster => IsNitroRecovery(booster.type)) != null;
            }
            default:
            {
                return selectedBoosters.Find(booster => booster.type == boosterType) != null;
            }
        }
    }

    public bool IsBoosterPresentAsCurrent(BoosterMetaMivatro booster)
    {
        return selectedBoosters.Contains(booster);
    }

    private void ClearActiveBoosters()
    {
        activeBoosters.Clear();
    }
    
    public void ClearSelectedBoosters()
    {
        selectedBoosters.Clear();
    }
    
    public void Reset()
    {
        ClearActiveBoosters();
        ClearSelectedBoosters();
    }
    
    private void ApplyBoosterRpm(PlayerCar playerCar, float multiplier) 
    {         
        var carPerks = playerCar.racerCar.perks;
        // The same multiplier sets both the rev limiter and the torque of the Booster perk, and
        // Apply(true) runs after both values are set.
        carPerks.SetPerkParamValue(CarPerks.Perk.Booster, CarPerks.Param.RevLimiter, multiplier);
        carPerks.SetPerkParamValue(CarPerks.Perk.Booster, CarPerks.Param.Torque, multiplier);
        carPerks.Apply(true);
    }

    private BoosterType[] GetBoostersTypes(List<BoosterMetaMivatro> boostersMeta)
    {
        // The array order follows the list order.
        BoosterType[] boostersTypes = new BoosterType[boostersMeta.Count];
        for(int i = 0; i < boostersMeta.Count; i++)
        {
            boostersTypes[i] = boostersMeta[i].type;
        }
        return boostersTypes;
    }

    public BoosterType[] GetCurrentActiveBoostersTypes()
    {
        return GetBoostersTypes(activeBoosters);
    }

    public BoosterType[] GetCurrentSelectedBoostersTypes()
    {
        return GetBoostersTypes(selectedBoosters);
    }

    public static bool IsNitroRecovery(BoosterType boosterType)
    {
        return boosterType == BoosterType.Nitro || boosterType == BoosterType.NitroRecovery2;
    }
}
