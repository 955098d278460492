/*
 * Holds one racer's race state: checkpoint progress, timing, position and failure. It orders
 * racers so that sorting puts the car farthest along the track first. started and finished are
 * derived from whether the start and finish times are set.
 */
using DB.Meta;
using System;
using UnityEngine;

public class RacerCarRaceInfo : IComparable<RacerCarRaceInfo>
{
    public RacerCarRaceInfo(RacerCar racerCar)
    {
        this.racerCar = racerCar;
        lastPassedCheckpointIndex = -1;
        startTime = null;
        finishTime = null;
        position = 0;
    }

    public BaseCar baseCar => racerCar.baseCar;

    public RacerCar racerCar { get; private set; }

    public int lastPassedCheckpointIndex { get; set; }

    public bool started => startTime != null;

    public bool finished => finishTime != null;

    public bool failed { get; set; }

    public int position { get; set; }

    public float? startTime { get; set; }

    public float? finishTime { get; set; }

    public float timeLimit { get; set; }

    /// <summary>
    /// Returns the finish time once finished, otherwise the time elapsed since the start, and null
    /// before the start.
    /// </summary>
    public float? currentRaceTime => finishTime != null ? finishTime.Value : (startTime != null ? Time.time - startTime.Value : (float?)null);

    /// <summary>
    /// The comparison is reversed, so a larger distance sorts earlier and a list sorted this way
    /// runs from leader to last.
    /// </summary>
    public int CompareTo(RacerCarRaceInfo other)
    {
        if (distanceFromStart < other.distanceFromStart)
            return 1;

        if (distanceFromStart > other.distanceFromStart)
            return -1;

        return 0;
    }

    public float distanceFromStart => racerCar.baseCar.positionOnTrack.distanceFromStart;
}
