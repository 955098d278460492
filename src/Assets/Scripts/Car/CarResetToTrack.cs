/*
 * Watches a race car after each of its updates and moves it back onto the track when it stands
 * still, drives backwards, moves oddly, strays too far across the lane, falls below the track, or
 * stays overturned. OnEnable subscribes OnPostUpdate to the BaseCar. Each call first stops the
 * component once the race info is missing, failed or finished. It then runs the overturn timer for
 * the player car, and otherwise picks one reason in DetectResetReasons and hands it to
 * SuggestOrMakeReset. For the player a reason must persist for respawnSuggestionSec while a
 * respawn suggestion is raised; other cars are reset at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils.CustomEvents;
using Utils.Timers;
using Data = DB.Globals.GlobalParams.ResetParams;

[AddComponentMenu("Scripts/Car/CarResetToTrack")]
[RequireComponent(typeof(RacerCar))]
public class CarResetToTrack : MonoBehaviour
{
    /// <summary>
    /// None means no reason was found; in the ignore list All covers every reason except None and
    /// Other.
    /// </summary>
    public enum ResetType
    {
        None,
        Stand,
        BackwardMove,
        MaxDistance,
        FallDown,
        UpsideDown,
        Other,
        All
    }

    /// <summary>
    /// A callback tied to one reset reason, run at most once per instance, delay seconds after its
    /// first DoAction call.
    /// </summary>
    private class ResetInfo
    {
        public ResetType type;
        public Action action;
        public float delay;
        private bool m_actionCalled;

        public void DoAction()
        {
            // Later calls do nothing, so the action fires once even when its reason recurs or
            // SetUpsideDownState calls it again.
            if ( m_actionCalled )
                return;

            TimeController.RunCoroutine(CoroutineUtilities.CallAfterSeconds(delay, () =>
            {
                action.Call();
            }));

            m_actionCalled = true;
        }

        public bool IsType(ResetType type)
        {
            return this.type == type;
        }
    }

    private BaseCar m_baseCar;
    private RacerCar m_racerCar;
    private Data m_params;

    /// <summary>
    /// Furthest distanceFromStart reached so far; the backward check measures against it.
    /// </summary>
    private float m_maxTrackPosition;
    /// <summary>
    /// Counts down from respawnSuggestionSec for the player car while a counting reason persists; a
    /// reset is tried once it drops below zero.
    /// </summary>
    private float m_resetTimer;
    /// <summary>
    /// Non-null while the speed-curve test is tracking a run that started above
    /// speedThresholdTestHiKPH.
    /// </summary>
    private float? m_prevSpeedKPH;

    /// <summary>
    /// Counts down from standTimeSec while the car is at or below standMaxSpeedKPH.
    /// </summary>
    private float m_standTimer = -1;
    /// <summary>
    /// While positive, SpeedCurveThresholdTest keeps reporting a reason; -1 means inactive.
    /// </summary>
    private float m_speedThresholdTimer = -1;
    /// <summary>
    /// -1 means idle; otherwise the seconds left before an overturned car is reset.
    /// </summary>
    private float m_resetUpsideDownTimer = -1;
    private bool m_upsideDown;
    /// <summary>
    /// Kept squared so it can be compared with sqrMagnitude without a square root.
    /// </summary>
    private float m_sqrMaxAngularMagnitude;
    /// <summary>
    /// Seconds spent continuously below slowMoveSpeedKPH.
    /// </summary>
    private float m_carTooSlowTimer;
    private RareUpdate m_speedThresholdUpdate;
    private List<ResetInfo> m_resetInfos = new List<ResetInfo>();
    private List<ResetType> m_resetIgnoreTypes = new List<ResetType>();

    /// <summary>
    /// Raised with whether the car is standing and the stand progress from 0 to 1.
    /// </summary>
    public event Action<bool, float> StandEvent;
    /// <summary>
    /// Raised each time MakeReset(ResetType) runs during RacePlayState, before the car is moved,
    /// and after a successful overturn reset.
    /// </summary>
    public event Action<ResetType> ResetEvent;

    void Awake()
    {
        m_baseCar = this.GetExistingComponent<BaseCar>();
        m_racerCar = this.GetExistingComponent<RacerCar>();
        m_params = DB.Globals.GlobalParams.instance.resetParams;
        m_resetTimer = m_params.respawnSuggestionSec;
        m_standTimer = m_params.standTimeSec;

        // Paces how often the speed-curve test refreshes its reference speed.
        m_speedThresholdUpdate = new RareUpdate( m_params.speedThresholdTestTime );
        m_sqrMaxAngularMagnitude = m_params.upsideDownMaxAngularMagnitudeForResetTimer * m_params.upsideDownMaxAngularMagnitudeForResetTimer;
    }

    void OnEnable()
    {
        m_baseCar.PostUpdateEvent += OnPostUpdate;

        // Actions and ignore types registered before this point are discarded, so callers must
        // register while the component is enabled.
        m_resetInfos.Clear();
        m_resetIgnoreTypes.Clear();
    }

    void OnDisable()
    {
        // Skips unsubscribing when the BaseCar is missing or destroyed.
        if ( m_baseCar != null )
            m_baseCar.PostUpdateEvent -= OnPostUpdate;

        m_resetInfos.Clear();
        m_resetIgnoreTypes.Clear();
    }

    void SuggestRespawnToPlayer(bool suggest)
    {
        GlobalEventSystem.GlobalEventSystem<SuggestRespawnToPlayerEvent>.Raise( new SuggestRespawnToPlayerEvent() { suggestOn = suggest } );
    }

    /// <summary>
    /// Returns the first reason found, in a fixed order: stand, backward, slow move (player only),
    /// lane distance, fall; later checks are skipped that frame.
    /// </summary>
    private ResetType DetectResetReasons()
    {
        // Car stand check
        if ( !m_upsideDown || !CarUtils.IsPlayerCar( m_racerCar ) )
        {
            // The stand timer is not advanced for an overturned player car, so standing still
            // upside down does not also count toward a stand reset.
            if ( UpdateStand() )
                return ResetType.Stand;
        }

        // Back drive check
        var posOnTrack = m_baseCar.positionOnTrack;

        float distance = posOnTrack.distanceFromStart;
        m_maxTrackPosition = Mathf.Max( m_maxTrackPosition, distance );

        // Example: furthest reached 500, now 480, backTraverseDistance 15: 20 > 15, so
        // BackwardMove.
        if ( m_maxTrackPosition - distance > m_params.backTraverseDistance )
            return ResetType.BackwardMove;

        // Slow move test
        if ( CarUtils.IsPlayerCar( m_racerCar ) && !m_upsideDown )
        {
            // The || short-circuits, so while the car is too slow the speed-curve and direction
            // tests do not run and their state is not advanced.
            if ( CarTooSlowTest() || SpeedCurveThresholdTest() || ArsyVersyMoveTest() )
                return ResetType.Other;
        }

        // Max distance check
        if ( m_params.laneMaxDistance > 0 && Mathf.Abs( posOnTrack.laneEntry.acrossLane ) > m_params.laneMaxDistance )
            return ResetType.MaxDistance;

        // Fall check
        if ( m_params.fallMaxDistance > 0 )
        {
            float heightAboveTrack = posOnTrack.GetHeightAboveTrack();
            // A car below the track has negative height, so its depth is compared with
            // fallMaxDistance; a limit of zero or less skips this check.
            if ( -heightAboveTrack > m_params.fallMaxDistance )
                return ResetType.FallDown;
        }

        return ResetType.None;
    }

    private bool IsCarStateValid()
    {
        var raceInfo = RaceGameCtx.instance.raceManager.GetRaceInfo( m_racerCar );
        return raceInfo != null && !raceInfo.failed && !raceInfo.finished;
    }

    void OnPostUpdate()
    {
        // A false result has already disabled the component, and OnDisable then unsubscribes and
        // clears the registered actions and ignore types.
        if ( CheckEnable() == false )
            return;

        // While the overturn countdown runs, the other reasons are not checked that frame.
        if ( UpsideDownTest() )
            return;

        var detection = DetectResetReasons();
        SuggestOrMakeReset( detection );
    }

    private bool CheckEnable()
    {
        if ( !IsCarStateValid() )
        {
            enabled = false;
            return false;
        }

        return true;
    }

    private bool UpsideDownTest()
    {
        if ( CarUtils.IsPlayerCar( m_racerCar ) && m_params.upsideDownTimeSec > 0 )
        {
            if ( UpdateUpsideDown() )
                return true;
        }

        return false;
    }

    private void SuggestOrMakeReset(ResetType resetType)
    {
        bool result = resetType != ResetType.None;

        if ( CarUtils.IsPlayerCar( m_racerCar ) )
        {
            if ( result == false )
            {
                // Any frame without a reason restarts the full suggestion delay.
                m_resetTimer = m_params.respawnSuggestionSec;
            }
            else if ( IsIgnoreResetType(resetType) == false || m_baseCar.positionOnTrack.distanceFromStart < 0)
            {
                // Ignored reasons still count down while the car is behind the start line.
                m_resetTimer -= Time.deltaTime;

                if ( m_resetTimer < 0 )
                {
                    // A refused or failed reset turns the suggestion off for this frame.
                    if ( MakeReset( resetType ) == false)
                        result = false;
                }
            }

            // Raised every frame for the player car, so the suggestion stays on while any reason
            // persists, including an ignored one that does not count down.
            SuggestRespawnToPlayer( result );
        }
        else if ( result )
        {
            // Other cars get no suggestion delay; ignore types are still checked inside MakeReset.
            MakeReset( resetType );
        }
    }

    private bool CarTooSlowTest()
    {
        if ( m_baseCar.curSpeedKPH < m_params.slowMoveSpeedKPH )
        {
            m_carTooSlowTimer += Time.deltaTime;

            // Any frame at or above slowMoveSpeedKPH resets the count, so the time below it must
            // be unbroken.
            if ( m_carTooSlowTimer > m_params.slowMoveTime )
                return true;
        }
        else
        {
            m_carTooSlowTimer = 0;
        }

        return false;
    }

    private bool ArsyVersyMoveTest()
    {
        if ( m_baseCar.curSpeedKPH > m_params.arsyVersyMinSpeedKPH )
        {
            float arg = m_baseCar.GetCarDirProjectionOnRoadDir();
            // Example: arsyVersyMinAngle 120 gives 30 degrees, cos 0.866, so the test trips when
            // the projection falls below -0.866.
            float arsyVersyMinAngle = (m_params.arsyVersyMinAngle - 90) * Mathf.Deg2Rad;

            if ( arg < -Mathf.Cos( arsyVersyMinAngle ) )
                return true;
        }

        return false;
    }

    private bool SpeedCurveThresholdTest()
    {
        // Once tripped, the test keeps reporting for speedThresholdExitTime seconds.
        if ( m_speedThresholdTimer > 0 )
        {
            m_speedThresholdTimer -= Time.deltaTime;
            return true;
        }

        // Tracking starts when the car first exceeds speedThresholdTestHiKPH.
        if ( m_prevSpeedKPH == null && m_baseCar.curSpeedKPH > m_params.speedThresholdTestHiKPH )
        {
            m_prevSpeedKPH = m_baseCar.curSpeedKPH;
            m_speedThresholdUpdate.Reset(-1);
        }

        if ( m_prevSpeedKPH != null )
        {
            // Falling below speedThresholdTestLoKPH while tracking stops tracking and starts the
            // hold timer.
            if ( m_baseCar.curSpeedKPH < m_params.speedThresholdTestLoKPH )
            {
                m_prevSpeedKPH = null;
                m_speedThresholdUpdate.Reset(-1);
                m_speedThresholdTimer = m_params.speedThresholdExitTime;
                return true;
            }
            else
            {
                // Otherwise the reference speed is refreshed each time the RareUpdate interval
                // elapses.
                if ( m_speedThresholdUpdate.IsReady( Time.deltaTime ) )
                    m_prevSpeedKPH = m_baseCar.curSpeedKPH;
            }
        }

        return false;
    }

    private bool IsCarUpsideDown()
    {
        Vector3 trackNormal = m_baseCar.positionOnTrack.basisNormal;
        Vector3 carUpDir = m_baseCar.state.up;

        // Tilt is measured separately in the z-y plane and the x-y plane, each against its own
        // threshold.
        return IsCarOverAngle( trackNormal.z, trackNormal.y, carUpDir.z, carUpDir.y, m_params.upsideDownAbsoluteAngleForward ) ||
               IsCarOverAngle( trackNormal.x, trackNormal.y, carUpDir.x, carUpDir.y, m_params.upsideDownAbsoluteAngleSide );
    }

    private bool UpdateUpsideDown()
    {
        // Car overturned
        if ( IsCarUpsideDown() )
        {
            // Arms the countdown only once, so staying overturned does not restart it.
            if ( m_resetUpsideDownTimer == -1 )
                m_resetUpsideDownTimer = m_params.upsideDownTimeSec;
        }
        // Car NOT overturned and right-side
        else if ( m_resetUpsideDownTimer != -1 && m_baseCar.state.angularVelocity.sqrMagnitude <= m_sqrMaxAngularMagnitude )
        {
            // Cancelled only when the car is upright and its spin is within the limit; an upright
            // car that still spins keeps counting.
            m_resetUpsideDownTimer = -1;
            SetUpsideDownState( false );
        }

        if ( m_resetUpsideDownTimer > 0 )
        {
            // Example: upsideDownTimeSec 3 with 1.5 s left gives progress 0.5.
            float resetTime = m_params.upsideDownTimeSec - m_resetUpsideDownTimer;
            float resetProgress = resetTime / m_params.upsideDownTimeSec;

            m_resetUpsideDownTimer -= Time.deltaTime;
            SetUpsideDownState( true, resetProgress );

            if ( m_resetUpsideDownTimer <= 0 )
            {
                m_resetUpsideDownTimer = -1;

                // The plain MakeReset is used, so no reason action runs here and ignore types do
                // not apply.
                if ( MakeReset() )
                {
                    ResetEvent.Call( ResetType.UpsideDown );
                    // If the reset fails, m_upsideDown stays set until the car is seen upright and
                    // calm again.
                    SetUpsideDownState( false, 0 );
                }
            }

            // Returning true makes OnPostUpdate skip the other reasons while counting.
            return true;
        }

        return false;
    }

    private void SetUpsideDownState(bool upsideDown, float resetProgress = 0)
    {
        m_upsideDown = upsideDown;

        // Called on both entering and leaving, but ResetInfo runs its action only once.
        DoAction( ResetType.UpsideDown );

        if ( CarUtils.IsPlayerCar( m_racerCar ) )
        {
            GlobalEventSystem.GlobalEventSystem<PlayerCarUpsideDownEvent>.Raise( new PlayerCarUpsideDownEvent()
            {
                upsideDown = upsideDown,
                resetProgress = resetProgress,
            } );
        }
    }

    private void DoAction(ResetType resetType)
    {
        var info = GetResetInfo( resetType );
        if ( info != null )
            info.DoAction();
    }

    private ResetInfo GetResetInfo(ResetType resetType)
    {
        // Only the first ResetInfo registered for a type is found.
        return m_resetInfos.Find( info => info.IsType( resetType ) );
    }

    public void AddResetInfo(Action action, float delay, params ResetType[] resetTypes)
    {
        // One ResetInfo per type, each with its own once-only flag, so the shared action can run
        // once per type.
        foreach ( var resetType in resetTypes )
        {
            var info = new ResetInfo()
            {
                action = action,
                type = resetType,
                delay = delay
            };

            m_resetInfos.Add( info );
        }
    }

    public void AddResetIgnoreTypes( params ResetType[] resetTypes)
    {
        foreach ( var resetType in resetTypes )
            m_resetIgnoreTypes.AddOnce( resetType );
    }

    bool IsIgnoreResetType(ResetType resetType)
    {
        // && binds tighter than ||: a listed type is ignored, and All ignores every type except
        // Other and None. With only All listed, Stand is ignored but Other is not.
        return m_resetIgnoreTypes.Contains( resetType ) || 
               m_resetIgnoreTypes.Contains( ResetType.All ) && resetType != ResetType.Other && resetType != ResetType.None;
    }

    bool UpdateStand()
    {
        float speedKPH = m_baseCar.curSpeedKPH;

        if ( m_params.standTimeSec > 0 )
        {
            if ( speedKPH > m_params.standMaxSpeedKPH )
            {
                // The false event is raised only on the frame the timer is restored, not on every
                // moving frame.
                if ( m_standTimer != m_params.standTimeSec )
                {
                    m_standTimer = m_params.standTimeSec;
                    StandEvent.Call( false, 0 );
                }

                return false;
            }

            m_standTimer -= Time.deltaTime;

            var info = GetResetInfo( ResetType.Stand );
            float maxStandTime = m_params.standTimeSec;

            // The Stand action's delay stretches the progress range. Example: standTimeSec 4,
            // delay 1, 2 s left: 1 - 2/5 = 0.6.
            if ( info != null )
                maxStandTime += info.delay;

            float progress = Mathf.Clamp01( 1 - m_standTimer / maxStandTime );
            StandEvent.Call( true, progress );

            return m_standTimer <= 0;
        }

        return false;
    }

    /// <summary>
    /// During RacePlayState the reason's action runs and ResetEvent is raised even if the reset is
    /// then refused; an ignored reason moves the car only at or before the start line.
    /// </summary>
    public bool MakeReset(ResetType resetType)
    {
        if ( States.IsCurrent<RacePlayState>() )
        {
            var resetInfo = GetResetInfo( resetType == ResetType.All ? ResetType.All : resetType );
            if ( resetInfo != null )
                resetInfo.DoAction();

            ResetEvent.Call( resetType );

            if ( IsIgnoreResetType( resetType ) && m_baseCar.positionOnTrack.distanceFromStart > 0 )
                return false;
        }

        return MakeReset();
    }

    public bool MakeReset()
    {
        if ( CarUtils.IsPlayerCar( m_racerCar ) )
            SuggestRespawnToPlayer( false );

        // Clears the speed-curve and stand state so the respawned car is not flagged again at
        // once.
        m_prevSpeedKPH = null;
        m_speedThresholdTimer = -1;
        m_standTimer = m_params.standTimeSec;

        int finishDistance = RaceGameCtx.instance.stageMeta.finishDistance;
        float resetDistance = m_baseCar.positionOnTrack.distanceFromStart + m_params.forwardOffset;

        // Example: finish 5000, distance 4990, forwardOffset 20: 5010 exceeds the finish, so the
        // target becomes 4980.
        if ( resetDistance > finishDistance )
            resetDistance = finishDistance - m_params.forwardOffset;

        TrackLane lane;
        float laneDistance;
        bool result = RaceGameCtx.instance.carsManager.FindFreePosition( m_baseCar, resetDistance, 5, 10, out lane, out laneDistance );
        if ( result == false )
            return false;

        // laneDistance is added to the start of the lane's parent segment to get a distance from
        // the start.
        float newDistance = lane.parent.data.distanceFromStart + laneDistance;
        if ( newDistance > finishDistance )
            return false;

        Vector3 pos;
        Vector3 dir;

        lane.spline.SamplePoint( laneDistance, out pos, out dir );
        dir.Normalize();

        // Spawns facing along the spline with velocity resetSpeedKPH converted to metres per
        // second.
        m_baseCar.SetSpawnPosition( pos, Quaternion.LookRotation( dir ), dir * CarUtils.KPH2MPS( m_params.resetSpeedKPH ) );

        // Clears throttle, brake and steering so none carry into the respawn.
        m_baseCar.pelvaLix.accelerate = 0;
        m_baseCar.pelvaLix.brake = 0;
        m_baseCar.pelvaLix.SetSteer( 0, false );

        return true;
    }

    private static bool IsCarOverAngle(float trackAxisY, float trackAxisX, float carAxisY, float carAxisX, float overAngle)
    {
        // A threshold of zero or less disables this axis.
        if ( overAngle <= 0 )
            return false;
        
        float trackAngle = GetAngle( trackAxisY, trackAxisX );
        float carAngle = GetAngle( carAxisY, carAxisX );

        // The difference is taken modulo 360 and made absolute. Example: track normal (0,1,0)
        // gives 0, car up (0,-1,0) gives 180, so a threshold of 90 reports overturned.
        float diff = Mathf.Abs( (carAngle - trackAngle) % 360 );

        return diff >= overAngle;
    }

    private static float GetAngle(float y, float x)
    {
        // Degrees between -180 and 180.
        return Mathf.Atan2( y, x ) * Mathf.Rad2Deg;
    }
}
