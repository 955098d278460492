/*
 * Places a collectible point on the track that counts as touched when the player's car enters its
 * trigger, or as missed once the player has driven past it by more than a miss distance. Awake
 * hooks the child trigger relay and reads the default miss distance. Setup stores the location and
 * creates the particle visuals that the touch handler uses, so it must run before a touch. Once a
 * point is touched or missed, both paths return early, so the touch event fires at most once.
 */
using DB;
using DB.Globals;
using DB.Meta.SmallSerializables;
using System;
using UnityEngine;

public class RacePoint : FloatingObject
{
    public AudioClip soundFx;

    [SerializeField]
    GameObject m_prefab;
    [SerializeField]
    CapsuleCollider m_collider;

    public event Action RacePointTouchEvent;

    public bool isTouched { get; private set; }
    public bool isMissed { get; private set; }
    public RacePointLocation location { get; private set; }

    TriggerRedirect m_redirect;

    float m_missDistance = 0f;
    
    ParticleSystem m_mainParticleSystem;
    ParticleSystem m_fadeoutParticleSystem;

    void Awake()
    {
        m_redirect = GetComponentInChildren<TriggerRedirect>();
        m_redirect.OnTriggerEnterEvent += OnTriggerEnterEventHandler;

        m_missDistance = GlobalParams.instance.general.racePointMissDistance;
    }

    void OnDestroy()
    {
        m_redirect.OnTriggerEnterEvent -= OnTriggerEnterEventHandler;
    }

    public bool CheckIfMissed(float distanceFromStart, float missDistance, bool isBoosted)
    {
        if (isTouched || isMissed)
            return false;

        // A negative missDistance selects the global default. Example: with the point at 100 and a
        // miss distance of 5, a car at 106 has missed it.
        if (missDistance < 0)
            missDistance = m_missDistance;

        bool missed = distanceFromStart > location.distance + missDistance;
        if (missed)
        {
            // A boosted pass counts as a touch rather than a miss and raises the touch event.
            isMissed = !isBoosted;
            isTouched = isBoosted;
            if (isTouched)
                RacePointTouchEvent.Call();
        }

        return missed;
    }

    public void Setup(RacePointLocation location)
    {
        this.location = location;

        var newObject = Instantiate(m_prefab);
        newObject.transform.SetParent(transform);
        newObject.transform.localPosition = Vector3.zero;

        m_mainParticleSystem = newObject.GetComponentInChildren<ParticleSystem>();
        // If the spawned object has no second particle system, the fade-out effect falls back to
        // the main one.
        m_fadeoutParticleSystem = m_mainParticleSystem;
        foreach (var ps in m_mainParticleSystem.GetComponentsInChildren<ParticleSystem>())
        {
            if (ps != m_mainParticleSystem)
            {
                m_fadeoutParticleSystem = ps;
                break;
            }
        }
    }

    public override void OnChangeWorldOrigin(Vector3 originOffset)
    {
        transform.position -= originOffset;
    }

    void OnTriggerEnterEventHandler(Collider collider)
    {
        if (isTouched)
            return;

        PlayerCar car = collider.GetComponentInParent<PlayerCar>();
        if (car != null)
        {
            isTouched = true;
            isMissed = false;

            RacePointTouchEvent.Call();

            // Stops new particles from spawning and runs the existing ones ten times faster, so
            // they clear quickly while the fade-out effect plays.
            var emission = m_mainParticleSystem.emission;
            emission.enabled = false;

            var main = m_mainParticleSystem.main;
            main.simulationSpeed = 10f;

            m_fadeoutParticleSystem.Play();

            SoundFxManager.PlayUI(soundFx);
        }
    }
}
