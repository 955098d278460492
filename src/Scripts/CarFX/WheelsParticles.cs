/*
 * Emits particles from each wheel's contact patch while that wheel is on the surface type named in
 * a WheelsParticlesData asset and reports smoke. Init stores the data and the car, then toggles
 * enabled so that OnEnableHandler builds per-wheel state, creates the emitter and subscribes to
 * the car's wheel update event. UpdateParticles runs from that event. For each wheel it
 * accumulates time and emits a whole number of particles at emissionRate, placing them along the
 * path from the last emitted position to the current one, so a moving car leaves a trail.
 * Disabling unsubscribes and destroys the emitter.
 */
using UnityEngine;
using PelvaLix;

public class WheelsParticles : BaseWheelSmoke
{
    private WheelsParticlesData m_data;
    private ParticleSystem m_emitter;

    private WheelData[] m_wheelData;
    private Car m_car;

    public void Init(WheelsParticlesData data, Car car)
    {
        m_data = data;
        m_car = car;

        // Setting enabled to false and then true makes Unity run OnDisable and OnEnable. The
        // enable handler therefore reruns with the new data even when the component was already
        // enabled.
        enabled = false;
        enabled = true;
    }

    protected override bool OnEnableHandler()
    {
        // Returns false until Init has supplied both the car and the data.
        if (m_car == null || m_data == null)
            return false;

        var wheelAccessors = m_car.GetComponentsInChildren<PELVALIXWheelAccessor>();
        m_wheelData = new WheelData[wheelAccessors.Length];
        // Each wheel starts marked as stopped, so its first emission seeds the last position and
        // velocity instead of interpolating from zero.
        for (int i = 0, count = wheelAccessors.Length; i < count; ++i)
        {
            m_wheelData[i] = new WheelData
            {
                wheelAccessor = wheelAccessors[i],
                lastEmitPosition = Vector3.zero,
                lastEmitVelocity = Vector3.zero,
                elapsedAccumulation = 0.0f,
                wasStopped = true,
            };
        }

        m_emitter = InstantiateParticleSystem(m_data.particles);
        InitCollisionModule(m_emitter);

        // Emission runs from the car's wheel update rather than from Update.
        m_car.OnUpdateWheelsEvent += HandleOnUpdateWheelsEvent;

        return true;
    }

    protected override void OnDisableHandler()
    {
        m_car.OnUpdateWheelsEvent -= HandleOnUpdateWheelsEvent;
        DestroyParticleSystem(ref m_emitter);
    }

    private void HandleOnUpdateWheelsEvent(Car car)
    {
        UpdateParticles();
    }

