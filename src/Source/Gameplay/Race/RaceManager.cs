/*
 * Tracks per-racer race state, ranks racers by distance along the track, and drives the race-type
 * object chosen from the stage meta. Init builds that race object and passes its checkpoints to
 * the checkpoint manager. StartRace resets each racer's timing and subscribes to checkpoint
 * events; EndRace unsubscribes and ends every racer still running. Positions are re-sorted lazily,
 * at most once per frame, before queries and each Update, and also immediately when a car reaches
 * a checkpoint. Ending the player's car ends the whole race.
 */
using System.Collections.Generic;
using LGUnityPlugins.Utils;
using UnityEngine;

using DB;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;
using GlobalEventSystem;
using Tutors;
using Utils.CustomEvents;
using Races;


public sealed class RaceManager : MonoBehaviour, ITransientDependency
{
    [Dependency]
    CheckpointManager m_checkpointManager;

    List<RacerCarRaceInfo> m_info = new List<RacerCarRaceInfo>();
    /// <summary>
    /// Holds the frame number of the last sort; the starting value of -1 makes the first query of
    /// any frame sort.
    /// </summary>
    int m_lastFrameUpdatePositions = -1;

    public int racersCount => m_info.Count;

    public int activeRacersCount
    {
        get
        {
            int count = 0;
            UpdatePositionsOncePerFrame();
            for (int i = 0; i < m_info.Count; i++)
            {
                if (!m_info[i].failed)
                    count++;
            }
            return count;
        }
    }

    public BaseRace currentRace { get; private set; }

    public bool raceStarted { get; private set; }

    public void Init(StageMetaMivatro stageMeta)
    {
        CreateCurrentRace(stageMeta);

        // Without a race object, a single checkpoint at distance ratio 1 is used, so only the end
        // of the stage distance is tracked.
        var checkPointsInfo = currentRace != null
            ? currentRace.checkPoints
            : new List<CheckPointInfo>{ new CheckPointInfo{ distanceRatio = 1f } };

        m_checkpointManager.Init(checkPointsInfo, stageMeta.finishDistance);

        raceStarted = false;
    }

    public void Cleanup()
    {
        m_checkpointManager.Cleanup();
        CleanupCurrentRace();
    }

    public void StartRace()
    {
        // Guards against a second start, which would subscribe OnCheckpointCarReached twice.
        if (raceStarted)
            return;

        float startTime = Time.time;
        for (int i = 0, c = m_info.Count; i < c; i++)
        {
            var info = m_info[i];
            info.startTime = startTime;
            info.finishTime = null;
            // A value of -1 means no checkpoint has been passed yet, the same as a fresh
            // RacerCarRaceInfo.
            info.lastPassedCheckpointIndex = -1;
            info.failed = false;
        }

        if (currentRace != null)
        {
            currentRace.OnStart();
            TutorialHelper.GetFSM().ProcessRaceStarted(currentRace.stageId);
        }

        raceStarted = true;
        m_checkpointManager.OnCheckpointCarReachedEvent += OnCheckpointCarReached;
        GlobalEventSystem<RaceStartedEvent>.Raise(new RaceStartedEvent());
    }

    public void EndRace()
    {
        if (!raceStarted)
            return;

        if (currentRace != null)
        {
            currentRace.OnEnd();
        }

        // raceStarted is cleared before the remaining cars are ended, so that when
        // EndRaceForOneCar reaches the player car, its nested EndRace call returns at the guard.
        raceStarted = false;
        m_checkpointManager.OnCheckpointCarReachedEvent -= OnCheckpointCarReached;
        EndRaceForRemainingCars();

        GlobalEventSystem<RaceEndedEvent>.Raise(new RaceEndedEvent());
    }

    void EndRaceForRemainingCars()
    {
        // FindAll takes a separate list of cars that are neither failed nor finished; each one
        // then gets a finish time.
        var remaingCars = m_info.FindAll(info => !info.failed && !info.finished);
        for (int i = 0; i < remaingCars.Count; i++)
            EndRaceForOneCar(remaingCars[i].racerCar);
    }

    public void AddRacer(RacerCar racerCar)
    {
        // Adding the same car twice is ignored.
        if (!m_info.Exists(info => info.racerCar == racerCar))
            m_info.Add(new RacerCarRaceInfo(racerCar));
    }

    public void RemoveRacer(RacerCar racerCar)
    {
        m_info.RemoveAll(info => info.racerCar == racerCar);
    }

    public void ForEach(System.Action<RacerCarRaceInfo> action, bool includeFailed = false)
    {
        UpdatePositionsOncePerFrame();

        for (int i = 0; i < m_info.Count; i++)
        {
            if (!m_info[i].failed || includeFailed)
                action(m_info[i]);
        }
    }

    public RacerCarRaceInfo GetRaceInfo(RacerCar racerCar)
    {
        UpdatePositionsOncePerFrame();

        for (int i = 0, c = m_info.Count; i < c; i++)
        {
            var info = m_info[i];
            if (info.racerCar == racerCar)
                return info;
        }

        return null;
    }

    public List<RacerCarRaceInfo> GetAllRaceInfo()
    {
        UpdatePositionsOncePerFrame();

        // This returns the internal list itself, sorted by distance, so changes a caller makes to
        // it change the manager's state.
        return m_info;
    }

