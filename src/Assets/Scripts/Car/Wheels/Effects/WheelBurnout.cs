/*
 * Emits and moves tyre smoke for one wheel during a burnout. After Init supplies settings and a
 * wheel accessor, enabling spawns a child particle system and hooks the car's wheel-update event.
 * Each update moves the emitter to the wheel and emits on the contact area while the burnout
 * checks pass. It then sets every live particle's velocity so the smoke circles the axle while
 * moving with the car.
 */
using UnityEngine;

public class WheelBurnout : BaseWheelSmoke
{
    private WheelBurnoutData m_data;
    private ParticleSystem m_emitter;
    private PELVALIXWheelAccessor m_wheelAccessor;
    private float m_elapsedAccumulation;

    private ParticleSystem.Particle[] m_particles;
    private float m_burnoutProgress;
    private float m_noBurnoutTime;

    public void Init(WheelBurnoutData data, PELVALIXWheelAccessor wheelAccessor)
    {
        m_data = data;
        m_wheelAccessor = wheelAccessor;

        // Switching enabled off and on runs the disable and enable path again, so new settings get
        // a fresh emitter and subscription.
        enabled = false;
        enabled = true;
    }

    protected override bool OnEnableHandler()
    {
        if (m_wheelAccessor == null || m_data == null)
        {
            return false;
        }

        m_emitter = InstantiateParticleSystem(m_data.particles);

        m_wheelAccessor.car.OnUpdateWheelsEvent += HandleOnUpdateWheelsEvent;

        return true;
    }

    protected override void OnDisableHandler()
    {
        m_wheelAccessor.car.OnUpdateWheelsEvent -= HandleOnUpdateWheelsEvent;

        DestroyParticleSystem(ref m_emitter);
        m_particles = null;
    }

    private void HandleOnUpdateWheelsEvent(PelvaLix.Car car)
    {
        UpdateParticles();
    }

    private void UpdateParticles()
    {
        float dt = Time.deltaTime;

        // Skipped when no game time has passed, for example while paused.
        if (dt == 0.0f)
            return;

        UpdateTransforms();
        EmitPartices(dt);
        MoveParticles(dt);
    }

    private void UpdateTransforms()
    {
        Vector3 pos = m_wheelAccessor.getTransform.position;
        m_emitter.transform.position = pos;
    }

    private void EmitPartices(float dt)
    {
        // Despite its name, this is the interval between particles: a rate of 60 gives about
        // 0.0167 s.
        float lifeTime = 1f / m_data.emissionRate;
        Color color = m_data.color * smokeColor;

        var wheel = m_wheelAccessor.wheel;
        Vector3 center = m_wheelAccessor.getTransform.position;
        Vector3 rotX = m_wheelAccessor.getTransform.right;

        Vector3 top0 = Vector3.zero, top1 = Vector3.zero, bottom0 = Vector3.zero, bottom1 = Vector3.zero;
        bool hasPatch = wheel.GetPatch(ref top0, ref top1, ref bottom0, ref bottom1);

        bool isEmit = true;
        isEmit &= hasPatch;
        isEmit &= wheel.surfaceType == PelvaLix.SurfaceType.Road;
        isEmit &= HasBurnout();

        if (isEmit)
        {
            m_elapsedAccumulation += dt;
            if (m_elapsedAccumulation >= lifeTime)
            {

                // Only whole particles are emitted and the remainder carries over. For example,
                // 0.04 s at rate 60 gives 2.4, so 2 particles are emitted and about 0.0067 s stays
                // accumulated.
                float particleCount = m_elapsedAccumulation * m_data.emissionRate;
                int integerParticleCount = Mathf.FloorToInt(particleCount);
                float emitionTime = lifeTime * integerParticleCount;

                Vector3 edge = bottom0 - center;
                float centerWidth = wheel.width * 0.25f;

                // A wheel.w of zero counts as negative.
                float wl_wSign = wheel.w > 0 ? 1 : -1;

                // The spread angle grows by 270 degrees per second of emitting frames, so smoke
                // reaches further round the wheel the longer it lasts. It resets after more than 1
                // s without emission.
                m_burnoutProgress += 270 * dt;

                for (int i = 0; i < integerParticleCount; i++)
                {
                    // Emit part between center and bottom0 - this is randomized position
                    Quaternion rot = Quaternion.AngleAxis(Random.Range(0.0f, m_burnoutProgress) * wl_wSign, rotX);
                    Vector3 edgePos = rot * edge;

                    Vector3 pos = center + edgePos + rotX * Random.Range(-centerWidth, centerWidth);
                    EmitParticle(pos, color, wl_wSign);
                }

                m_elapsedAccumulation -= emitionTime;
                m_noBurnoutTime = 0.0f;
            }
        }
        else
        {
            m_elapsedAccumulation = 0.0f;
            m_noBurnoutTime += dt;
            if (m_noBurnoutTime > 1.0f)
            {
                m_noBurnoutTime = 0.0f;
                m_burnoutProgress = 0.0f;
            }
        }
    }