    private void UpdateParticles()
    {
        float dt = Time.deltaTime;
        // Nothing is emitted or accumulated while time is not advancing.
        if (dt == 0.0f)
            return;

        bool isAsphalt = m_data.surfaceType == SurfaceType.Asphalt;
        // On asphalt the data colour is tinted by smokeColor. On other surfaces the data colour is
        // used as it is.
        Color32 color = (Color32)(isAsphalt
            ? m_data.color * smokeColor
            : m_data.color);

        // maxTime is the interval between particles. An emissionRate of 15 gives about 0.0667 s.
        float maxTime = 1.0f / m_data.emissionRate;
        // speedFactor rises from 0 at standstill to 1 at 100 km/h and above.
        float speedFactor = Mathf.Clamp01(m_car.speedKMH * 0.01f);
        float asphaltFactor = isAsphalt ? 1 : 0;
        float velocityNoise = 2.5f * speedFactor;

        Vector3 wheelRollPos = Vector3.zero;
        Vector3 wheelSpinPos = Vector3.zero;
        Vector3 patchPos = Vector3.zero;
        Vector3 patchNormal = Vector3.zero;

        for (int i = 0, wheelCount = m_wheelData.Length; i < wheelCount; ++i)
        {
            // WheelData is a class, so changes made through data persist in m_wheelData.
            var data = m_wheelData[i];
            var wheelAccessor = data.wheelAccessor;
            var wheel = wheelAccessor.wheel;
            bool hasPatch = wheel.GetPatch(ref wheelRollPos, ref wheelSpinPos, ref patchPos, ref patchNormal);
            // When a wheel has no contact patch, the wrong surface or no smoke, its accumulated
            // time is reset and it is marked stopped (else branch). The next emission then starts
            // fresh at the current position.
            if (hasPatch && wheel.surfaceType == m_data.surfaceType && wheel.GetSmoke())
            {
                data.elapsedAccumulation += dt;
                if (data.elapsedAccumulation >= maxTime)
                {
                    // Example with emissionRate 15 and 0.15 s accumulated: maxOffset = 2.25,
                    // emitCount = 2, and outerEmitTime ≈ 0.1333. The leftover ≈ 0.0167 s carries
                    // into the next call.
                    float maxOffset = data.elapsedAccumulation * m_data.emissionRate;
                    int emitCount = Mathf.FloorToInt(maxOffset);                            // >= 0
                    float outerEmitTime = maxTime * emitCount;                              // relative time
                    float innerEmitTime = data.elapsedAccumulation;                         // relative time

                    float emitFraction = maxOffset;                                         // >= 1.0
                    float emitFractionInv = 1.0f / emitFraction;                            // <= 1.0
                    float emitTime = maxTime;                                               // relative time
                    int count = emitCount;                                                  // >= 0
                    
                    // Grows with spin speed multiplied by the difference between w and w0, and is
                    // clamped to 0..1. It raises particle size, lifts the emit point and adds
                    // velocity along the patch normal.
                    float wheelSpeedFactor = Mathf.Clamp01(Mathf.Abs(wheel.w) * Mathf.Abs(wheel.w - wheel.w0) * 0.0002f);  // 0.0, 1.0
                    float velocityFactor = 1.0f + 0.2f * wheelSpeedFactor + 0.1f * speedFactor * asphaltFactor;

                    var smokeVelocity = wheel.smokeVelocity;
                    var emitPosition = patchPos;
                    // The emit point is lifted off the patch along its normal by 0.15 to 0.35.
                    emitPosition += patchNormal * (0.15f + 0.1f * wheelSpeedFactor + 0.1f * speedFactor * asphaltFactor);

                    var emitVelocity = smokeVelocity * m_data.velocityScale;
                    emitVelocity += patchNormal * (m_data.velocityNormalFactor * wheelSpeedFactor);
                    emitVelocity += m_car.getRigidbody.GetPointVelocity(emitPosition) * m_data.inheritVelocity;

                    // After a stop, the current position and velocity become the starting point,
                    // so the first particles do not stretch back to a stale spot.
                    if (data.wasStopped)
                    {
                        data.lastEmitPosition = emitPosition;
                        data.lastEmitVelocity = emitVelocity;
                        data.wasStopped = false;
                    }

                    Vector3 currentEmitPosition = data.lastEmitPosition;
                    Vector3 currentEmitVelocity = data.lastEmitVelocity;

                    Vector3 prePosDiff = emitPosition - data.lastEmitPosition;
                    // Dividing by maxOffset (at least 1) makes emitCount steps cover emitCount /
                    // maxOffset of the gap. With 2.25, two particles cover 2 / 2.25 of the
                    // distance, and the remainder is picked up next time.
                    Vector3 posDiff = prePosDiff * emitFractionInv;

                    // Long distance jump corrections
                    float maxDistance = m_data.maxDistance;
                    // If one step would be longer than maxDistance, particles are spaced at
                    // maxDistance instead, up to ten times emitCount. Example: a 1.5 m gap,
                    // maxDistance 0.3 and emitCount 2 give a step of 0.667 > 0.3, so count = 5.
                    // Each step is 0.3 m, emitTime = 2 * maxTime / 5, and the five steps reach the
                    // current position.
                    if (maxDistance > 0)
                    {
                        float sqrDiffDistance = posDiff.sqrMagnitude;
                        if (sqrDiffDistance > maxDistance * maxDistance)
                        {
                            float diffDistance = prePosDiff.magnitude;

                            emitFraction = diffDistance / maxDistance;
                            count = Mathf.FloorToInt(emitFraction);
                            
                            if (count < emitCount * 10)
                            {
                                posDiff = prePosDiff / diffDistance * maxDistance;
                                emitTime = emitCount * maxTime / count;
                                emitFractionInv = 1.0f / emitFraction;
                            }
                            else
                            {
                                // At the cap, count is fixed at ten times emitCount and the
                                // spacing grows to diffDistance / count, so the particles still
                                // reach the current position.
                                count = emitCount * 10;
                                emitFraction = (float)count;
                                emitFractionInv = 1.0f / emitFraction;
                                maxDistance = diffDistance * emitFractionInv;
                                posDiff = prePosDiff / diffDistance * maxDistance;
                                emitTime = emitCount * maxTime * emitFractionInv;
                            }
                        }
                    }

                    // Velocity is interpolated with the same step divisor as position, so the two
                    // stay in step.
                    Vector3 velDiff = (emitVelocity - data.lastEmitVelocity) * emitFractionInv;
                    for (int j = 0; j < count; ++j)
                    {
                        currentEmitPosition += posDiff;
                        currentEmitVelocity += velDiff;

                        var noise = Random.insideUnitSphere * velocityNoise;
                        EmitParticle(currentEmitPosition, currentEmitVelocity + noise,
                            velocityFactor, innerEmitTime, color);

                        // innerEmitTime starts at the full accumulated time and drops by emitTime
                        // per particle. Particles nearer the old position therefore get a larger
                        // age and a shorter remaining lifetime.
                        innerEmitTime -= emitTime;
                    }
                    data.lastEmitPosition = currentEmitPosition;
                    data.lastEmitVelocity = currentEmitVelocity;

                    // Only whole emission intervals are removed, so the fractional remainder
                    // carries over.
                    data.elapsedAccumulation -= outerEmitTime;
                }
            }
            else
            {
                data.elapsedAccumulation = 0.0f;
                data.wasStopped = true;
            }
        }
    }

