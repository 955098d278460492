/*
 * Unity component at the centre of a car. It wraps the PelvaLix physics car together with a
 * Rigidbody and a BoxCollider sized from the car description, and owns the track-position,
 * AI-agent and autopilot objects built for it. Setup is lazy: Init runs on Awake or on first use
 * of most accessors, adding any missing components and syncing the stored description with
 * PelvaLix. Each FixedUpdate refreshes the shared State, advances track position and autopilot,
 * then raises PostFixedUpdateEvent. Update only refreshes State and raises PostUpdateEvent.
 * DynoParams are computed on demand and cached until the description or wheel friction changes.
 */
using System;
using UnityEngine;
using PelvaLix;

/// <summary> Базовая машина: физика (PelvaLix), состояние, позиция на трассе, AI и автопилот </summary>
[RequireComponent(typeof(PelvaLix.Car))]
public class BaseCar : MonoBehaviour
{
    [Serializable]
    public class BaseDesc
    {
        public CarDesc pelvaLixDesc = new CarDesc();
        public float frontBaseWidth = 1.6f;
        public float rearBaseWidth = 1.6f;

        /// <summary>
        /// A null CarDesc is replaced by a new one in the copy.
        /// </summary>
        public BaseDesc Clone()
        {
            var desc = new BaseDesc();
            desc.pelvaLixDesc = pelvaLixDesc != null ? pelvaLixDesc.Clone() : new CarDesc();
            desc.frontBaseWidth = frontBaseWidth;
            desc.rearBaseWidth = rearBaseWidth;
            return desc;
        }
    }

    /// <summary> Характеристики машины, посчитанные по её описанию </summary>
    public class DynoParams
    {
        public float topSpeedMPS;
        public float maxAccel;
        public float maxPower;
        public float maxTorque;
        /// <summary>
        /// Time from standstill to 100 km/h, which is 27.8 m/s.
        /// </summary>
        public float accelTime100;
        public float brakeAccelTyre;
        public float brakeAccelBrake;
        public float sideAccel;
        public float extAccelFront;
    }

