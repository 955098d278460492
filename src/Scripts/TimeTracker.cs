/*
 * Keeps named countdown timers, each a start time and a duration in whole UTC seconds, in a
 * dictionary held by persisted TimeTrackerSaveData from the injected save proxy. Instance methods
 * fetch that save data through the proxy on each call and either forward to the static helpers or
 * edit the stored nodes, then call Save; the static helpers work on whatever save data is passed
 * in. The component publishes itself as the shared instance in Awake after injection, reloads when
 * player data is applied from the server, and saves on quit and on pause.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DI;

public class TimeTracker : MonoBehaviour
{
    public static TimeTracker instance
    {
        get;
        private set;
    }
    
    public const long TIME_MINUTE = 60;
    public const long TIME_HOUR = TIME_MINUTE * 60;
    public const long TIME_DAY = TIME_HOUR * 24;
    public const long TIME_WEEK = TIME_DAY * 7;
    /// <summary>
    /// A month is counted as 31 days.
    /// </summary>
    public const long TIME_MONTH = TIME_DAY * 31;
    
    public enum TimerTypeEnum {
        Unprotected,
        Positive,
        Negative
    }
    
    [Dependency] SaveData.SaveDataProxy m_prefs;
    
    private long m_timeInFrame;
	/// <summary>
	/// Cached save data used by Save and FilterByName; both fetch it themselves if Start has not
	/// loaded it yet.
	/// </summary>
	private SaveData.TimeTrackerSaveData m_info;
    
    /// <summary>
    /// Static hook that receives every pause and resume flag after the pause handling below.
    /// </summary>
    public static Action<bool> onApplicationPause;

    public bool DoesTimerExist(string timerName)
    {
        return GetAllTimers().ContainsKey(timerName);
    }

    private Dictionary<string, SaveData.TimeTrackerInfoNode> GetAllTimers()
    {
		return m_prefs.Get<SaveData.TimeTrackerSaveData>().estimatedTimes;
    }

    /// <summary>
    /// With needClamped false an overdue timer returns a negative value telling how long ago it ran
    /// out.
    /// </summary>
    public long GetTimeLeft(string timerName, bool needClamped = true)
    {
        var saveData = m_prefs.Get<SaveData.TimeTrackerSaveData>();
        return GetTimeLeft(saveData, timerName, needClamped);
    }

    public long GetTimePassed(string timerName)
    {
        var dict = GetAllTimers();
        SaveData.TimeTrackerInfoNode node;
        if (dict.TryGetValue(timerName, out node))
        {
            var currentTime = GetCurrentTimeInSec();
            var startTime = node.startTime;
            // Clamped at 0 so that a start time later than now does not give negative elapsed
            // time.
            return Math.Max(0, currentTime - startTime);
        }
        return 0;
    }

    public void SetupTimer(string timerName, long duration)
    {
        var saveData = m_prefs.Get<SaveData.TimeTrackerSaveData>();
        SetupTimer(saveData, timerName, duration);
    }

    public void ShiftTimerStart(string timerName, long shiftDelta)
    {
        var dict = GetAllTimers();
        SaveData.TimeTrackerInfoNode node;
        if (dict.TryGetValue(timerName, out node))
        {
            // A positive delta moves the start later and adds that much time left; for example,
            // 600 s started at 1000 with now 1300 leaves 300, and a shift of 100 leaves 400.
            node.startTime += shiftDelta;
            Save();
        }
    }

    /// <summary>
    /// Only copies the stored values out and writes nothing; a missing timer yields 0 for both,
    /// which RestoreTimer can later write back.
    /// </summary>
    public void SaveTimerValues(string timerName, out long startTime, out long duration)
    {
        var dict = GetAllTimers();
        SaveData.TimeTrackerInfoNode node;
        if (dict.TryGetValue(timerName, out node))
        {
            startTime = node.startTime;
            duration = node.duration;
        }
        else
        {
            startTime = 0;
            duration = 0;
        }
    }

    public void DownAllTimersDebug()
    {
    }

    /// <summary>
    /// Creates the timer if needed and writes the given values as they are, unlike SetupTimer,
    /// which restarts the timer from the current time.
    /// </summary>
    public void RestoreTimer(string timerName, long startTime, long duration)
    {
        var dict = GetAllTimers();
        SaveData.TimeTrackerInfoNode node;
        if (!dict.TryGetValue(timerName, out node))
        {
            node = new SaveData.TimeTrackerInfoNode();
            dict.Add(timerName, node);
        }
        node.startTime = startTime;
        node.duration = duration;
        Save();
    }

    public void RemoveTimer(string timerName)
    {
        var dict = GetAllTimers();
        if (dict.Remove(timerName))
        {
            Save();
        }
    }

    /// <summary>
    /// Re-fetches the save data after server data has been applied and saves it back at once.
    /// </summary>
    public void ForceReload()
    {
        Load();
        Save();
    }

    private void Load()
    {
        m_info = m_prefs.Get<SaveData.TimeTrackerSaveData>();
    }

    private void Save()
    {
        if (m_info == null)
        {
            m_info = m_prefs.Get<SaveData.TimeTrackerSaveData>();
        }

        m_info.ForceSave();
    }

    public void FilterByName(Func<string, bool> validationFunc)
    {
        if (m_info == null)
        {
            m_info = m_prefs.Get<SaveData.TimeTrackerSaveData>();
        }

        m_info.FilterByName(validationFunc);
    }

    public static long GetCurrentTimeInSec()
    {
        // Integer division truncates to whole seconds, counted from DateTime's own epoch rather
        // than Unix time.
        return DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
    }

    #region MonoBehaviour

    private void Awake()
    {
        // Injection runs first so that m_prefs is set before the instance is published.
        DependencyInjector.MakeDependenciesInjected(this);
        instance = this.InitInstance(instance);
    }

    private void OnDestroy()
    {
        instance = this.ReleaseInstance(instance);
    }

    private void Start()
    {
        // When server data is applied, the save data the timers live in may change, so the timers
        // are reloaded.
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.EventHappened += OnPlayerDataDownloaded;
      
        Load();
    }

    private void OnPlayerDataDownloaded(Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent eventData)
    {
        ForceReload();
    }

    private void OnApplicationQuit()
    {
        Save();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when the application pauses, not when it resumes.
        if (pauseStatus)
        {
            Save();
        }
        onApplicationPause.Call(pauseStatus);
    }

    #endregion

    #region Static Utils

    public static Dictionary<string, SaveData.TimeTrackerInfoNode> GetAllTimers(SaveData.TimeTrackerSaveData saveData)
    {
        return saveData.estimatedTimes;
    }

    public static long GetTimeLeft(SaveData.TimeTrackerSaveData saveData, string timerName, bool needClamped = true)
    {
        var dict = GetAllTimers(saveData);
        SaveData.TimeTrackerInfoNode node;
        if (dict.TryGetValue(timerName, out node))
        {
            var currentTime = GetCurrentTimeInSec();
            var duration = node.duration;
            var startTime = node.startTime;
            // Example: duration 600 and start 1000 leave 150 at now 1450; at 1700 the result is
            // -100, which becomes 0 unless needClamped is false.
            var timeLeft = duration - (currentTime - startTime);

            if (needClamped && timeLeft < 0)
            {
                timeLeft = 0;
            }

            return timeLeft;
        }
        // A missing timer reads as 0 like an expired one; DoesTimerExist tells the two apart.
        return 0;
    }

    public static void SetupTimer(SaveData.TimeTrackerSaveData saveData, string timerName, long duration)
    {
        var dict = GetAllTimers(saveData);
        SaveData.TimeTrackerInfoNode node;
        if (!dict.TryGetValue(timerName, out node))
        {
            node = new SaveData.TimeTrackerInfoNode();
            dict.Add(timerName, node);
        }
        // An existing node is reused, so calling this again restarts the timer with the new
        // duration.
        node.duration = duration;
        node.startTime = GetCurrentTimeInSec();
        // Persists immediately instead of waiting for the pause or quit save.
        saveData.ForceSave();
    }

    public static bool DoesTimerExist(SaveData.TimeTrackerSaveData saveData, string timerName)
    {
        return GetAllTimers(saveData).ContainsKey(timerName);
    }
    #endregion
}
