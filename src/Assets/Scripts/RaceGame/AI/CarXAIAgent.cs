/*
 * Wraps track obstacles and cars as AI agents that exchange CarXAIApi input and output records.
 * Each agent takes a unique uid from a static counter when it is built. The obstacle agent
 * computes its input once and ignores outputs. The car agent builds a fresh input from the car's
 * track position and state on every GetInput call. Its ApplyOutput turns the returned target
 * offset and speeds into steer, brake and throttle, plus a corrective velocity change and torque
 * on the rigidbody. Reset runs when enabled actually changes or SetAIType is called; it clears the
 * spline sample cache and stops any running steer-noise coroutine.
 */
using System.Collections;
using UnityEngine;



public abstract class CarXAIAgentBase : ICarXAIAgent
{
    /// <summary>
    /// Static counter shared by every agent subclass. It starts at 1, so issued ids are positive,
    /// unlike the -1 in the empty target input.
    /// </summary>
    private static int s_uidNext = 1;

    public int uid;

    public abstract CarXAIApi.CarInput GetInput();

    public abstract void ApplyOutput(CarXAIApi.CarOutput output);

    /// <summary>
    /// The base constructor runs before a subclass constructor body, so uid is already set when the
    /// obstacle agent copies it into its input.
    /// </summary>
    public CarXAIAgentBase()
    {
        uid = GetNextUID();
    }

    public CarXAIApi.CarType aiType
    {
        get;
        protected set;
    }

    /// <summary>
    /// By default an agent has no target input, and GetTargetInput returns the shared static
    /// record.
    /// </summary>
    public virtual bool hasTargetInput
    {
        get
        {
            return false;
        }
    }

    public virtual CarXAIApi.CarTargetInput GetTargetInput()
    {
        return s_emptyTargetInput;
    }

    /// <summary>
    /// Post-increment returns the current value and then bumps it: the first agent gets 1, the next
    /// gets 2.
    /// </summary>
    private static int GetNextUID()
    {
        return s_uidNext++;
    }

    /// <summary>
    /// Both ids are -1, outside the range GetNextUID hands out.
    /// </summary>
    private static CarXAIApi.CarTargetInput s_emptyTargetInput = new CarXAIApi.CarTargetInput()
    {
        uid = -1,
        targetUid = -1,
    };
}//eof clas


/// <summary>
/// Agent for a static track obstacle: its input is fixed in the constructor and returned unchanged,
/// and any output is ignored.
/// </summary>
public sealed class CarXAIObstacleAgent : CarXAIAgentBase
{
    private AiObstacle m_obstacle;
    private CarXAIApi.CarInput m_input;

    public CarXAIObstacleAgent(AiObstacle obstacle)
    {
        m_obstacle = obstacle;
        aiType = CarXAIApi.CarType.Obstacle;

        m_input = new CarXAIApi.CarInput();
        m_input.type = (int)aiType;
        m_input.uid = uid;
        m_input.flag = (int)(0);

        Bounds localBounds = m_obstacle.localBounds;
        Vector3 localPosition = m_obstacle.cachedTransform.localPosition;
        // Bounds are padded by 0.5 on each side in X and Z. Position is the bounds centre plus the
        // local position, with Z shifted by the track item's distance from start. Example:
        // extents.x 1, center.z 2, localPosition.z 3 and distanceFromStart 100 give halfWidth 1.5
        // and posZ 105.
        m_input.halfWidth = localBounds.extents.x + 0.5f;
        m_input.halfHeight = localBounds.extents.z + 0.5f;
        m_input.posX = localBounds.center.x + localPosition.x;
        m_input.posZ = localBounds.center.z + localPosition.z + m_obstacle.trackItem.data.distanceFromStart;
        // Zero speeds, accelerations and limits describe a body that does not move.
        m_input.speedX = 0f;
        m_input.speedZ = 0f;
        m_input.accelX = 0f;
        m_input.accelZ = 0f;
        m_input.maxAccelFront = 0f;
        m_input.maxAccelBrake = 0f;
        m_input.maxSideVel = 0f;
        m_input.maxSideAccel = 0f;
        m_input.invRadius = 0f;
    }

    public override CarXAIApi.CarInput GetInput()
    {
        return m_input;
    }

    /// <summary>
    /// Does nothing, because the obstacle has no controls to drive.
    /// </summary>
    public override void ApplyOutput(CarXAIApi.CarOutput output)
    {
    }
}//eof class


