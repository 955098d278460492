/*
 * Orbits the camera around a centre point, taken from an object named CarPositionMarker or else
 * the camera's start position, under a small state machine. Awake fills two delegate arrays
 * indexed by State, and each Update runs the current state's motion and then its transition check.
 * Idle spins slowly, a touch or click drags direction and elevation, and release either holds the
 * position or carries the drag speed back into the idle spin. Timed states end through a coroutine
 * that also reports progress in m_partPassedOfStateTime, and RotateToPosition and Stop let other
 * code drive it.
 */
using UnityEngine;

public class CameraRotation : MonoBehaviour
{
    private enum State
    {
        Idle,
        ForcedRotation,
        LerpFromForcedRotation,
        ForcedFixPosition,
        RotationToTargetPosition,
    }

    /// <summary>
    /// Direction is yaw in degrees around world up, measured from world forward; elevation is the
    /// Euler pitch, positive when looking down at the centre.
    /// </summary>
    public struct SphCoord
    {
        public float direction;
        public float elevation;
    }

    public float idleSecondsToFullCircle = 60f;
    public float secondsToReturnToIdleFromFixedPosition = 15f;
    public float secondsToReturnToIdleFromForcedRotation = 3f;
    public float holdSecondsToFixPosition = 0.1f;
    public float holdMovementToleranceDegrees = 1f;
    public float rotationCenterUpOffset = 0f;
    public float horizontalSpeedSmoothingFactor01 = 0.7f;
    public float newForcedRotationSmoothFactor = 10f;
    public Vector3 rotationOffset;
    public float minElevationAngle = 4f;
    public float maxElevationAngle = 70f;
    public float rotationSensitivity = 1.5f;
    public float distanceFromCenterMin = 7.0f;
    public float distanceFromCenterMax = 10.0f;

    private float m_distanceFromCenter = 7.0f;
    private State m_state;
    /// <summary>
    /// Fraction 0..1 of the running timed state's duration, written by TransitionToStateAfter and
    /// read by the lerping states.
    /// </summary>
    private float m_partPassedOfStateTime;

    private Vector3 m_rotationCenter;

    private SphCoord m_currentCoord;

    private System.Action[] m_stateUpdates;
    private System.Action[] m_stateTransitions;

    private Vector2 m_forcedRotationScreenStart;
    private SphCoord m_forcedRotationInitialCoord;
    private float m_forcedRotationHoldSeconds;
    private float m_forcedRotationCurrentAngle;
    private float m_forcedRotationCurrentSpeed;

    private SphCoord m_rotationToTargetPositionStart;
    private SphCoord m_rotationToTargetPositionTarget;

    private bool m_isOverUiOrOutOfScreen;

    public bool shouldCheckUi = false;

    /// <summary>
    /// Lerps from the current transform orientation to targetCoord over duration seconds and then
    /// holds; a non-positive duration goes straight to ForcedFixPosition without moving.
    /// </summary>
    public void RotateToPosition(SphCoord targetCoord, float duration)
    {
        m_rotationToTargetPositionTarget = targetCoord;
        GetCurrentDirectionAndElevation(out m_rotationToTargetPositionStart);
        SetStateWithTimeout(State.RotationToTargetPosition, duration, State.ForcedFixPosition);
    }

    public void Stop()
    {
        // No timeout is set here, so the camera stays put until a new touch starts a drag.
        SetState(State.ForcedFixPosition);
    }
    private void Empty() {}

    /// <summary>
    /// SetState cancels any earlier scheduled transition, so only the most recent timeout applies.
    /// </summary>
    private void SetStateWithTimeout(State newState, float timeout, State postNewState)
    {
        if (timeout <= 0.0f)
        {
            SetState(postNewState);
            return;
        }

        SetState(newState);
        StartCoroutine(TransitionToStateAfter(timeout, postNewState));
    }

    private void SetState(State newState)
    {
        // Coroutines are stopped before the equality check, so re-entering the same state still
        // cancels its pending timeout.
        StopAllCoroutines();

        if (m_state == newState)
            return;

        if (newState == State.ForcedRotation)
        {
            // The drag is measured from this screen point and starting coordinate, so
            // ForcedRotationUpdate works from absolute offsets rather than per-frame deltas.
            m_forcedRotationScreenStart = UnityExtensions.GetFirstTouchOrMousePosition();
            m_forcedRotationInitialCoord = m_currentCoord;

            // When shouldCheckUi is set, a drag that starts over UI freezes ForcedRotationUpdate
            // until the state changes.
            m_isOverUiOrOutOfScreen = shouldCheckUi && InputUtils.IsPointerOverUIObject();
        }
        else if (m_isOverUiOrOutOfScreen)
        {
            m_isOverUiOrOutOfScreen = false;
        }
        
        m_state = newState;
    }
    private System.Collections.IEnumerator TransitionToStateAfter(float timeout, State newState)
    {
        // Progress starts at 0, so the first frame of the new state lerps from its start values.
        float passed = m_partPassedOfStateTime = 0.0f;
        while (passed < timeout)
        {
            yield return null;
            passed += Time.deltaTime;
            m_partPassedOfStateTime = passed / timeout;
        }
        SetState(newState);
    }

