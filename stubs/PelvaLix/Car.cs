// Stand-in for the PelvaLix vehicle physics SDK: the car. A plain model: throttle and brake change the speed along the
// car's forward direction, up to the top speed its CarDesc gives; steering turns it (with the handbrake at speed it slides: its
// velocity lags behind its heading by a slip angle); each FixedUpdate moves it.
using System;
using UnityEngine;

namespace PelvaLix
{
    public class Car : MonoBehaviour
    {
        public const int maxNumberOfWheels = 4;

        public class Wheel
        {
            public bool enabled = true;
            public float w;
            public float slip;
            public float longSlip;
            public float sideSlip;
            public bool isGrounded = true;
            public SurfaceType surfaceType = SurfaceType.Road;
            public Transform transform;
            public Vector3 position;
            public float radius = 0.33f;
            public float width = 0.225f;
            public float w0;
            public float sr;
            public float sa;
            public float saVol;
            public float srVol;
            public Vector3 vertForce = new Vector3(0f, 3200f, 0f);
            public int userData = -1;
            public Vector3 smokeVelocity;

            public bool GetUserData(out int data)
            {
                data = userData;
                return userData >= 0;
            }

            internal Transform carTransform;

            public bool GetSmoke()
            {
                return isGrounded && (saVol > 0.3f || srVol > 0.3f);
            }

            /// <summary>Corners of the contact patch: top0/top1 at its front edge, bottom0/bottom1 at its rear edge (left, right).</summary>
            public bool GetPatch(ref Vector3 top0, ref Vector3 top1, ref Vector3 bottom0, ref Vector3 bottom1)
            {
                if (!isGrounded)
                {
                    return false;
                }
                Vector3 center = transform != null ? transform.position : (carTransform != null ? carTransform.TransformPoint(position) : position);
                Vector3 up = carTransform != null ? carTransform.up : Vector3.up;
                Vector3 forward = carTransform != null ? carTransform.forward : Vector3.forward;
                Vector3 right = carTransform != null ? carTransform.right : Vector3.right;
                Vector3 contact = center - up * radius;
                Vector3 halfLength = forward * (radius * 0.25f);
                Vector3 halfWidth = right * (width * 0.5f);
                top0 = contact + halfLength - halfWidth;
                top1 = contact + halfLength + halfWidth;
                bottom0 = contact - halfLength - halfWidth;
                bottom1 = contact - halfLength + halfWidth;
                return true;
            }
        }

        private CarDesc m_desc = new CarDesc();
        private readonly Wheel[] m_wheels = new Wheel[maxNumberOfWheels];
        private float m_steer;
        private float m_slip;
        private float m_speed;
        private float m_prevSpeed;
        private Vector3 m_prevVelocity;
        private Vector3 m_velocity;
        private float m_shiftTimer;
        private float m_rpm;
        private bool m_engineOn = true;
        private Transform m_transform;
        private Rigidbody m_rigidbody;

        public float accelerate;
        public float brake;
        public float handbrake;
        public int gear = 1;
        public GearShiftType gearShifting = GearShiftType.Auto;
        public bool useABS = true;
        public bool driftMode;
        public bool useDispMap;
        public bool trafficSimulationMode;
        public bool simpleSimulationMode;
        public int integrationSteps = 1;
        public float starterMaxRPM = 3000f;
        public float standingStartRPMDown;
        public float standingStartRPMUp;
        public float longAccel;
        public float sideAccel;
        public float maxSteerAngle = 35f;

        public event Action<Car> OnUpdateWheelsEvent;
        public event Action<Car> OnFlaresUpdateEvent;
        public event Action<Car> OnGearChangedEvent;

        public Transform getTransform { get { return m_transform != null ? m_transform : transform; } }
        public Rigidbody getRigidbody { get { return m_rigidbody != null ? m_rigidbody : (m_rigidbody = GetComponent<Rigidbody>()); } }
        public Vector3 velocity { get { return m_velocity; } }
        public float speedMPS { get { return m_speed; } }
        public float speedKMH { get { return m_speed * 3.6f; } }
        public float speedMPH { get { return m_speed * 2.2369363f; } }
        public float rpm { get { return m_rpm; } set { m_rpm = value; } }
        public bool isShifting { get { return m_shiftTimer > 0f; } }
        public bool engineIsOn { get { return m_engineOn; } }
        public int gearsCount { get { return m_desc.gearBox.gears != null ? m_desc.gearBox.gears.Length : 0; } }