    /// <summary>
    /// Snapshot of transform and physics values written by UpdateState. The state property returns
    /// this same instance, so holders of it see it change in place each frame.
    /// </summary>
    public class State
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector3 front = Vector3.forward;
        public Vector3 up = Vector3.up;
        public Vector3 right = Vector3.right;
        public float speedMPS;
        public float longAccel;
        public float sideAccel;
    }

    [SerializeField]
    private BaseDesc m_baseDesc;

    private PelvaLix.Car m_pelvaLix;
    private Transform m_cachedTransform;
    private Rigidbody m_cachedRigidbody;
    private RacerCar m_cachedRacerCar;
    private CopCar m_cachedCopCar;
    private RivalCar m_cachedRivalCar;
    private BoxCollider m_collider;
    private readonly State m_state = new State();
    private DynoParams m_dynoParams;
    /// <summary>
    /// Starts dirty so that the first read of dynoParams computes the figures.
    /// </summary>
    private bool m_dynoParamsDirty = true;
    private PositionOnTrack m_positionOnTrack;
    private CarXAICarAgent m_aiAgent;
    private CarAutoPilot m_autoPilot;
    private float m_wheelsFrictionMultiplier = 1f;
    private bool m_simpleRayTracer;

    public event Action<BaseCar> SetBaseDescEvent;
    public event Action PostUpdateEvent;
    public event Action PostFixedUpdateEvent;
    public event Action<Collision> CollisionEnterEvent;
    public event Action<Collision> CollisionStayEvent;
    public event Action<Collision> CollisionExitEvent;
    public event Action<BaseCar> DespawnEvent;

    /// <summary>
    /// These accessors call Init first, so they work even when used before Awake has run.
    /// </summary>
    public PelvaLix.Car pelvaLix { get { Init(); return m_pelvaLix; } }
    public Transform cachedTransform { get { Init(); return m_cachedTransform; } }
    public Rigidbody cachedRigidbody { get { Init(); return m_cachedRigidbody; } }
    public RacerCar cachedRacerCar
    {
        get
        {
            // A missing component is not remembered as missing, so GetComponent runs again on
            // every call until one exists.
            if (m_cachedRacerCar == null)
            {
                m_cachedRacerCar = GetComponent<RacerCar>();
            }
            return m_cachedRacerCar;
        }
    }
    public CopCar cachedCopCar
    {
        get
        {
            if (m_cachedCopCar == null)
            {
                m_cachedCopCar = GetComponent<CopCar>();
            }
            return m_cachedCopCar;
        }
    }
    public RivalCar cachedRivalCar
    {
        get
        {
            if (m_cachedRivalCar == null)
            {
                m_cachedRivalCar = GetComponent<RivalCar>();
            }
            return m_cachedRivalCar;
        }
    }
    public State state { get { return m_state; } }
    public PositionOnTrack positionOnTrack { get { Init(); return m_positionOnTrack; } }
    public CarXAICarAgent aiAgent { get { Init(); return m_aiAgent; } }
    public CarAutoPilot autoPilot { get { Init(); return m_autoPilot; } }
    public ISpeedMap speedMap { get; set; }
    /// <summary>
    /// 3.6 converts m/s to km/h, so 25 m/s reads as 90 km/h.
    /// </summary>
    public float curSpeedKPH { get { return m_state.speedMPS * 3.6f; } }
    public bool simpleRayTracer { get { return m_simpleRayTracer; } }
    public bool isGhost { get; private set; }
    public CarXAIApi.CarType carType { get { return aiAgent.aiType; } }

    public DynoParams dynoParams
    {
        get
        {
            if (m_dynoParams == null || m_dynoParamsDirty)
            {
                m_dynoParams = CalcDynoParams();
                m_dynoParamsDirty = false;
            }
            return m_dynoParams;
        }
    }

    public float wheelsFrictionMultiplier
    {
        get { return m_wheelsFrictionMultiplier; }
        set
        {
            // Friction feeds the braking and side-grip figures, so the cached dyno values are
            // marked stale.
            m_wheelsFrictionMultiplier = value;
            m_dynoParamsDirty = true;
        }
    }

    /// <summary>
    /// Dimensions come from the description's weight bounds. Every read clones the description
    /// through GetBaseDesc.
    /// </summary>
    public Bounds bounds { get { return GetBaseDesc().pelvaLixDesc.weight.bounds; } }
    public float length { get { return bounds.size.z; } }
    public float lengthHalf { get { return bounds.size.z * 0.5f; } }
    public float lengthFront { get { return bounds.max.z; } }
    /// <summary>
    /// The distance behind the origin, which is positive when bounds.min.z is negative.
    /// </summary>
    public float lengthRear { get { return -bounds.min.z; } }
    public float width { get { return bounds.size.x; } }
    public float widthHalf { get { return bounds.size.x * 0.5f; } }

    // The wheel's track width, radius and z along the car (BlobShadowSetup centres the shadow between the front and rear z).
    public void GetWheelBase(WheelIndex index, out float width, out float radius, out float z)
    {
        // PelvaLix takes z before radius, so the out arguments are passed in a different order
        // from this method's own signature.
        pelvaLix.GetWheelBase(index, out width, out z, out radius);
    }

    public BaseDesc GetBaseDesc()
    {
        Init();
        // Returns a copy, so editing the result changes nothing until it is passed to SetBaseDesc.
        return m_baseDesc.Clone();
    }

    public BaseDesc GetBaseDesc(CarDesc carDesc)
    {
        Init();
        // Keeps this car's base widths but swaps in a clone of the given CarDesc, or a new one
        // when it is null.
        var desc = m_baseDesc.Clone();
        desc.pelvaLixDesc = carDesc != null ? carDesc.Clone() : new CarDesc();
        return desc;
    }

    public void SetBaseDesc(BaseDesc desc)
    {
        Init();
        // A null description is ignored and leaves the car unchanged.
        if (desc == null)
        {
            return;
        }

        // Stores a clone so later edits to desc don't reach the car. The clone is then pushed to
        // PelvaLix, the mass and the collider before listeners are notified.
        m_baseDesc = desc.Clone();
        m_pelvaLix.SetCarDesc(m_baseDesc.pelvaLixDesc);
        if (m_cachedRigidbody != null)
        {
            m_cachedRigidbody.mass = m_baseDesc.pelvaLixDesc.weight.mass;
        }
        UpdateCollider();
        m_dynoParamsDirty = true;

        if (SetBaseDescEvent != null)
        {
            SetBaseDescEvent(this);
        }
    }

    /// <summary> Призрак: не сталкивается с другими машинами </summary>
    public void SetGhostMode(bool ghost)
    {
        Init();
        isGhost = ghost;
        if (m_collider != null)
        {
            // Ghost mode makes the collider a trigger and also disables it, so it neither collides
            // nor raises trigger events.
            m_collider.isTrigger = ghost;
            m_collider.enabled = !ghost;
        }
    }

    public void SetDirtyDynoParams()
    {
        m_dynoParamsDirty = true;
    }

    public void SetSpawnPosition(Vector3 position, Quaternion rotation, Vector3 velocity)
    {
        Init();
        m_cachedTransform.position = position;
        m_cachedTransform.rotation = rotation;
        if (m_cachedRigidbody != null)
        {
            m_cachedRigidbody.velocity = velocity;
            m_cachedRigidbody.angularVelocity = Vector3.zero;
        }
        m_pelvaLix.SetVelocity(velocity);
        // State is refreshed from the new transform before the track position is reset and
        // updated, so the track lookup uses the spawn point. The AI agent and autopilot are reset
        // after that.
        UpdateState();
        m_positionOnTrack.Reset();
        m_positionOnTrack.Update();
        m_aiAgent.Reset();
        m_autoPilot.Reset();
    }

    public void PreparePhysicsInterpolator(bool isGarageCar)
    {
        Init();
        if (m_cachedRigidbody != null)
        {
            // Garage cars skip rigidbody interpolation, while race cars interpolate.
            m_cachedRigidbody.interpolation = isGarageCar ? RigidbodyInterpolation.None : RigidbodyInterpolation.Interpolate;
        }
    }

    public void SetSimpleRayTracer()
    {
        m_simpleRayTracer = true;
    }

    public void ResetToDefaultRayTracer()
    {
        m_simpleRayTracer = false;
    }

    /// <summary> Косинус угла между направлением машины и направлением дороги </summary>
    public float GetCarDirProjectionOnRoadDir()
    {
        var pos = positionOnTrack;
        if (!pos.valid)
        {
            // Off the track this returns 1, as if the car were aligned with the road.
            return 1f;
        }
        // With unit vectors this gives 1 along the road, 0 across it and -1 when facing backwards.
        return Vector3.Dot(m_state.front, pos.basisFront);
    }

    void Awake()
    {
        Init();
    }

    void Init()
    {
        // m_pelvaLix doubles as the initialised flag, so the body of Init runs only once.
        if (m_pelvaLix != null)
        {
            return;
        }

        m_cachedTransform = transform;
        m_cachedRigidbody = GetComponent<Rigidbody>();
        if (m_cachedRigidbody == null)
        {
            m_cachedRigidbody = gameObject.AddComponent<Rigidbody>();
        }
        m_pelvaLix = GetComponent<PelvaLix.Car>();
        if (m_pelvaLix == null)
        {
            m_pelvaLix = gameObject.AddComponent<PelvaLix.Car>();
        }
        // Without a serialized description, the current PelvaLix description is read into a new
        // one. Otherwise the serialized description is applied to PelvaLix.
        if (m_baseDesc == null || m_baseDesc.pelvaLixDesc == null)
        {
            m_baseDesc = new BaseDesc();
            m_pelvaLix.GetCarDesc(ref m_baseDesc.pelvaLixDesc);
        }
        else
        {
            m_pelvaLix.SetCarDesc(m_baseDesc.pelvaLixDesc);
        }
        m_cachedRigidbody.mass = m_baseDesc.pelvaLixDesc.weight.mass;
        m_collider = GetComponent<BoxCollider>();
        if (m_collider == null)
        {
            m_collider = gameObject.AddComponent<BoxCollider>();
        }
        UpdateCollider();

        // These helpers are built after the Rigidbody, PelvaLix and collider exist.
        m_positionOnTrack = new PositionOnTrack(this);
        m_aiAgent = new CarXAICarAgent(this);
        m_autoPilot = new CarAutoPilot(this, false);
        UpdateState();
    }

    void UpdateCollider()
    {
        if (m_collider != null)
        {
            var b = m_baseDesc.pelvaLixDesc.weight.bounds;
            m_collider.center = b.center;
            m_collider.size = b.size;
        }
    }

    DynoParams CalcDynoParams()
    {
        var car = pelvaLix;
        var p = new DynoParams();
        // Combined grip is the wheel multiplier times the front tyre's multiplier.
        float friction = m_wheelsFrictionMultiplier * m_baseDesc.pelvaLixDesc.frontTyre.frictionMultiplier;
        float g = -Physics.gravity.y;
        p.topSpeedMPS = car.CalcTopSpeed();
        p.maxAccel = car.CalcMaxAccel(0f);
        car.CalcMaxPowerMaxTorque(out p.maxPower, out p.maxTorque);
        p.accelTime100 = car.CalcAccelTime(0f, 100f / 3.6f);
        // Tyre-limited braking is 1.1 g and side grip 0.9 g, each scaled by friction. With gravity
        // 9.81 and friction 1 that gives about 10.8 and 8.8 m/s².
        p.brakeAccelTyre = g * 1.1f * friction;
        p.brakeAccelBrake = car.CalcBrakeAccel();
        p.sideAccel = g * 0.9f * friction;
        p.extAccelFront = 0f;
        return p;
    }

    void UpdateState()
    {
        var t = m_cachedTransform;
        m_state.position = t.position;
        m_state.rotation = t.rotation;
        m_state.front = t.forward;
        m_state.up = t.up;
        m_state.right = t.right;
        // Linear velocity comes from PelvaLix, while angular velocity comes from the Rigidbody
        // when there is one.
        m_state.velocity = m_pelvaLix.velocity;
        m_state.angularVelocity = m_cachedRigidbody != null ? m_cachedRigidbody.angularVelocity : Vector3.zero;
        // Speed is the magnitude of the full velocity, vertical motion included.
        m_state.speedMPS = m_state.velocity.magnitude;
        m_state.longAccel = m_pelvaLix.longAccel;
        m_state.sideAccel = m_pelvaLix.sideAccel;
    }

    void FixedUpdate()
    {
        // State is refreshed first so that the track position and autopilot read this step's
        // values before listeners run.
        UpdateState();
        m_positionOnTrack.Update();
        m_autoPilot.Update();

        if (PostFixedUpdateEvent != null)
        {
            PostFixedUpdateEvent();
        }
    }

    void Update()
    {
        UpdateState();
        if (PostUpdateEvent != null)
        {
            PostUpdateEvent();
        }
    }

    void OnDespawn()
    {
        if (DespawnEvent != null)
        {
            DespawnEvent(this);
        }
    }

    /// <summary>
    /// Unity collision callbacks are forwarded unchanged to the matching events.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (CollisionEnterEvent != null)
        {
            CollisionEnterEvent(collision);
        }
    }

    void OnCollisionStay(Collision collision)
    {
        if (CollisionStayEvent != null)
        {
            CollisionStayEvent(collision);
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (CollisionExitEvent != null)
        {
            CollisionExitEvent(collision);
        }
    }
}
