/*
 * Tuning values read by WheelsParticles: the surface it reacts to, the emitter prefab, particles
 * per second, ranges for size, lifetime and rotation, velocity scaling, trail spacing and colour.
 */
using UnityEngine;
using PelvaLix;

[CreateAssetMenu(fileName = "WheelsParticlesData", menuName = "Particles/WheelsParticlesData")]
public class WheelsParticlesData : ScriptableObject
{
    public SurfaceType surfaceType;
    public ParticleSystem particles;
    public float emissionRate = 15.0f;
    public float minSize = 0.8f;
    public float maxSize = 1.6f;
    public float minLifeTime = 1.0f;
    public float maxLifeTime = 3.0f;
    public float minAngularVelocity = 10.0f;
    public float maxAngularVelocity = 30.0f;
    public float maxStartRotationAngle = 360.0f;
    public float velocityScale = 0.05f;
    public float inheritVelocity = 0.35f;
    /// <summary>
    /// A value of 0 or less turns off the spacing correction in WheelsParticles.
    /// </summary>
    public float maxDistance = 0.3f;
    public float velocityNormalFactor = 0.4f;
    public Color color = Color.white;
}