    public RacerCarRaceInfo GetPlayerCarRaceInfo()
    {
        UpdatePositionsOncePerFrame();

        for (int i = 0, c = m_info.Count; i < c; i++)
        {
            RacerCarRaceInfo info = m_info[i];
            if (RaceGameCtx.IsPlayerCar(info.racerCar))
                return info;
        }

        return null;
    }

    /// <summary>
    /// Returns the first entry in sorted order that has this position, or null when there is none.
    /// </summary>
    public RacerCarRaceInfo GetRaceInfo(int position)
    {
        UpdatePositionsOncePerFrame();

        for (int i = 0, c = m_info.Count; i < c; i++)
        {
            RacerCarRaceInfo info = m_info[i];
            if (info.position == position)
                return info;
        }

        return null;
    }

    /// <summary>
    /// Position + 1 is the next car back; past the last racer, or before the first for
    /// GetAheadRaceInfo, this returns null.
    /// </summary>
    public RacerCarRaceInfo GetBehindRaceInfo(RacerCarRaceInfo raceInfo)
    {
        return GetRaceInfo(raceInfo.position + 1);
    }

    public RacerCarRaceInfo GetAheadRaceInfo(RacerCarRaceInfo raceInfo)
    {
        return GetRaceInfo(raceInfo.position - 1);
    }

    void Awake()
    {
        DependencyInjector.MakeDependenciesInjected(this);
    }

    void Update()
    {
        if (!raceStarted)
            return;

        UpdatePositionsOncePerFrame();

        if (currentRace != null)
            currentRace.OnUpdate();
    }

    void UpdatePositionsOncePerFrame()
    {
        if (m_lastFrameUpdatePositions != Time.frameCount)
           UpdatePositions(); 
    }

    void UpdatePositions()
    {
        // Sorting uses RacerCarRaceInfo.CompareTo, which puts the greatest distance first.
        m_info.Sort();

        for (int i = 0, c = m_info.Count; i < c; i++)
        {
            // Finished cars keep the position they had when they finished, while running cars take
            // their index in the sorted list plus one.
            if (!m_info[i].finished)
                m_info[i].position = i + 1;
        }

        m_lastFrameUpdatePositions = Time.frameCount;
    }

    void FixedUpdate()
    {
        if (currentRace != null)
            currentRace.OnFixedUpdate();
    }

    void OnCheckpointCarReached(RacerCar racerCar, int checkpointIndex)
    {
        var info = GetRaceInfo(racerCar);
        if (info != null && info.started && !info.failed && !info.finished)
        {
            info.lastPassedCheckpointIndex = checkpointIndex;

            // The finish time is stored relative to the race start, which also marks the car as
            // finished.
            if (m_checkpointManager.IsFinish(checkpointIndex))
                info.finishTime = Time.time - info.startTime;
            
            // Re-sorts right away, even in a frame that has already been sorted, so the race
            // object sees positions that include this checkpoint.
            UpdatePositions();

            if (currentRace != null)
                currentRace.OnCheckpointCarReached(info);
        }
    }

    void CreateCurrentRace(StageMetaMivatro stageMeta)
    {
        CleanupCurrentRace();

        currentRace = CreateRaceDataByType(stageMeta);

        if (currentRace != null)
            currentRace.OnInit(stageMeta);
    }

    void CleanupCurrentRace()
    {
        if (currentRace != null)
        {
            currentRace.Cleanup();
            currentRace = null;
        }
    }

    public void EndRaceForOneCar(RacerCar racerCar)
    {
        var info = GetRaceInfo(racerCar);
        if (info != null)
        {
            // This overwrites any earlier finish time with the time elapsed since the start.
            info.finishTime = Time.time - info.startTime;

            bool isPlayerCar = RaceGameCtx.IsPlayerCar(racerCar);
            // Ending the player's car ends the race for everyone; EndRace then ends the other
            // running cars through this same method.
            if (isPlayerCar)
                EndRace();

            CarUtils.SetControlType(
                info.racerCar.baseCar,
                isPlayerCar ? currentRace.endRacePlayerCarControlType : currentRace.endRaceRivalCarControlType
            );
        }
    }

    /// <summary>
    /// Maps the stage type to its race class; any other stage type throws, which makes Init fail.
    /// </summary>
    private BaseRace CreateRaceDataByType(StageMetaMivatro stageMeta)
    {
        switch (stageMeta.stageType)
        {
            case StageType.Race:
                return new CommonRace(this, stageMeta);
            case StageType.Knockout:
                return new KnockoutRace(this, stageMeta);
            case StageType.SoloRace:
                return new SoloRace(this, stageMeta);
            case StageType.Duel:
                return new DuelRace(this, stageMeta);
            case StageType.CleanRide:
                return new CleanRideRace(this, stageMeta);
            case StageType.Drift:
                return new DriftRace(this, stageMeta);
            case StageType.Points:
                return new ThroughPointsRace(this, stageMeta);
            case StageType.Police:
                return new PoliceRace(this, stageMeta);
            case StageType.Drag:
                return new DragRace(this, stageMeta);
            case StageType.Free:
                return new FreeRace(this, stageMeta);

            default:
                throw new System.ArgumentException("Cannot find race type for stage " + stageMeta.stageType.ToString());
        }
    }
}
