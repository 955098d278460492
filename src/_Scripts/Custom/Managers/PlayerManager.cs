/*
 * Derives the player's level and progress from a stored experience total and the level table in
 * the model, and raises events when experience or level changes. Each lookup queries the table
 * again and walks it from the start. The lookups treat the table as ordered by rising requiredExp,
 * with each level's position matching its id. Awake must run first, since it injects the model and
 * fetches the save data proxy that every method reads. The static GetCurrentLevel overloads give
 * the same lookup without a component instance.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using SaveData;
using UnityEngine;

[AddComponentMenu("Scripts/Custom/PlayerManager")]
public class PlayerManager : MonoBehaviour
{
    public event Action<int> PlayerExperienceChangedEvent;
    public event Action<int> PlayerLevelChangedEvent;
    
    private SaveDataProxy   m_saveDataProxy;
    [Dependency]
    private BaseModel       m_model;
    [Dependency]
    private UpgradeService m_carUpgradeService;

    void Awake()
    {
        // Injection fills the [Dependency] fields; the save proxy is resolved separately.
        DI.DependencyInjector.MakeDependenciesInjected(this);
        m_saveDataProxy = DI.DependencyInjector.Resolve<SaveDataProxy>();
    }
    
    /// <summary>
    /// Get minimum player level based on meta
    /// </summary>
    public int GetMinPlayerLevel()
    {
        var allLevels = m_model.QueryAll<PlayerLevelMetaMivatro>();

        var minLevel = 1;

        //Find first level with exp > 0
        for (int i = 0; i < allLevels.Count; ++i)
        {
            // Takes the id of the last entry in the leading run with requiredExp 0; if the first
            // entry already needs experience, 1 is returned.
            if (allLevels[i].requiredExp == 0)
            {
                minLevel = allLevels[i].id;
            }
            else
            {
                break;
            }
        }

        return minLevel;
    }
    
    /// <summary>
    /// Get max player level based on meta
    /// </summary>
    public int GetMaxPlayerLevel()
    {
        var allLevels = m_model.QueryAll<PlayerLevelMetaMivatro>();

        // Scans the ids instead of taking the last entry, so the result does not depend on order;
        // an empty table gives -1.
        var maxLevel = -1;
        for (int i = 0; i < allLevels.Count; ++i)
        {
            if (allLevels[i].id > maxLevel)
                maxLevel = allLevels[i].id;
        }

        return maxLevel;
    }

    /// <summary>
    /// Returns true if player experience is enough to reach max level
    /// </summary>
    public bool IsMaxLevelReached()
    {
        return GetCurrentLevel() >= GetMaxPlayerLevel();
    }

    /// <summary>
    /// Reset the player experience
    /// </summary>
    public void ResetLevel()
    {
        var playerData = m_saveDataProxy.Get<ExperienceSaveData>();
        playerData.Reset();

        // The events report experience 0 and level 1 directly, not values read from the table.
        PlayerExperienceChangedEvent.Call(0);
        PlayerLevelChangedEvent.Call(1);
    }

    /// <summary>
    /// Add experience to the player current experience
    /// </summary>
    public void AddExperience(int amount)
    {
        var playerData = m_saveDataProxy.Get<ExperienceSaveData>();

        // The level is read before and after the change so that only a rise triggers the level-up
        // notice.
        var oldPlayerLevel = GetCurrentLevel();

        playerData.SetExperience(GetCurrentExperience() + amount);

        PlayerExperienceChangedEvent.SafeCall(playerData.GetExperience());

        var playerLevel = GetCurrentLevel();

        // A gain that crosses several levels posts one level-up event with the final level; a drop
        // in level raises no level event.
        if (playerLevel > oldPlayerLevel)
        {
            var gameEvent = new GameEvent_LevelUp();
            gameEvent.Init(playerLevel);
            GameNotifyManager.instance.AddGameEvent(gameEvent);

            PlayerLevelChangedEvent.SafeCall(playerLevel);
        }
    }

    /// <summary>
    /// Get player's current amount of experience
    /// </summary>
    public int GetCurrentExperience()
    {
        return m_saveDataProxy.Get<ExperienceSaveData>().GetExperience();
    }

    /// <summary>
    /// Get player's current experience to required exp ratio
    /// </summary>
    public float GetExperienceRatio()
    {
        if (IsMaxLevelReached())
        {
            return 1.0f;
        }

        var previouslyRequired = GetPreviouslyRequiredExperience();
        // Progress within the current level; with table [0, 100, 250] and 120 xp this gives
        // (120-100)/(250-100) = 0.133.
        var currentPregress = GetCurrentExperience() - (float)previouslyRequired;
        var currentRequired = GetRequiredExperience() - (float)previouslyRequired;
        return currentPregress/currentRequired;
    }

    /// <summary>
    /// Get player's current level based on amount of experience
    /// </summary>
    public int GetCurrentLevel()
    {
        var playerExperience = m_saveDataProxy.Get<ExperienceSaveData>().GetExperience();
        return GetCurrentLevel(playerExperience);
    }
    
    public int GetCurrentLevel(int xp)
    {
        var allLevels = m_model.QueryAll<PlayerLevelMetaMivatro>();

        // The first entry is the floor, so xp below every threshold still returns it; an empty
        // table fails at this line.
        var lvl = allLevels[0];

        for (int i = 1; i < allLevels.Count; ++i)
        {
            // Stops at the first threshold above xp; thresholds [0, 100, 250] with 120 xp return
            // the second entry's id.
            if (allLevels[i].requiredExp > xp)
                break;
            lvl = allLevels[i];
        }
        return lvl.id;
    }

    /// <summary>
    /// Get required experience for specific player level
    /// </summary>
    public int? GetRequiredExperienceForLevel(int level)
    {
        var allLevels = m_model.QueryAll<PlayerLevelMetaMivatro>();

        // Valid levels run from 1 to the table size and are read by position; with 3 entries,
        // level 3 reads index 2 and level 4 gives null.
        if (level < 1 || level >= allLevels.Count + 1)
            return null;

        return allLevels[level - 1].requiredExp;
    }

    /// <summary>
    /// Get amount of experience required to reach next player level
    /// </summary>
    public float GetRequiredExperience()
    {
        var playerExperience = m_saveDataProxy.Get<ExperienceSaveData>().GetExperience();

        var allLevels = m_model.QueryAll<PlayerLevelMetaMivatro>();

        // Starts at index 1 and returns the first threshold above the current xp; at or beyond the
        // last threshold it returns 1.
        for (int i = 1; i < allLevels.Count; ++i)
        {
            var exp = allLevels[i].requiredExp;
            if (allLevels[i].requiredExp > playerExperience)
            {
                return exp;
            }
        }
        return 1;
    }

    /// <summary>
    /// Get amount of experience required to reach current player level
    /// </summary>
    public float GetPreviouslyRequiredExperience()
    {
        var playerExperience = m_saveDataProxy.Get<ExperienceSaveData>().GetExperience();

        var allLevels = m_model.QueryAll<PlayerLevelMetaMivatro>();

        // Finds the entry whose threshold is at or below xp while the next threshold is above it.
        // xp inside the first level falls through to 1; for example, [0, 100, 250] with 50 xp
        // returns 1.
        for (int i = 1; i < allLevels.Count - 1; ++i)
        {
            var exp = allLevels[i].requiredExp;
            if (allLevels[i].requiredExp <= playerExperience && allLevels[i + 1].requiredExp > playerExperience)
            {
                return exp;
            }
        }
        return 1;
    }

    private List<T> GetAvailableDbItems<T>(Dictionary<int, int> availabilityDictionary) where T : class, IDBMeta
    {
        List<T> res = new List<T>();
        foreach (var pair in availabilityDictionary)
        {
            // Entries with a count of zero or less are skipped, and ids the model does not know
            // are left out.
            if (pair.Value <= 0)
            {
                continue;
            }

            var item = m_model.GetById<T>(pair.Key);
            if (item != null)
            {
                res.Add(item);
            }
        }

        return res;
    }

    /// <summary>
    /// Experience swift calculating
    /// </summary>
    public static int GetCurrentLevel(int exp, BaseModel model) 
    {
        // The same walk as the instance overload, run on a model passed in.
        var allLevels = model.QueryAll<PlayerLevelMetaMivatro>();

        var lvl = allLevels[0];

        for (int i = 1; i < allLevels.Count; ++i)
        {
            if (allLevels[i].requiredExp > exp)
                break;
            lvl = allLevels[i];
        }
        return lvl.id;
    }

    public static int GetCurrentLevel(ExperienceSaveData saveData, BaseModel model) 
    {
        var playerExperience = saveData.GetExperience();
        return GetCurrentLevel(playerExperience, model);
    }

    public enum UpgradeQuantityChangedReason
    {
        StageDrop,
        BoughtInStore,
        Installed,
        Cheat,
        Reset,
    }
}