        public bool useTC { get { return m_desc.engine.useTC; } set { m_desc.engine.useTC = value; } }
        public float engineRevLimiter { get { return m_desc.engine.revLimiter; } set { m_desc.engine.revLimiter = value; } }
        public float engineRPMAtMaxTorque { get { return m_desc.engine.rpmAtMaxTorque; } set { m_desc.engine.rpmAtMaxTorque = value; } }
        public float engineMaxTorque { get { return m_desc.engine.maxTorque; } }
        public float clutchMaxTorque { get { return m_desc.transmission.clutchMaxTorque; } set { m_desc.transmission.clutchMaxTorque = value; } }
        public float gearShiftingDelay { get { return m_desc.gearBox.gearShiftingDelay; } set { m_desc.gearBox.gearShiftingDelay = value; } }
        public float mass { get { return m_desc.weight.mass; } }

        protected virtual void Awake()
        {
            m_transform = transform;
            m_rigidbody = GetComponent<Rigidbody>();
            for (int i = 0; i < maxNumberOfWheels; i++)
            {
                m_wheels[i] = new Wheel();
            }
        }

        public void SetEngineMaxTorque(float torque, float rpmAtMaxTorque = -1f)
        {
            m_desc.engine.maxTorque = torque;
            if (rpmAtMaxTorque > 0f)
            {
                m_desc.engine.rpmAtMaxTorque = rpmAtMaxTorque;
            }
        }

        /// <summary>Engine load, 0..1.</summary>
        public float load { get { return m_engineOn ? Mathf.Clamp01(accelerate) : 0f; } }

        public void GetCarDesc(ref CarDesc desc)
        {
            if (desc == null)
            {
                desc = new CarDesc();
            }
            desc.CopyFrom(m_desc);
        }

        public void SetCarDesc(CarDesc desc)
        {
            if (desc != null)
            {
                m_desc.CopyFrom(desc);
            }
        }

        public void SetVelocity(Vector3 velocity)
        {
            m_velocity = velocity;
            m_prevVelocity = velocity;
            m_speed = Vector3.Dot(velocity, getTransform.forward);
            m_slip = 0f;
            if (getRigidbody != null)
            {
                getRigidbody.velocity = velocity;
            }
        }

        public void SetSteer(float steer, bool useSteerAssist)
        {
            m_steer = Mathf.Clamp(steer, -1f, 1f);
        }

        public float GetSteer()
        {
            return m_steer;
        }

        public void GearUp()
        {
            if (gear < gearsCount)
            {
                gear++;
                m_shiftTimer = gearShiftingDelay;
                if (OnGearChangedEvent != null) OnGearChangedEvent(this);
            }
        }

        public void GearDown()
        {
            if (gear > -1)
            {
                gear--;
                m_shiftTimer = gearShiftingDelay;
                if (OnGearChangedEvent != null) OnGearChangedEvent(this);
            }
        }

        public void StartEngine()
        {
            m_engineOn = true;
        }

        public void ShutdownEngine()
        {
            m_engineOn = false;
        }

        public Wheel GetWheel(WheelIndex index)
        {
            Wheel wheel = m_wheels[(int)index] ?? (m_wheels[(int)index] = new Wheel());
            wheel.carTransform = getTransform;
            return wheel;
        }

        public Transform GetWheelTransform(WheelIndex index)
        {
            return GetWheel(index).transform;
        }

        public void SetWheelTransform(WheelIndex index, Transform wheel)
        {
            GetWheel(index).transform = wheel;
        }

        public void GetWheelBase(WheelIndex index, out float width, out float z, out float radius)
        {
            bool front = index == WheelIndex.FrontLeft || index == WheelIndex.FrontRight;
            width = 1.6f;
            z = front ? 1.3f : -1.3f;
            radius = (front ? m_desc.frontTyre : m_desc.rearTyre).radius;
        }

        /// <summary>Top speed in m/s: the rev limiter in the highest gear.</summary>
        public float CalcTopSpeed()
        {
            float[] gears = m_desc.gearBox.gears;
            float lastRatio = gears != null && gears.Length > 0 ? gears[gears.Length - 1] : 1f;
            float ratio = Mathf.Max(0.1f, lastRatio * m_desc.gearBox.finalDrive);
            float wheelW = m_desc.engine.revLimiter * Mathf.PI * 2f / 60f / ratio;
            float top = wheelW * m_desc.rearTyre.radius;
            // aero drag limits the top speed of weak engines
            float powerLimited = Mathf.Pow(CalcMaxPower() / Mathf.Max(0.05f, 0.5f * 1.2f * m_desc.aero.drag * 2.2f), 1f / 3f);
            return Mathf.Max(1f, Mathf.Min(top, powerLimited));
        }