    private void EmitParticle(Vector3 pos, Color32 color, float wl_wSign)
    {
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        emitParams.position = pos;
        emitParams.startLifetime = Random.Range(m_data.minLifeTime, m_data.maxLifeTime);
        emitParams.startSize = Random.Range(m_data.minSize, m_data.maxSize);
        emitParams.rotation = Random.Range(0, m_data.maxStartRotationAngle);
        emitParams.angularVelocity = Random.Range(m_data.minAngularVelocity, m_data.maxAngularVelocity);
        // Stores the turn sign on each particle. Vector3.left makes axisOfRotation.x equal to
        // minus wl_wSign, and MoveParticles reads it back.
        emitParams.axisOfRotation = Vector3.left * wl_wSign;
        emitParams.startColor = color;
        emitParams.randomSeed = 5;

        m_emitter.Emit(emitParams, 1);
    }

    private bool HasBurnout()
    {
        // All checks must pass: car speed at most 30, |sr| plus |sa| at least 100, |w| or |w0| at
        // least 10, and saVol plus srVol at least 0.1.
        if (m_wheelAccessor.car.speedKMH > 30)
            return false;

        var wheel = m_wheelAccessor.wheel;

        // Slips magnitude by sr and sa
        if (Mathf.Abs(wheel.sr) + Mathf.Abs(wheel.sa) < 100)
            return false;

        // Wheel rotation speed, current and previous
        if (Mathf.Abs(wheel.w) < 10 && Mathf.Abs(wheel.w0) < 10)
            return false;

        // Slip volumes of sa and sr are too low
        if (wheel.saVol + wheel.srVol < 0.1f)
            return false;

        return true;
    }

    private void MoveParticles(float dt)
    {
        if (m_emitter.particleCount == 0)
            return;

        if (m_particles == null || m_particles.Length != m_emitter.main.maxParticles)
        {
            m_particles = new ParticleSystem.Particle[m_emitter.main.maxParticles];
        }

        var wheel = m_wheelAccessor.wheel;

        float invRadius = 1.0f / wheel.radius;
        Vector3 childPos = m_wheelAccessor.getTransform.position;
        Vector3 rotX = m_wheelAccessor.getTransform.right;
        Vector3 carVel = m_wheelAccessor.car.getRigidbody.GetPointVelocity(childPos);

        int numParticleAlive = m_emitter.GetParticles(m_particles);

        for (int i = 0; i < numParticleAlive; ++i)
        {
            Vector3 relPos = m_particles[i].position;

            Vector3 r;
            // The offset from the wheel centre in units of wheel radius, so a particle one radius
            // out has unit length.
            r.x = (relPos.x - childPos.x) * invRadius;
            r.y = (relPos.y - childPos.y) * invRadius;
            r.z = (relPos.z - childPos.z) * invRadius;

            Vector3 cross;
            // r × right is tangent to a circle around the axle. With the stored sign and the car's
            // point velocity added, the smoke turns with the wheel and travels with the car.
            cross.x = r.y * rotX.z - r.z * rotX.y;
            cross.y = r.z * rotX.x - r.x * rotX.z;
            cross.z = r.x * rotX.y - r.y * rotX.x;

            float rotSign = m_particles[i].axisOfRotation.x;
            cross.x = cross.x * rotSign + carVel.x;
            cross.y = cross.y * rotSign + carVel.y;
            cross.z = cross.z * rotSign + carVel.z;

            m_particles[i].velocity = cross;
        }

        m_emitter.SetParticles(m_particles, numParticleAlive);
    }
}
