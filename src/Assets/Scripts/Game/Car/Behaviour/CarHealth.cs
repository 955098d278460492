/*
 * Tracks a car's hit points and turns the collisions reported by its BaseCar into damage, using
 * scales read from the police-mode global parameters. Set must run first: it resets health to the
 * given maximum, subscribes to the car's collision events, removes any position marker, creates
 * the health bar and smoke prefab from a Resources asset, and builds the stay-contact timer.
 * Collision-enter damage is applied on every hit. Collision-stay damage is applied only on frames
 * that Update has flagged ready. SetHealth is the single place where health changes, destruction
 * is handled and engine smoke is added and scaled.
 */
using System;
using UnityEngine;
using Utils.Timers;
using DB.Globals;

public class CarHealth : MonoBehaviour {
  private const string SETTINGS_PATH = "Settings/PoliceModeSettings";

  [HideInInspector]
  public bool destroyed;
  public int health = 100;
  public int maxHealth = 100;

  private BaseCar m_baseCar;
  private RacerCar m_racerCar;
  private CarHealthBar m_carHealthBar;
  private RaceManager m_raceManager;
  /// <summary>
  /// These defaults are overwritten by Set. The enter and stay scales also include its damageScale
  /// multiplier.
  /// </summary>
  private float m_damageScaleEnter = 1f;
  private float m_damageScaleStay = 0.05f;
  private float m_damageScaleNonPlayerContact = 0.1f;
  /// <summary>
  /// When true, contacts with anything not tagged Player cause no damage at all.
  /// </summary>
  private bool m_useOnlyPlayerDamage = false;
  private RareUpdate m_rareUpdate;
  private float m_timeoutStayContact = 0.1f;
  /// <summary>
  /// Written every frame by Update and read by OnCollisionStay, so stay damage can only land on
  /// frames where the timer reports ready.
  /// </summary>
  private bool m_rareUpdateIsReady;
  private AudioClip[] m_audioClips;
  private ParticleSystem m_smokeParticle;
  private float m_smokeMaxRate;
  private ParticleSystem m_smokeParticlePrefab;
  private GlobalParams.SteerNoiseParams m_steerNoiseParams;

  public event Action<int, int> HealthChangedEvent;
  public event Action<RacerCar> DestroyedEvent;

  public void Set(BaseCar baseCar, RaceManager raceManager, int maxHealth, float damageScale = 1f) {
    m_baseCar = baseCar;
    m_racerCar = m_baseCar.cachedRacerCar;
    m_raceManager = raceManager;

    DB.Globals.GlobalParams.PoliceModeParams policeModeParams = DB.Globals.GlobalParams.instance.policeModeParams;
    m_damageScaleEnter = policeModeParams.damageScaleEnter * damageScale;
    m_damageScaleStay = policeModeParams.damageScaleStayContact * damageScale;
    m_timeoutStayContact = policeModeParams.damageStayContactTimeout;
    m_damageScaleNonPlayerContact = policeModeParams.damageScaleNonPlayerContact;
    m_useOnlyPlayerDamage = policeModeParams.useOnlyPlayerDamage;
    m_steerNoiseParams = DB.Globals.GlobalParams.instance.steerNoiseParams;

    // Overwrites the inspector maxHealth with the parameter, so a car always starts each Set at
    // full health.
    health = this.maxHealth = maxHealth;

    if (m_baseCar != null) {
      m_baseCar.CollisionEnterEvent += OnCollisionEnter;
      m_baseCar.CollisionStayEvent += OnCollisionStay;
    }

    // Any position marker under the car is destroyed, so a rival built by
    // CarFactory.AddCarPositionMarker loses its marker here.
    var carPositionMarker = baseCar.GetComponentInChildren<CarPositionMarker>();
    if (carPositionMarker != null) {
      carPositionMarker.DestroySelf();
    }

    // If the settings asset is missing, the health bar and the smoke prefab are both left unset.
    PoliceModeSettings settings = Resources.Load<PoliceModeSettings>(SETTINGS_PATH);
    if (settings != null) {
      if (settings.carHealthBar != null) {
        m_carHealthBar = Instantiate(settings.carHealthBar);
        m_carHealthBar.Attach(m_racerCar);
      }
      m_smokeParticlePrefab = settings.carEngineSmoke;
    }

    // The timer is built with the stay-contact timeout from the global parameters and is fed each
    // frame's delta time in Update.
    m_rareUpdate = new RareUpdate(m_timeoutStayContact);
  }

  public void SetAudioClips(AudioClip[] audioClips) {
    m_audioClips = audioClips;
  }

  void OnDisable() {
    // Unsubscribing stops collisions reported by the car from reaching this component after it is
    // disabled.
    RemoveEvents();
  }