        /// <summary>Max power, W.</summary>
        public float CalcMaxPower()
        {
            return m_desc.engine.maxTorque * m_desc.engine.rpmAtMaxTorque * Mathf.PI * 2f / 60f;
        }

        /// <summary>Max power, hp (as the SDK answers its callers), and max torque, N*m.</summary>
        public void CalcMaxPowerMaxTorque(out float maxPower, out float maxTorque)
        {
            maxPower = CalcMaxPower() / 745.7f;
            maxTorque = m_desc.engine.maxTorque;
        }

        /// <summary>Max power, hp, and max torque, N*m, with the engine rpm each is reached at (flat torque up to rpmAtMaxTorque, constant power above).</summary>
        public void CalcMaxPowerMaxTorque(out float maxPower, out float maxTorque, out float maxPowerRPM, out float maxTorqueRPM)
        {
            CalcMaxPowerMaxTorque(out maxPower, out maxTorque);
            maxPowerRPM = m_desc.engine.rpmAtMaxTorque;
            maxTorqueRPM = m_desc.engine.rpmAtMaxTorque;
        }

        /// <summary>Max forward acceleration at a speed, m/s^2.</summary>
        public float CalcMaxAccel(float speedMPS = 0f)
        {
            float[] gears = m_desc.gearBox.gears;
            float first = gears != null && gears.Length > 0 ? gears[0] : 3f;
            float m = Mathf.Max(100f, m_desc.weight.mass);
            float byTorque = m_desc.engine.maxTorque * first * m_desc.gearBox.finalDrive / m_desc.rearTyre.radius / m;
            float byPower = CalcMaxPower() / m / Mathf.Max(1f, speedMPS);
            float grip = 9.81f * 1.1f * m_desc.rearTyre.frictionMultiplier;
            float top = CalcTopSpeed();
            float fade = Mathf.Clamp01(1f - speedMPS / top);
            return Mathf.Min(grip, Mathf.Min(byTorque, byPower)) * Mathf.Sqrt(fade);
        }

        /// <summary>Engine-limited forward acceleration, m/s^2, in a gear (1-based) at a speed; 0 past the rev limiter.</summary>
        private float CalcGearAccel(int gearIndex, float speedMPS)
        {
            float[] gears = m_desc.gearBox.gears;
            if (gears == null || gears.Length == 0)
            {
                return CalcMaxAccel(speedMPS);
            }
            float ratio = gears[Mathf.Clamp(gearIndex, 1, gears.Length) - 1] * m_desc.gearBox.finalDrive;
            float radius = Mathf.Max(0.1f, m_desc.rearTyre.radius);
            float engineRPM = Mathf.Max(m_desc.engine.idleRPM, Mathf.Abs(speedMPS) / radius * ratio * 60f / (Mathf.PI * 2f));
            if (engineRPM > m_desc.engine.revLimiter)
            {
                return 0f;
            }
            // flat torque up to the max torque rpm, constant power above it
            float torque = m_desc.engine.maxTorque * Mathf.Min(1f, m_desc.engine.rpmAtMaxTorque / engineRPM);
            float loss = 1f - Mathf.Clamp01(m_desc.transmission.transmissionLossCoef);
            return torque * ratio * loss / radius / Mathf.Max(100f, m_desc.weight.mass);
        }