    private void IdleRotation()
    {
        // With idleSecondsToFullCircle at 60, the speed is 6 degrees per second.
        float speed = 360.0f / idleSecondsToFullCircle;
        SetDirectionAndElevation(m_currentCoord.direction + speed * Time.deltaTime, m_currentCoord.elevation);
    }

    private void ForcedRotationUpdate()
    {
        if (m_isOverUiOrOutOfScreen)
            return;
        
        Vector2 mousePosNew = UnityExtensions.GetFirstTouchOrMousePosition();

        float elevationSpan = Mathf.Abs(maxElevationAngle - minElevationAngle);
        // Screen y grows upward, so dragging up lowers elevation: with the 4..70 span, sensitivity
        // 1.5 and a drag of half the screen height, elevation drops by 66 × 0.5 × 1.5 = 49.5
        // degrees before clamping.
        float elevationDelta = -elevationSpan * (mousePosNew.y - m_forcedRotationScreenStart.y) / Screen.height * rotationSensitivity;

        float elevation = Mathf.Clamp(elevationDelta + m_forcedRotationInitialCoord.elevation, minElevationAngle, maxElevationAngle);

        float directionTarget = m_forcedRotationInitialCoord.direction;
        // A drag across the full screen width turns 360 × rotationSensitivity degrees, 540 at the
        // default 1.5.
        directionTarget += 360.0f * (mousePosNew.x - m_forcedRotationScreenStart.x) / Screen.width * rotationSensitivity;
        // Lerping by 10 × deltaTime (about 0.16 at 60 fps) eases the direction toward the finger
        // instead of snapping to it.
        float direction = Mathf.Lerp(m_currentCoord.direction, directionTarget, newForcedRotationSmoothFactor * Time.deltaTime);

        float speedMeasured = (direction - m_currentCoord.direction);
        // Keeps a smoothed degrees-per-second speed that LerpFromForcedRotation later starts from;
        // each frame moves it 70% of the way to the new measurement.
        m_forcedRotationCurrentSpeed = Mathf.Lerp(m_forcedRotationCurrentSpeed, speedMeasured / Time.deltaTime, horizontalSpeedSmoothingFactor01);
        // The tolerance is compared with this frame's degrees, not a per-second rate, and the hold
        // time resets as soon as one frame moves more.
        if (Mathf.Abs(speedMeasured) <= holdMovementToleranceDegrees)
        {
            m_forcedRotationHoldSeconds += Time.deltaTime;
        }
        else
        {
            m_forcedRotationHoldSeconds = 0;
        }

        m_forcedRotationCurrentAngle = direction;
        SetDirectionAndElevation(m_forcedRotationCurrentAngle, elevation);
    }

    private void LerpFromForcedRotationUpdate()
    {
        float speedTarget = 360.0f / idleSecondsToFullCircle;
        // Pow(t, 0.1) rises steeply, so most of the release speed is gone early: at t 0.01 the
        // blend toward idle speed is about 0.63, and at t 0.5 about 0.93.
        float speed = Mathf.Lerp(m_forcedRotationCurrentSpeed, speedTarget, Mathf.Pow(m_partPassedOfStateTime, 0.1f));
        SetDirectionAndElevation(m_currentCoord.direction + speed * Time.deltaTime, m_currentCoord.elevation);
    }

    private void RotationToTargetPositionUpdate()
    {
        SetDirectionAndElevation(
            Mathf.Lerp(m_rotationToTargetPositionStart.direction, m_rotationToTargetPositionTarget.direction, m_partPassedOfStateTime),
            Mathf.Lerp(m_rotationToTargetPositionStart.elevation, m_rotationToTargetPositionTarget.elevation, m_partPassedOfStateTime));
    }

    private void IdleTransitions()
    {
        if (InputUtils.IsTouch(TouchPhase.Began, shouldCheckUi))
            SetState(State.ForcedRotation);
    }

    private void ForcedRotationTransitions()
    {
        // Nothing changes while the finger or mouse is still down.
        if (InputUtils.IsHasTouch())
            return;

        // A pointer held still for holdSecondsToFixPosition before release keeps the camera fixed,
        // 15 s by default; otherwise it coasts from the drag speed, 3 s by default; both then
        // return to Idle.
        if (m_forcedRotationHoldSeconds >= holdSecondsToFixPosition)
            SetStateWithTimeout(State.ForcedFixPosition, secondsToReturnToIdleFromFixedPosition, State.Idle);
        else
            SetStateWithTimeout(State.LerpFromForcedRotation, secondsToReturnToIdleFromForcedRotation, State.Idle);
    }