/// <summary>
/// Agent that drives a BaseCar from AI output; it acts only while enabled, and its limits follow
/// the skill value.
/// </summary>
public sealed class CarXAICarAgent : CarXAIAgentBase
{
    private BaseCar m_car;
    private IExternalTargetInputProvider m_targetInputProvider;
    private CarXAIApi.CarFlag m_carFlag;
    private bool m_enabled;

    /// <summary>
    /// Derived limits that only the skill setter writes, each a multiple of the gravity magnitude.
    /// </summary>
    private float m_maxSideAccel;
    private float m_maxSideVel;
    private float m_maxAccelFront;
    private float m_maxAccelBrake;
    private float m_skill;
    private float m_extBrake;
    private float m_gravity;

    /// <summary>
    /// Reused across GetTarget calls when sampling the track spline, and cleared on Reset.
    /// </summary>
    private TrackSpline.SampleCache m_targetSampleCache = new TrackSpline.SampleCache();

    /// <summary>
    /// Added to the raw steer in GetSteer. ApplySteerNoise drives it, and it returns to 0 when the
    /// coroutine ends or Reset runs.
    /// </summary>
    private float m_steerNoise;
    private Coroutine m_applySteerNoiseCoroutine;

    /// <summary>
    /// Gravity is read before skill is set because the skill setter needs it. Setting enabled to
    /// false here does not call Reset, since the field already defaults to false. maxThrottle at
    /// float.MaxValue means the Min in ApplyOutput never caps the throttle.
    /// </summary>
    public CarXAICarAgent(BaseCar car)
    {
        m_car = car;
        m_gravity = Physics.gravity.magnitude;
        skill = 1f;
        extBrake = 0f;
        extSpeedLimitMPS = 0f;
        m_steerNoise = 0f;
        forceSteer = null;
        maxThrottle = float.MaxValue;
        lockToForward = false;
        enabled = false;
        SetAIType(CarXAIApi.CarType.Obstacle);
    }

    public float extBrake
    {
        get
        {
            return m_extBrake;
        }
        set
        {
            // Clamped to [0,1], so the AI-driven brake in ApplyOutput never starts above full.
            m_extBrake = Mathf.Clamp01(value);
        }
    }

    /// <summary>
    /// When set, this value replaces the computed steering in ApplyOutput and turns ApplyCheats
    /// off.
    /// </summary>
    public float? forceSteer
    {
        get;
        set;
    }

    /// <summary>
    /// Caps the 0-or-1 throttle chosen in ApplyOutput; 0.5, for example, gives half throttle.
    /// </summary>
    public float maxThrottle
    {
        get;
        set;
    }

    /// <summary>
    /// Zeros the lateral target offset in ApplyOutput and turns ApplyCheats off.
    /// </summary>
    public bool lockToForward
    {
        get;
        set;
    }

    /// <summary>
    /// Extra speed cap in m/s, used only when it is positive and below the position-based maximum
    /// speed.
    /// </summary>
    public float extSpeedLimitMPS
    {
        get;
        set;
    }

    /// <summary>
    /// Clamps to [0,1] and recomputes the four limits linearly. With gravity 9.81: skill 1 gives
    /// side accel 0.8g ≈ 7.85, side vel 0.4g ≈ 3.92, front accel 0.5g ≈ 4.91 and brake 1.5g ≈
    /// 14.72. Skill 0 gives 0.5g, 0.3g, 0.3g and 0.5g.
    /// </summary>
    public float skill
    {
        get
        {
            return m_skill;
        }
        set
        {
            m_skill = (value < 0f) ? (0f) : (value > 1f) ? (1f) : (value);
            m_maxSideAccel = (0.5f + 0.3f * m_skill) * m_gravity;
            m_maxSideVel = (0.3f + 0.1f * m_skill) * m_gravity;
            m_maxAccelFront = (0.3f + 0.2f * m_skill) * m_gravity;
            m_maxAccelBrake = (0.5f + 1.0f * m_skill) * m_gravity;
        }
    }

    public float maxSideVel
    {
        get
        {
            return m_maxSideVel;
        }
    }

    public bool enabled
    {
        get
        {
            return m_enabled;
        }
        set
        {
            // Reset runs only on a real change, so setting the same value again does not cancel
            // steer noise.
            if (m_enabled != value)
            {
                m_enabled = value;
                Reset();
            }
        }
    }

    public override bool hasTargetInput
    {
        get
        {
            return (m_targetInputProvider != null) && m_targetInputProvider.HasTargetInput();
        }
    }

    /// <summary>
    /// Reset after assigning, so that a RealPlayer agent pushes its enabled state to
    /// CarXAIManager.playerAIOn.
    /// </summary>
    public void SetAIType(CarXAIApi.CarType aiType)
    {
        this.aiType = aiType;
        Reset();
    }