  void RemoveEvents() {
    if (m_baseCar != null) {
      m_baseCar.CollisionEnterEvent -= OnCollisionEnter;
      m_baseCar.CollisionStayEvent -= OnCollisionStay;
    }
  }

  void Update() {
    m_rareUpdateIsReady = m_rareUpdate.IsReady(Time.deltaTime);
  }

  public void SetHealth(int value) {
    if (health != value) {
      // Once the car is destroyed, further zero or negative values are ignored, so the destruction
      // sequence cannot run twice. A positive value still restores health and clears destroyed
      // below.
      if (value <= 0 && destroyed) return;

      health = value < 0 ? 0 : value;

      HealthChangedEvent.Call(health, maxHealth);

      destroyed = health <= 0;
      if (destroyed) {
        int index = UnityEngine.Random.Range(0, m_audioClips.Length);
        SoundFxManager.PlayWorld(m_audioClips[index], transform.position, false);
        m_carHealthBar.DestroySelf();
        m_raceManager.EndRaceForOneCar(m_racerCar);
        DestroyedEvent.Call(m_racerCar);
      }

      // Smoke starts below 60% of max health. For example, with maxHealth 100 the threshold is 60;
      // at health 30 the emission is 1 - 30/60 = half of the prefab's rate, and at 0 it is the
      // full rate.
      var smokeHealth = Mathf.RoundToInt(maxHealth * 0.6f);
      if (m_smokeParticle == null && health < smokeHealth) {
        m_smokeParticle = Instantiate(m_smokeParticlePrefab, transform);
        // The prefab's authored emission rate is captured once, before any scaling, and serves as
        // the maximum.
        m_smokeMaxRate = m_smokeParticle.emissionRate;
        m_smokeParticle.Play();
      }

      if (m_smokeParticle != null) {
        var emissionRate = m_smokeMaxRate * (1f - (float)health / (float)smokeHealth);
        m_smokeParticle.emissionRate = emissionRate;
      }
    }
  }

  void AddHealth(int value) {
    if (value != 0) {
      // Callers pass negative damage, so this lowers health through SetHealth, which clamps the
      // result at zero.
      SetHealth(health + value);
    }
  }

  bool IsCollisionWithPlayer(Collision collision) {
    // A hit on a child of the player's object also counts, because the immediate parent's tag is
    // checked too.
    if (collision.transform.CompareTag("Player")) return true;
    if (collision.transform.parent)
      return collision.transform.parent.CompareTag("Player");
    return false;
  }

  void AddCollision(Collision collision, float scale = 1f) {
    // Contact with objects tagged Road never damages the car.
    if (collision.gameObject.CompareTag("Road")) {
      return;
    }

    bool isCollisionWithPlayer = IsCollisionWithPlayer(collision);
    if (!isCollisionWithPlayer) {
      if (m_useOnlyPlayerDamage) return;
      // The non-player factor multiplies whichever enter or stay scale was passed in. For example,
      // an enter scale of 1 times a factor of 0.1 turns 20 damage into 2.
      scale *= m_damageScaleNonPlayerContact;
    }

    float damage = collision.relativeVelocity.magnitude * scale;
    // The cast truncates toward zero, so a hit worth 0.9 deals nothing and AddHealth skips it.
    AddHealth((int)(-damage));
  }

  void OnCollisionEnter(Collision collision) {
    if (!destroyed) {
      AddCollision(collision, m_damageScaleEnter);
      AddSteerNoise(collision);
    }
  }

  void AddSteerNoise(Collision collision) {
    if (collision.gameObject.CompareTag("Player")) {
      float velocity = collision.relativeVelocity.magnitude;
      float steerNoiseMinVelocity = m_steerNoiseParams.minVelocity;
      if (velocity > steerNoiseMinVelocity) {
        float steerNoiseMaxVelocity = m_steerNoiseParams.maxVelocity;
        // InverseLerp clamps to 0..1. For example, with min 5, max 25 and a velocity of 15, the
        // factor is 0.5, giving half of each maximum duration, strength and roughness.
        float steerNoiseFactor = Mathf.InverseLerp(steerNoiseMinVelocity, steerNoiseMaxVelocity, velocity);
        m_baseCar.aiAgent.AddSteerNoise(
          m_steerNoiseParams.durationMax * steerNoiseFactor,
          m_steerNoiseParams.strengthMax * steerNoiseFactor,
          m_steerNoiseParams.roughnessMax * steerNoiseFactor);
      }
    }
  }

  void OnCollisionStay(Collision collision) {
    if (!destroyed && m_rareUpdateIsReady) {
      AddCollision(collision, m_damageScaleStay);
    }
  }
}
