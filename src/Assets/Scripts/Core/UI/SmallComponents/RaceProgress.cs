/*
 * Renderers that update the race window's progress display for each race mode: Init prepares the
 * window and UpdateRaceProgressView refreshes it. The drift, solo and drag renderers turn on the
 * countdown timer in Init and feed it on each update. Drift uses the time limit plus a floored
 * points total, solo uses the time limit, and drag uses elapsed race time. The empty, free and
 * common renderers do nothing.
 */
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;
using Utils.Timers;
using Random = UnityEngine.Random;

public abstract class RaceProgressRenderer
{
    public abstract void Init(UIRaceWindowContext raceWindow);
    public abstract void UpdateRaceProgressView(UIRaceWindowContext raceWindow);
}

public class EmptyProgressRenderer : RaceProgressRenderer
{
    public override void Init(UIRaceWindowContext raceWindow)
    {
        // empty
    }

    public override void UpdateRaceProgressView(UIRaceWindowContext raceWindow)
    {
        // empty
    }
}

public class DriftRaceProgressRenderer : RaceProgressRenderer
{
    /// <summary>
    /// Set in Init from the current race. The 'as' cast leaves it null when the race is not a
    /// DriftRace, and UpdateRaceProgressView depends on it being one.
    /// </summary>
    private Races.DriftRace m_driftRaceState;

    // cached values
    private int m_prevDriftPointsValue = 0;
    
    public override void Init(UIRaceWindowContext raceWindow)
    {
        raceWindow.countdownTimer.gameObject.SetActive(true);
        m_driftRaceState = RaceGameCtx.instance.raceManager.currentRace as Races.DriftRace;
        UpdateCurrentProgressTo(0, raceWindow);
    }

    public override void UpdateRaceProgressView(UIRaceWindowContext raceWindow)
    {
        // Flooring means a change is seen only when the whole-number total moves. For example,
        // 12.2 to 12.9 stays 12 and triggers nothing, while 13.0 triggers an update.
        int driftPointsValue = Mathf.FloorToInt(m_driftRaceState.currentTotalDriftPoints);
        if (driftPointsValue != m_prevDriftPointsValue)
        {
            m_prevDriftPointsValue = driftPointsValue;
            UpdateCurrentProgressTo(driftPointsValue, raceWindow);
        }
        
        var playerCarState = RaceGameCtx.instance.raceManager.GetPlayerCarRaceInfo();
        // The timer is set on every call, unlike the points, which are cached.
        raceWindow.countdownTimer.SetTime(playerCarState.timeLimit);
    }

    private void UpdateCurrentProgressTo(int driftPoints, UIRaceWindowContext raceWindow)
    {
    }
}

public class FreeRaceProgressRenderer : RaceProgressRenderer
{
    public override void UpdateRaceProgressView(UIRaceWindowContext raceWindow)
    {
        // no progress
    }

    public override void Init(UIRaceWindowContext raceWindow)
    {
    }
}

public class SoloRaceProgressRenderer : RaceProgressRenderer
{
    private int m_lastRoundedTenthOfASecond;

    public override void UpdateRaceProgressView(UIRaceWindowContext raceWindow)
    {
        var raceGameCtx = RaceGameCtx.instance;
        var playerCarState = raceGameCtx.raceManager.GetPlayerCarRaceInfo();
        raceWindow.countdownTimer.SetTime(playerCarState.timeLimit);
    }

    public override void Init(UIRaceWindowContext raceWindow)
    {
        raceWindow.countdownTimer.gameObject.SetActive(true);
    }
}

public class DragRaceProgressRenderer : RaceProgressRenderer
{
    // cached
    private int m_lastRoundedTenthOfASecond;

    public override void UpdateRaceProgressView(UIRaceWindowContext raceWindow)
    {
        var raceGameCtx = RaceGameCtx.instance;
        var playerCarState = raceGameCtx.raceManager.GetPlayerCarRaceInfo();
        // A null race time shows as 0.
        raceWindow.countdownTimer.SetTime(playerCarState.currentRaceTime ?? 0);
    }

    public override void Init(UIRaceWindowContext raceWindow)
    {
        raceWindow.countdownTimer.gameObject.SetActive(true);
    }
}

public class CommonRaceProgressRenderer : RaceProgressRenderer
{
    // cached values
    private float m_lastRecalculationTime;

    private const float RECALCULATION_TICK_RATE = 0.4f;

    public override void Init(UIRaceWindowContext raceWindow)
    {
    }

    public override void UpdateRaceProgressView(UIRaceWindowContext raceWindow)
    {
    }
}