    public void SetTargetInputProvider(IExternalTargetInputProvider targetInputProvider)
    {
        m_targetInputProvider = targetInputProvider;
    }

    /// <summary>
    /// Stops any running noise coroutine first, so only one coroutine writes m_steerNoise; the new
    /// one starts at full strength.
    /// </summary>
    public void AddSteerNoise(float duration, float strength, float roughness)
    {
        if (m_applySteerNoiseCoroutine != null)
        {
            TimeController.EndCoroutine(m_applySteerNoiseCoroutine);
            m_applySteerNoiseCoroutine = null;
        }

        m_applySteerNoiseCoroutine = TimeController.RunCoroutine(ApplySteerNoise(duration, strength, roughness));
    }

    public void Reset()
    {
        m_targetSampleCache.Reset();
        if (m_applySteerNoiseCoroutine != null)
        {
            TimeController.EndCoroutine(m_applySteerNoiseCoroutine);
            m_applySteerNoiseCoroutine = null;
        }

        m_steerNoise = 0f;

        // Only a RealPlayer agent mirrors its enabled flag into the manager; other types leave it
        // as it is.
        if (aiType == CarXAIApi.CarType.RealPlayer)
        {
            CarXAIManager.playerAIOn = m_enabled;
        }
    }

    public override CarXAIApi.CarTargetInput GetTargetInput()
    {
        // With no provider, this falls back to the shared record with ids of -1.
        return (m_targetInputProvider != null) ? (m_targetInputProvider.GetTargetInput()) : (base.GetTargetInput());
    }

    /// <summary>
    /// Builds a new record on each call from live car state.
    /// </summary>
    public override CarXAIApi.CarInput GetInput()
    {
        var input = new CarXAIApi.CarInput();

        input.uid = uid;
        input.type = (int)aiType;
        input.flag = (int)m_carFlag;
        var state = m_car.state;
        var positionOnTrack = m_car.positionOnTrack;
        // Width and length are padded by 6%.
        input.halfWidth = m_car.widthHalf * 1.06f;
        input.halfHeight = m_car.lengthHalf * 1.06f;
        input.posX = positionOnTrack.pos2dX;
        input.posZ = positionOnTrack.pos2dZ;
        input.speedX = positionOnTrack.speed2dX;
        input.speedZ = positionOnTrack.speed2dZ;
        // Accelerations flip sign when positionOnTrack reports the opposite way; speeds are taken
        // as given.
        var direction = positionOnTrack.isInOppositeWay ? (-1f) : (1f);
        input.accelX = direction * state.sideAccel;
        input.accelZ = direction * state.longAccel;
        input.maxSideAccel = m_maxSideAccel;
        input.maxAccelFront = m_maxAccelFront;
        input.maxAccelBrake = m_maxAccelBrake;
        input.maxSideVel = m_maxSideVel;
        input.invRadius = 0f;

        return input;
    }

    public override void ApplyOutput(CarXAIApi.CarOutput output)
    {
        if (!m_enabled)
        {
            return;
        }

        var deltaTime = Time.deltaTime;
        var maxSpeedMPS = CarUtils.GetMaxSpeedAtCurrentPosition(m_car, m_skill);
        if (extSpeedLimitMPS > 0f && maxSpeedMPS > extSpeedLimitMPS)
        {
            maxSpeedMPS = extSpeedLimitMPS;
        }
        // Brake is full when the AI asks to slow down (accelZ < 0); otherwise it is the external
        // brake. It is then raised to the speed-limit brake.
        var extBrake = (output.accelZ < 0f) ? (1f) : (m_extBrake);
        var speedLimitBrake = GetSpeedLimitBrake(maxSpeedMPS);
        extBrake = Mathf.Max(extBrake, speedLimitBrake);
        // Throttle is all or nothing: 0 once brake passes 0.01, else 1, then capped by
        // maxThrottle. Example: 32 m/s against a 30 m/s limit gives a speed-limit brake of 0.2, so
        // throttle 0 and brake 0.2.
        var accel = (extBrake > 0.01f) ? (0f) : (1f);
        accel = Mathf.Min(accel, maxThrottle);

        // A brake between 0.01 and 0.1 has already cut the throttle and is now dropped to 0, so
        // the car coasts.
        if (extBrake < 0.1f)
        {
            extBrake = 0f;
        }

        // The target is an offset from the car's track position, so 0 aims at the car's own
        // lateral position.
        var targetPosX = (lockToForward) ? (0f) : (output.targetPosX);
        var targetPosZ = output.targetPosZ;
        var targetPosition = GetTarget(targetPosX, targetPosZ);
        Vector3 adjustedDesiredDirection;
        var steering = GetSteer(targetPosition, out adjustedDesiredDirection);
        // Lateral displacement wanted for this frame; ApplyCheats turns it into a sideways speed.
        var desiredPosDifference = output.targetSpeedX * deltaTime;

        ApplyCheats(desiredPosDifference, adjustedDesiredDirection);

        var carAuthoring = m_car.pelvaLix;
        carAuthoring.SetSteer(forceSteer.HasValue ? (forceSteer.Value) : (steering), true);
        carAuthoring.brake = extBrake;
        carAuthoring.accelerate = accel;
    }

