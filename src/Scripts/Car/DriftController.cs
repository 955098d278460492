/*
 * Tracks drifting of a RacerCar each frame with a three-state machine (No, Drift, Change) driven
 * by the signed angle between the car's heading and its velocity, and turns time spent drifting
 * into a nitro reward. Update computes the angle, moves between states, counts combos and full
 * turns, and then calls UpdateDriftReward, which adds points only in the Drift state. Collisions
 * end any drift through DisableDrift, and leaving a collision re-enables drift after a delay from
 * global time params. Points build up in currentFrameNitroBonus until ResetCurrentTickReward
 * clears it. The drift total is reported through DriftCompletedEvent when the state returns to No.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Car/DriftController")]
public class DriftController : MonoBehaviour
{
    public event System.Action<DriftFailCause> DriftFailedEvent;
    /// <summary> Произошел удачный старт дрифта </summary>
    public event System.Action DriftStartedEvent;
    /// <summary> Зарегистрирован выход в боеготовый дрифт, засчитывается немедленно </summary>
    public event System.Action<float, float> DriftCompletedEvent;
    /// <summary> Событие текущего прогресса </summary>
    public event System.Action<DriftData> DriftProgressEvent;
    /// <summary>  Осуществлен полный оборот машиной вокруг своей оси </summary>
    public event System.Action Turn360CompletedEvent;

    /// <summary>当前漂移角度, 单位: 度. </summary>
    public float driftAngle { get { return m_driftAng; } }
    /// <summary>当前漂移时长, 单位: 秒. </summary>
    public float driftTime { get { return m_driftTime; } }
    /// <summary>当前一个方向上的漂移时长, 单位: 秒. </summary>
    public float driftTimeSide { get { return m_driftTimeSide; } }
    /// <summary>是否在漂移中. </summary>
    public bool isDrift { get { return m_drift; } }
    /// <summary>是否快速漂移.</summary>
    public bool isFastDrift { get { return m_fastDrift; } }
    /// <summary>是否处于连击状态. </summary>
    public bool isCombo { get { return m_combo; } }
    /// <summary>当前连击数. </summary>
    public int numCombo { get { return m_numCombo; } }

    /// <summary>
    /// Sum of points added since the last ResetCurrentTickReward; OnEnable does not clear it.
    /// </summary>
    public float currentFrameNitroBonus { get; private set; }

    public float comboReadyTimeLimit
    {
        get { return m_comboReadyTimeLimit; }
        set { m_comboReadyTimeLimit = value; }
    }

    public float driftNoDriftTimeLimit
    {
        get { return m_driftNoDriftTimeLimit; }
        set { m_driftNoDriftTimeLimit = value; }
    }

    public float driftBeginPointsTimeLimit
    {
        get { return m_driftBeginPointsTimeLimit; }
        set { m_driftBeginPointsTimeLimit = value; }
    }

    public float driftBeginVelocityLimit
    {
        get { return m_driftBeginVelocityLimit; }
        set { m_driftBeginVelocityLimit = value; }
    }

    public float currentReward
    {
        get { return m_driftNitroReward; }
    }
    //------------------------------------------------------------------------
    public void EnableDrift(float enableDelay)
    {
        m_driftEnabled = true;
        // Update returns early until this delay has counted down to zero or below.
        m_enableDelay = enableDelay;
    }

    public void DisableDrift(Collision obj)
    {
        // An active drift ends as failed, which zeroes its reward, so no DriftCompletedEvent
        // follows it. m_stopped makes the first Update after re-enabling return without
        // evaluating.
        if (m_driftState != DriftState.No)
        {
            DriftFail(obj);
        }

        m_stopped = true;
        m_driftEnabled = false;
    }
    //------------------------------------------------------------------------


    //------------------------------------------------------------------------
    //内部字段
    [SerializeField]
    private RacerCar m_car;

    [SerializeField]
    [Tooltip("一个方向上, 从开始漂移到计点的时间限制")]
    private float m_driftBeginPointsTimeLimit;

    [SerializeField]
    [Tooltip("连击前需要一个方向维持的时间")]
    private float m_comboReadyTimeLimit = 2f;

    [SerializeField]
    [Tooltip("漂移中没有漂移的时间限制")]
    private float m_driftNoDriftTimeLimit = 2f;
    [SerializeField]
    [Tooltip("触发漂移限制速度")]
    private float m_driftBeginVelocityLimit = 30f;

    private DriftState m_driftState = DriftState.No;

    private bool m_drift;
    private bool m_fastDrift;

    private float m_driftAng;
    private float m_noDriftTime;
    private float m_driftTime;
    private float m_driftTimeSide;

    private int m_prevSign;
    private int m_numCombo;
    private bool m_combo;

    private bool m_driftEnabled = true;
    /// <summary>
    /// -1 means no pending delay; once the value has been counted below zero, the countdown check
    /// is skipped.
    /// </summary>
    private float m_enableDelay = -1;
    private bool m_stopped;

    private Vector3 m_prevDir = Vector3.zero;
    private float m_driftTimeSidePrev;
    private float m_driftNitroReward;
    /// <summary>
    /// Yaw in degrees turned since entering the current side; it wraps after 360 to count full
    /// turns.
    /// </summary>
    private float m_oneSideDriftAngleDeg;
    //------------------------------------------------------------------------
    public struct DriftData
    {
        public float totalPoints;
        public float currentFramePoints;
        public float currentFrameDriftTime;
    }

    //------------------------------------------------------------------------
    private enum DriftState
    {
        No,
        Drift,
        Change,
    }

    public enum DriftFailCause
    {
        HitCar,
        HitFence,
        Other
    }

    //------------------------------------------------------------------------
    private void Awake()
    {
        if (m_car == null)
            m_car = GetComponent<RacerCar>();
    }

    private void OnEnable()
    {
        m_driftState = DriftState.No;
        m_drift = false;
        m_fastDrift = false;
        m_driftAng = 0;
        m_noDriftTime = 0;
        m_driftTime = 0;
        m_driftTimeSide = 0;
        m_prevSign = 0;
        m_combo = false;
        m_numCombo = 0;
        m_stopped = false;
        m_driftNitroReward = 0;
        // Resets the drift state only; m_driftEnabled, m_enableDelay and currentFrameNitroBonus
        // keep their values.
        m_driftTimeSidePrev = 0f;
    }

    private void Update()
    {
        if (!m_car)
            return;

        if (!m_driftEnabled)
            return;

        float deltaTime = Time.deltaTime;

        if (m_enableDelay >= 0)
        {
            m_enableDelay -= deltaTime;
            if (m_enableDelay > 0) 
                return;
        }

        if (m_stopped)
        {
            m_stopped = false;
            return;
        }

        Vector3 dir = m_car.baseCar.state.front;

        Vector3 vel = m_car.baseCar.state.velocity;
        float velAmount = m_car.baseCar.state.speedMPS;

        Vector3 velocity = vel;
        float driftAngle = 0;
        float ndot = 0f;
        
        // 우리가 멈춰 있지 않으면, 각도를 확인
		if(velAmount > 0.01f)
        {
            velocity *= 1f / velAmount;
            ndot = Vector3.Dot(velocity, dir);

            // Cross(dir, velocity).y is the sine and ndot the cosine of the angle, so Atan2 gives
            // -180 to 180 degrees. In Unity's left-handed frame, velocity pointing to the right of
            // the heading gives a positive angle.
            float angleRot = Vector3.Dot(Vector3.up, Vector3.Cross(dir, velocity));
            driftAngle = Mathf.Atan2(angleRot, ndot) * 180f / Mathf.PI;
        }

        // The angle is computed from m/s; from here on speed is in km/h, which the start limit and
        // the 30, 120 and 120 km/h thresholds use.
        velAmount *= 3.6f; //km/h

        m_combo = false;
        // At or below the start speed any drift ends, and the No branch below reports its reward
        // in this same frame.
        if(velAmount <= m_driftBeginVelocityLimit)
        {
            m_driftState = DriftState.No;
        }
        // 漂移起始角度
		float driftBeginAngle = 20.0f;
        // 漂移结束角度
		float driftEndAngle   = 10.0f;

        // The threshold blends from 20° at 30 km/h to 10° at 120 km/h and stays flat outside that
        // range; at 75 km/h, velnorm 0.5 gives 15°.
        float velnorm = Mathf.Clamp01((velAmount - 30f) / (120f - 30f));
        float dblAngle = driftBeginAngle * (1-velnorm) + driftEndAngle * velnorm;


		m_driftAng = Mathf.Abs(driftAngle);

		if(m_driftState == DriftState.No)
		{
            m_noDriftTime = 0;
            m_prevSign = 0;
			// Entering Drift needs speed over the limit, an angle over the threshold and ndot > 0,
			// meaning velocity within 90° of the heading.
			if (velAmount > m_driftBeginVelocityLimit && m_driftAng > dblAngle && ndot > 0)
			{
				m_driftState = DriftState.Drift;
                m_oneSideDriftAngleDeg = 0;
                m_prevDir = m_car.baseCar.state.front;
                m_prevDir.y = 0;
                
                DriftStartedEvent.Call();
            }

            // A positive reward left from the previous drift is reported once, with its side time,
            // before every counter is reset.
            if (m_driftNitroReward > 0f && DriftCompletedEvent != null)
            {
                DriftCompletedEvent(m_driftNitroReward, m_driftTimeSide);
            }

            m_driftTime = 0;
            m_driftTimeSide = 0;
            m_numCombo = 0;
            m_driftTimeSidePrev = 0f;
            m_driftNitroReward = 0f;
		}

		if(m_driftState == DriftState.Drift)
		{
            m_driftTime += deltaTime;
            m_driftTimeSide += deltaTime;

            // When the angle falls under the threshold the car enters Change, but only while this
            // side's turned yaw is under 90°; past that it stays in Drift.
            if (m_driftAng < dblAngle && ndot > 0 && Mathf.Abs(m_oneSideDriftAngleDeg) < 90f)
            {
                m_driftState = DriftState.Change;
                
                m_noDriftTime = 0f;
                m_oneSideDriftAngleDeg = 0;
                m_prevDir = m_car.baseCar.state.front;
                m_prevDir.y = 0;
            }
            else
            {
                // Otherwise the side is recorded and this frame's yaw change is added;
                // Mathf.DeltaAngle keeps a crossing of ±180° from adding a jump.
                m_prevSign = driftAngle < 0 ? -1 : 1;

                Vector3 curDir = m_car.baseCar.state.front;

                float prevRy = Mathf.Atan2(m_prevDir.x, m_prevDir.z) * Mathf.Rad2Deg;
                float curRy = Mathf.Atan2(curDir.x, curDir.z) * Mathf.Rad2Deg;

                m_oneSideDriftAngleDeg += Mathf.DeltaAngle(prevRy, curRy);
                m_prevDir = curDir;
            }

            if (Mathf.Abs(m_oneSideDriftAngleDeg) > 360f)
            {
                // For example, 365° becomes 5°, so Turn360CompletedEvent fires once per full turn
                // in one direction.
                m_oneSideDriftAngleDeg -= 360f * Mathf.Sign(m_oneSideDriftAngleDeg);

                if (Turn360CompletedEvent != null)
                {
                    Turn360CompletedEvent();                    
                }
            }
		}

		if(m_driftState == DriftState.Change)
        {
            m_driftTime += deltaTime;
            m_noDriftTime += deltaTime;

            // Change falls back to No after m_driftNoDriftTimeLimit seconds without enough angle.
            if (m_noDriftTime > m_driftNoDriftTimeLimit)
            {
                m_driftState = DriftState.No;
            }
            else if (m_driftAng > dblAngle && ndot > 0)
            {
                m_driftState = DriftState.Drift;

                int sign = driftAngle < 0 ? -1 : 1;
                // Re-entering Drift on the opposite side after more than m_comboReadyTimeLimit
                // seconds on the previous side raises the combo count and sets m_combo for this
                // frame only. A quicker switch, or a return to the same side, resets the count.
                if (sign != m_prevSign)
                {
                    if (m_driftTimeSide > m_comboReadyTimeLimit)
                    {
                        m_combo = true;
                        ++m_numCombo;
                    }
                    else
                    {
                        m_numCombo = 0;
                    }
                }
                else
                {
                    m_numCombo = 0;
                }
            }
        }

        // Drift, including Change, is reported as active only once total drift time passes
        // m_driftBeginPointsTimeLimit.
        m_drift = (m_driftState == DriftState.Drift || m_driftState == DriftState.Change) &&
            m_driftTime > m_driftBeginPointsTimeLimit;

        // A fast drift is an active drift above 120 km/h.
        m_fastDrift = m_drift && velAmount > 120f;

        UpdateDriftReward();
    }

    /// <summary>
    /// Clears every drift counter and the reward before raising DriftFailedEvent, so a failed drift
    /// earns no completion event.
    /// </summary>
    private void DriftFail(Collision obj = null)
    {
        m_driftState = DriftState.No;

        // 重置真正的漂移
        m_drift = false;
        m_fastDrift = false;
        m_combo = false;
        m_driftTime = 0;
        m_driftTimeSide = 0;
        m_noDriftTime = 0;
        m_driftTimeSidePrev = 0f;
        m_driftNitroReward = 0f;
        m_oneSideDriftAngleDeg = 0f;
        
        if (DriftFailedEvent != null)
        {
            var cause = DriftFailCause.Other;

            if (obj != null)
            {
                // A collision with an object on layer 17 counts as HitCar, any other collider
                // counts as HitFence, and no collision counts as Other.
                cause = obj.gameObject.layer == 17 ? DriftFailCause.HitCar : DriftFailCause.HitFence;
            }

            DriftFailedEvent(cause);
        }
    }

    private void UpdateDriftReward()
    {
        // Points accrue only in the Drift state, never during Change.
        if (m_driftTimeSide <= 0f || m_driftState != DriftState.Drift)
        {
            return;
        }

        // Side time added since the last reward update.
        var deltaSec = m_driftTimeSide - m_driftTimeSidePrev;

        var nitroParams = DB.Globals.GlobalParams.instance.nitroParams;

        var isInOppositeWay = RaceGameCtx.instance.playerCar.baseCar.positionOnTrack.isInOppositeWay;
        // Opposite-way status is read from the race context's player car, and when it is set the
        // rate is scaled by oppositeDriftK.
        var outOfLanesK = isInOppositeWay ? nitroParams.oppositeDriftK : 1f;

        //если меньше секунды - бонус не даем за первую секунду, как за комбо
        var comboCount = Mathf.Clamp((int) m_driftTimeSide, 0, nitroParams.maxComboCount);
        // The rate is the base rate for the first second, then the base times the whole seconds of
        // side time, capped at maxComboCount; at 1.5 s it is 1x and at 2.5 s it is 2x.
        var pointsPerSec = m_driftTimeSide <= 1f ? nitroParams.baseDriftRewardNitro : nitroParams.baseDriftRewardNitro * comboCount;

        pointsPerSec *= outOfLanesK;

        // Example: base 10, side time 3.2 s, a 16 ms frame and a cap of at least 3 give 30
        // points/s * 0.016 = 0.48 added.
        float addedPoints = deltaSec * pointsPerSec;

        currentFrameNitroBonus += addedPoints;
        m_driftNitroReward += addedPoints;

        m_driftTimeSidePrev = m_driftTimeSide;

        DriftProgressEvent.Call(new DriftData
        {
            totalPoints = m_driftNitroReward,
            currentFramePoints = addedPoints,
            currentFrameDriftTime = deltaSec,
        });
    }

    public void ResetCurrentTickReward()
    {
        // Only this call clears the per-tick bonus; its consumer must call it after reading the
        // value.
        currentFrameNitroBonus = 0;
    }

    private void OnCollisionEnter(Collision collision)
    {
        DisableDrift(collision);
    }

    private void OnCollisionExit(Collision collision)
    {
        // Drift is re-enabled after collisionNoTricksTime; the matching OnCollisionEnter has
        // already ended any active drift.
        EnableDrift(DB.Globals.GlobalParams.instance.timeParams.collisionNoTricksTime);
    }
}