        /// <summary>The gear (1-based) that gives the most acceleration at a speed, keeping the engine rpmReserve under the rev limiter.</summary>
        public int GetOptimalGear(float speedMPS, float rpmReserve, int currentGear = 0)
        {
            int count = gearsCount;
            if (count == 0)
            {
                return 1;
            }
            float radius = Mathf.Max(0.1f, m_desc.rearTyre.radius);
            float wheelRPM = Mathf.Abs(speedMPS) / radius * 60f / (Mathf.PI * 2f);
            float maxRPM = m_desc.engine.revLimiter - rpmReserve;
            int best = count;
            float bestAccel = -1f;
            for (int i = 1; i <= count; i++)
            {
                if (wheelRPM * m_desc.gearBox.gears[i - 1] * m_desc.gearBox.finalDrive > maxRPM)
                {
                    continue;
                }
                float accel = CalcGearAccel(i, speedMPS);
                if (accel > bestAccel || (accel == bestAccel && i == currentGear))
                {
                    bestAccel = accel;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// Accelerations, m/s^2, on a track point where the car runs along front with right to its side and the path bends
        /// by curvature (a vector 1/R long toward the bend's centre):
        /// gearAccel - by the engine in that gear, powerCapacity - the driven tyres' grip, brakeCapacity - the brakes' grip,
        /// ax - the tyres' longitudinal grip, ay - the lateral acceleration the bend needs, az - the tyres' total grip,
        /// resistance - rolling and air drag (negative); maxSpeed - the fastest the bend can be taken, m/s.
        /// </summary>
        public void CalcMaxAccel(int gearIndex, float speedMPS, Vector3 front, Vector3 right, Vector3 curvature,
            out float gearAccel, out float powerCapacity, out float brakeCapacity, out float ax, out float ay, out float az,
            out float resistance, out float maxSpeed)
        {
            const float g = 9.81f;
            float m = Mathf.Max(100f, m_desc.weight.mass);
            float v2 = speedMPS * speedMPS;
            Vector3 up = Vector3.Cross(front, right);
            float kLat = Mathf.Abs(Vector3.Dot(curvature, right));
            float kVert = Vector3.Dot(curvature, up);
            float downforce = (m_desc.aero.frontDownforce + m_desc.aero.rearDownforce) / m;
            float mu = 1.1f * 0.5f * (m_desc.frontTyre.frictionMultiplier + m_desc.rearTyre.frictionMultiplier);

            float normal = Mathf.Max(0f, g + v2 * (kVert + downforce));

            gearAccel = CalcGearAccel(gearIndex, speedMPS);
            powerCapacity = 1.1f * m_desc.rearTyre.frictionMultiplier * normal;
            brakeCapacity = Mathf.Min(CalcBrakeAccel() * normal / g, mu * normal);
            ax = mu * normal;
            ay = v2 * kLat;
            az = mu * normal;
            resistance = -(0.15f + m_desc.aero.drag * 0.0006f * v2);

            float grip = kLat - mu * (kVert + downforce);
            maxSpeed = grip > 1e-6f ? Mathf.Sqrt(mu * g / grip) : float.MaxValue;
        }

        /// <summary>Time, s, to accelerate between two speeds, m/s.</summary>
        public float CalcAccelTime(float fromMPS, float toMPS)
        {
            float top = CalcTopSpeed();
            toMPS = Mathf.Min(toMPS, top * 0.999f);
            float t = 0f, v = fromMPS, dt = 0.02f;
            for (int i = 0; i < 100000 && v < toMPS; i++)
            {
                v += CalcMaxAccel(v) * dt;
                t += dt;
            }
            return t;
        }

        public float CalcBrakeAccel()
        {
            return 9.81f * 1.1f * m_desc.frontTyre.frictionMultiplier;
        }

        protected virtual void FixedUpdate()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f)
            {
                return;
            }

            if (m_shiftTimer > 0f)
            {
                m_shiftTimer -= dt;
            }

            Transform t = getTransform;
            Vector3 fwd = Quaternion.AngleAxis(m_slip * Mathf.Rad2Deg, Vector3.up) * t.forward;
            float top = CalcTopSpeed();

            // extra velocity given from outside (forces added to the rigidbody) is kept as a sliding part that fades
            Vector3 external = Vector3.zero;
            Rigidbody body = getRigidbody; // the car's Rigidbody may be added after Awake
            if (body != null && !body.isKinematic)
            {
                external = body.velocity - fwd * m_speed;
                m_speed += Vector3.Dot(external, fwd);
                external -= fwd * Vector3.Dot(external, fwd);
            }

            float throttle = m_engineOn ? Mathf.Clamp01(accelerate) : 0f;
            float dir = gear < 0 ? -1f : 1f;
            float a = 0f;
            if (throttle > 0f && !isShifting && gear != 0)
            {
                a += dir * throttle * CalcMaxAccel(Mathf.Abs(m_speed));
            }
            float brakeValue = Mathf.Clamp01(Mathf.Max(brake, handbrake));
            float decel = brakeValue * CalcBrakeAccel() + 0.15f + m_desc.aero.drag * 0.0006f * m_speed * m_speed;
            if (Mathf.Abs(m_speed) > 0f)
            {
                float dv = decel * dt;
                m_speed = Mathf.Abs(m_speed) <= dv && a == 0f ? 0f : m_speed - Mathf.Sign(m_speed) * dv;
            }
            m_speed += a * dt;
            m_speed = Mathf.Clamp(m_speed, -top * 0.3f, top);

            // turning: a bicycle model, the steer of +1 turns left
            float wheelBase = 2.6f;
            float steerAngle = m_steer * maxSteerAngle * Mathf.Deg2Rad * Mathf.Lerp(1f, 0.25f, Mathf.Clamp01(Mathf.Abs(m_speed) / 60f));
            float yawRate = -m_speed * Mathf.Tan(steerAngle) / wheelBase;
            if (driftMode || handbrake > 0.5f)
            {
                yawRate *= 1.3f;
            }
            // the handbrake at speed makes the rear tyres slide: the velocity follows the heading only as fast as their reduced
            // grip turns it (the slip angle); without it the tyres turn the velocity back to the heading within their grip
            bool sliding = handbrake > 0.5f && Mathf.Abs(m_speed) > 5f;
            float grip = 9.81f * 1.1f * m_desc.rearTyre.frictionMultiplier / Mathf.Max(1f, Mathf.Abs(m_speed));
            m_slip = Mathf.MoveTowards(m_slip - (sliding ? yawRate * dt : 0f), 0f, grip * (sliding ? 0.3f : 1f) * dt);
            Quaternion turn = Quaternion.AngleAxis(yawRate * dt * Mathf.Rad2Deg, Vector3.up);
            Quaternion rot = turn * t.rotation;
            fwd = Quaternion.AngleAxis(m_slip * Mathf.Rad2Deg, Vector3.up) * (rot * Vector3.forward);

            m_prevVelocity = m_velocity;
            external *= Mathf.Clamp01(1f - 3f * dt);
            m_velocity = fwd * m_speed + external;

            if (body != null && !body.isKinematic)
            {
                t.rotation = rot;
                body.velocity = m_velocity;
                body.angularVelocity = Vector3.zero;
            }
            else
            {
                t.rotation = rot;
                t.position += m_velocity * dt;
            }

            Vector3 accelVec = (m_velocity - m_prevVelocity) / dt;
            longAccel = Vector3.Dot(accelVec, fwd);
            sideAccel = Vector3.Dot(accelVec, rot * Vector3.right);

            UpdateGearsAndWheels(top);
            if (OnUpdateWheelsEvent != null) OnUpdateWheelsEvent(this);
            if (OnFlaresUpdateEvent != null) OnFlaresUpdateEvent(this);
            m_prevSpeed = m_speed;
        }

        private void UpdateGearsAndWheels(float top)
        {
            float[] gears = m_desc.gearBox.gears;
            int count = gears != null ? gears.Length : 0;
            if (count > 0 && gearShifting != GearShiftType.Manual && gear > 0)
            {
                float range = Mathf.Abs(m_speed) / top * count;
                int wanted = Mathf.Clamp(1 + (int)range, 1, count);
                // a downshift only well under the gear's range, so that the speed lost in an upshift doesn't shift back
                if (wanted != gear && !isShifting && (wanted > gear || range < gear - 1.2f))
                {
                    gear = wanted;
                    m_shiftTimer = gearShiftingDelay * 0.5f;
                    if (OnGearChangedEvent != null) OnGearChangedEvent(this);
                }
            }
            float radius = m_desc.rearTyre.radius;
            float w = m_speed / Mathf.Max(0.1f, radius);
            float ratio = count > 0 && gear > 0 ? gears[Mathf.Min(gear, count) - 1] * m_desc.gearBox.finalDrive : m_desc.gearBox.finalDrive;
            m_rpm = Mathf.Clamp(Mathf.Abs(w) * ratio * 60f / (Mathf.PI * 2f), m_desc.engine.idleRPM, m_desc.engine.revLimiter);
            for (int i = 0; i < maxNumberOfWheels; i++)
            {
                Wheel wheel = GetWheel((WheelIndex)i);
                wheel.w0 = wheel.w;
                wheel.w = w;
                wheel.longSlip = 0f;
                wheel.sideSlip = Mathf.Abs(sideAccel) / 9.81f;
                wheel.slip = wheel.sideSlip;
                wheel.sr = wheel.longSlip * 100f;
                wheel.sa = Mathf.Atan(wheel.sideSlip) * Mathf.Rad2Deg;
                wheel.width = (i < 2 ? m_desc.frontTyre : m_desc.rearTyre).width * 0.001f;
                wheel.saVol = Mathf.Clamp01(wheel.sideSlip);
                wheel.srVol = Mathf.Clamp01(Mathf.Abs(longAccel) / 9.81f - 0.8f);
                wheel.vertForce = new Vector3(0f, mass * 9.81f * 0.25f, 0f);
                wheel.smokeVelocity = getTransform.forward * (m_speed - wheel.w * radius) - getTransform.right * (sideAccel * 0.1f);
            }
        }
    }
}