    /// <summary>
    /// Pushes the rigidbody toward the desired heading with a sideways velocity change and a
    /// torque. The effect fades in between 50 and 100 km/h. It fades out as the heading error grows
    /// from 12° to 22°, or from 22° to 32° for FullAI. Example: 75 km/h and a 17° error give 0.5 ×
    /// 0.5 = 0.25 of full strength.
    /// </summary>
    private void ApplyCheats(float deltaPosX, Vector3 desiredDirection)
    {
        if (forceSteer.HasValue || lockToForward)
        {
            return;
        }

        var curSpeedKPH = m_car.curSpeedKPH;
        var cheatsForceScale = Mathf.InverseLerp(50f, 100f, curSpeedKPH);
        if (cheatsForceScale < 0.01f)
        {
            return;
        }

        var currentDirection = m_car.state.front;
        currentDirection.y = 0f;
        currentDirection.FastNormalizeSafe();

        // Heading error in degrees from the XZ dot product. The clamp keeps Acos inside its domain
        // when rounding pushes the dot past ±1.
        var currentAndTargetDirectionsAngle = Mathf.Acos(Mathf.Clamp(desiredDirection.x * currentDirection.x + desiredDirection.z * currentDirection.z, -1, 1)) * Mathf.Rad2Deg;
        // The sign of this 2D cross product decides which way the yaw correction turns.
        var directionSign = (currentDirection.z * desiredDirection.x - currentDirection.x * desiredDirection.z);
        var directionMulSign = (directionSign < 0) ? (-1) : (1);

        var deltaAngleMax = 12f;
        // deltaAngleMax is where the scale starts to drop, and deltaAngleMin (10° larger) is where
        // it reaches 0.
        var deltaAngleMin = deltaAngleMax + 10f;
        if (aiType == CarXAIApi.CarType.FullAI)
        {
            deltaAngleMax += 10f;
            deltaAngleMin += 10f;
        }
        var deltaAngleForceScale = 1f - Mathf.InverseLerp(deltaAngleMax, deltaAngleMin, currentAndTargetDirectionsAngle);
        if (deltaAngleForceScale < 0.01f)
        {
            return;
        }

        var right = m_car.positionOnTrack.basisRight;
        // The VelocityChange adds forceMag minus the current rightward speed, so the rightward
        // speed is set to forceMag (140 × deltaPosX × scales) rather than added to. Example:
        // deltaPosX 0.01 at full scale gives 1.4 m/s.
        var forceMag = deltaPosX * 14f * 10f * cheatsForceScale * deltaAngleForceScale;
        var rightVelocityDot = Vector3.Dot(right, m_car.state.velocity);
        var forceVector = right * (forceMag - rightVelocityDot);

        m_car.cachedRigidbody.AddForce(forceVector, ForceMode.VelocityChange);

        // Target orientation is the current rotation yawed about the car's local up by the heading
        // error, in the sign found above.
        var rotatedFront = m_car.state.rotation * Quaternion.Euler(new Vector3(0f, currentAndTargetDirectionsAngle * directionMulSign, 0f));
        var torqueMag = 0.25f * cheatsForceScale * deltaAngleForceScale;
        var torqueVector = ComputeTorque(rotatedFront) * torqueMag;
        m_car.cachedRigidbody.AddTorque(torqueVector);
    }