    private void EmitParticle(Vector3 pos, Vector3 vel, float scale, float age, Color32 color)
    {
        var emitParams = new ParticleSystem.EmitParams();
        emitParams.position = pos;
        emitParams.velocity = vel;
        // Subtracting the age ages each particle as if it had been emitted earlier in the frame.
        emitParams.startLifetime = Random.Range(m_data.minLifeTime, m_data.maxLifeTime) - age;
        emitParams.startColor = color;
        // scale is velocityFactor, between 1 and 1.3, so particles grow with wheel slip and, on
        // asphalt, with car speed.
        emitParams.startSize = Random.Range(m_data.minSize, m_data.maxSize) * scale;
        emitParams.rotation = Random.Range(0.0f, m_data.maxStartRotationAngle);
        emitParams.angularVelocity = Random.Range(m_data.minAngularVelocity, m_data.maxAngularVelocity);
        emitParams.randomSeed = 5; // Random, but deterministic

        m_emitter.Emit(emitParams, 1);
    }

    /// <summary>
    /// The particles collide in world mode with dynamic colliders on layer 13 only. That is the
    /// layer WheelsParticlesObstacle assigns to its sphere colliders.
    /// </summary>
    private void InitCollisionModule(ParticleSystem particleSystem)
    {
        var collisionModule = particleSystem.collision;

        collisionModule.enabled = true;
        collisionModule.enableDynamicColliders = true;
        collisionModule.maxCollisionShapes = 4;
        collisionModule.mode = ParticleSystemCollisionMode.Collision3D;
        collisionModule.quality = ParticleSystemCollisionQuality.Low;
        collisionModule.type = ParticleSystemCollisionType.World;
        collisionModule.collidesWith = (LayerMask)(1 << 13);
    }

    /// <summary>
    /// Per-wheel state that persists between updates: the last emitted position and velocity, time
    /// not yet spent on particles, and whether the wheel was stopped.
    /// </summary>
    private class WheelData
    {
        public PELVALIXWheelAccessor wheelAccessor;
        public Vector3 lastEmitPosition;
        public Vector3 lastEmitVelocity;
        public float elapsedAccumulation;
        public bool wasStopped;
    }
}