    private void GetCurrentDirectionAndElevation(out SphCoord result)
    {
        Vector3 projForXz = transform.forward;
        projForXz.y = 0;
        // Signed yaw is the angle between world forward and the horizontal forward, negative when
        // facing toward -x.
        result.direction = Vector3.Angle(Vector3.forward, projForXz) * Mathf.Sign(projForXz.x);
        // Pitch is the angle between forward and its horizontal projection, made positive when
        // looking down to match the x axis of Quaternion.Euler.
        result.elevation = -Vector3.Angle(projForXz, transform.forward) * Mathf.Sign(transform.forward.y);
    }
    private void SetDirectionAndElevation(float direction, float elevation)
    {
        Quaternion q = Quaternion.Euler(elevation, direction, 0);
        Vector3 dir = q * Vector3.forward;
        // Placing the camera m_distanceFromCenter back from the centre along the view direction
        // keeps the centre in view, and LookAt then aims at it exactly.
        var newPos = GetRotationCenterWithOffset() - dir * m_distanceFromCenter;
        transform.position = newPos;
        transform.LookAt(GetRotationCenterWithOffset());
        
        // rotationOffset is added in Euler degrees after LookAt, tilting the view away from the
        // exact centre.
        transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + rotationOffset);

        // Angles are stored as passed in, without wrapping, so Idle keeps increasing direction.
        m_currentCoord.direction = direction;
        m_currentCoord.elevation = elevation;
    }

    private Vector3 GetRotationCenterWithOffset()
    {
        return m_rotationCenter + Vector3.up * rotationCenterUpOffset;
    }

    private void Awake()
    {
        // The component removes itself unless the same GameObject has a Camera.
        if (GetComponent<Camera>() == null)
        {
            Trace.LogError("CameraRotation on the GO with no camera on it");
            Destroy(this);
            return;
        }
        System.Array states = System.Enum.GetValues(typeof(State));
        m_stateUpdates = new System.Action[states.Length];
        m_stateUpdates[(int)State.Idle]                     = IdleRotation;
        m_stateUpdates[(int)State.ForcedRotation]           = ForcedRotationUpdate;
        m_stateUpdates[(int)State.LerpFromForcedRotation]   = LerpFromForcedRotationUpdate;
        m_stateUpdates[(int)State.ForcedFixPosition]        = Empty; //Nothing to do here
        m_stateUpdates[(int)State.RotationToTargetPosition] = RotationToTargetPositionUpdate;

        m_stateTransitions = new System.Action[states.Length];
        m_stateTransitions[(int)State.Idle]                     = IdleTransitions;
        m_stateTransitions[(int)State.ForcedRotation]           = ForcedRotationTransitions;
        // Every state except ForcedRotation uses IdleTransitions, so a new touch interrupts any of
        // them.
        m_stateTransitions[(int)State.LerpFromForcedRotation]   = IdleTransitions;
        m_stateTransitions[(int)State.ForcedFixPosition]        = IdleTransitions;
        m_stateTransitions[(int)State.RotationToTargetPosition] = IdleTransitions;

        var marker = GameObject.Find("CarPositionMarker");
        // The centre is fixed here, so later movement of the marker does not move the orbit.
        m_rotationCenter = (marker == null) ? transform.position : marker.transform.position;
        // Aiming at the centre first lets GetCurrentDirectionAndElevation derive the starting
        // angles from where the camera was placed.
        transform.LookAt(GetRotationCenterWithOffset());
        GetCurrentDirectionAndElevation(out m_currentCoord);

        #region iPad distanceFromCenter calc

        float screenHeightAtOpposite = 0.75f;
        float screenHeight = 0.1875f;
        // Interpolates the distance from the aspect ratio: a height/width of 0.75 gives portion 0
        // and distanceFromCenterMax (10), while 0.5625 gives portion 1 and distanceFromCenterMin
        // (7); other ratios extrapolate past either end.
        float heightDif = screenHeightAtOpposite - (float)Screen.height / (float)Screen.width;
        float portionOfHeight = heightDif / screenHeight;
        m_distanceFromCenter = distanceFromCenterMax - (distanceFromCenterMax - distanceFromCenterMin) * portionOfHeight;

        #endregion

    }

    private void Update()
    {
        // Transitions run after motion, so a state entered this frame starts moving on the next
        // Update.
        m_stateUpdates[(int)m_state].Invoke();
        m_stateTransitions[(int)m_state].Invoke();
    }
}