    /// <summary>
    /// Finds the angular velocity that would reach desiredRotation in one fixed step and subtracts
    /// the current angular velocity. It then scales that by the inertia tensor in the tensor's
    /// principal frame and returns it in world space.
    /// </summary>
    private Vector3 ComputeTorque(Quaternion desiredRotation)
    {
        var rot = desiredRotation * Quaternion.Inverse(m_car.state.rotation);
        Vector3 rotAxis;
        float rotAngleDeg;
        rot.ToAngleAxis(out rotAngleDeg, out rotAxis);
        rotAxis.FastNormalize();
        var torqueDesired = rotAxis * (rotAngleDeg * Mathf.Deg2Rad / Time.fixedDeltaTime);
        torqueDesired -= m_car.state.angularVelocity;

        var carRigidbody = m_car.cachedRigidbody;
        var carTransform = m_car.cachedTransform;
        var bodyTorque = carTransform.InverseTransformDirection(torqueDesired);
        var v = carRigidbody.inertiaTensorRotation;
        var diagTorque = v * bodyTorque;
        diagTorque.Scale(carRigidbody.inertiaTensor);
        Vector3 totalTorque = Quaternion.Inverse(v) * diagTorque;
        return carTransform.TransformDirection(totalTorque);
    }

    /// <summary>
    /// Steering is the 2D cross product of the desired direction and the velocity direction, scaled
    /// and clamped to [-1,1]. The velocity direction is first rotated by 0.1 s worth of yaw rate.
    /// The gain rises from 0 at standstill to 6.5 at 30 km/h, so a stopped car steers only by
    /// noise. Example: a cross of 0.1 above 30 km/h gives 0.65.
    /// </summary>
    private float GetSteer(Vector3 targetPosition, out Vector3 desiredDirection)
    {
        var desired = targetPosition - m_car.state.position;
        desired.y = 0f;
        desired.FastNormalizeSafe();
        desiredDirection = desired;

        var direction = m_car.state.velocity;
        direction.y = 0f;
        direction.FastNormalizeSafe();

        var angularSpeed = m_car.state.angularVelocity.y;
        var directionCorrection = Quaternion.AngleAxis(angularSpeed * Mathf.Rad2Deg * 0.1f, Vector3.up);
        direction = directionCorrection * direction;

        var raceLineDot = desired.z * direction.x - desired.x * direction.z;
        var steerMul = Mathf.Lerp(0, 6.5f, Mathf.InverseLerp(0f, 30f, m_car.curSpeedKPH));
        raceLineDot *= steerMul;

        raceLineDot += m_steerNoise;

        return (raceLineDot < -1f) ? (-1f) : (raceLineDot > 1f) ? (1f) : (raceLineDot);
    }

    /// <summary>
    /// Z is distance along the track. The nearest visible track item is sampled at posZ minus its
    /// start distance. X is applied along that sample's right vector from the anchor.
    /// </summary>
    private Vector3 GetTarget(float targetPosX, float targetPosZ)
    {
        var vehiclePosX = m_car.positionOnTrack.pos2dX;
        var vehiclePosZ = m_car.positionOnTrack.pos2dZ;
        var posX = vehiclePosX + targetPosX;
        var posZ = vehiclePosZ + targetPosZ;
        var nearestTrackItemInfo = RaceGameCtx.instance.trackBuilder.GetNearestVisibleTrackItem(posZ);
        Vector3 anchor, basisForward, basisUp, basisRight;
        nearestTrackItemInfo.instance.GetBasisVectors(posZ - nearestTrackItemInfo.data.distanceFromStart, ref m_targetSampleCache, out anchor, out basisForward, out basisUp, out basisRight);
        return anchor + basisRight * posX;
    }

    /// <summary>
    /// Brake is 10% of the overspeed in m/s. Example: 5 m/s over gives 0.5. Below the limit the
    /// value is negative, and the Max with extBrake discards it.
    /// </summary>
    private float GetSpeedLimitBrake(float speedLimitMPS, float ease = 0.1f)
    {
        return (m_car.state.speedMPS - speedLimitMPS) * ease;
    }

    /// <summary>
    /// Samples Perlin noise along the diagonal, remaps it to [-1,1] and scales it by a strength
    /// that falls linearly to 0 over the duration. Roughness sets how fast the sample point moves.
    /// A zero duration exits before the division. A negative duration skips the loop and only
    /// clears the noise.
    /// </summary>
    private IEnumerator ApplySteerNoise(float duration, float strength, float roughness)
    {
        if (Mathf.Approximately(duration, 0f))
        {
            yield break;
        }

        var x = 0f;
        var strengthDecaySpeed = strength / duration;

        while (duration > 0f)
        {
            var deltaTime = Time.deltaTime;
            x += roughness * deltaTime;
            var noise = Mathf.PerlinNoise(x, x) * 2f - 1f;
            m_steerNoise = noise * strength;
            strength -= strengthDecaySpeed * deltaTime;
            duration -= deltaTime;
            yield return null;
        }

        m_steerNoise = 0f;
    }
}//eof class
