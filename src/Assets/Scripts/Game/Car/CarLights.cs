/*
 * Switches a car's flare lights and positions its projected headlight patch. At Start it sorts
 * child Flares into headlight, taillight, brakelight and reverselight groups by name and turns
 * every flare off. Brake and reverse lights then follow the car's wheel-update event. Headlights
 * and tail lights are switched on only at Start, when the environment is in night mode. The
 * projection child is repositioned after each BaseCar update. Each SetActive method keeps the last
 * state, so repeating a value does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarLights : MonoBehaviour {
  Flare[] m_headlights;
  Flare[] m_taillights;
  Flare[] m_brakelights;
  Flare[] m_reverselights;
  GameObject m_headlightsProjection;

  bool m_headlightsEnabled;
  bool m_headlightsProjectionEnabled;
  bool m_taillightsEnabled;
  bool m_brakelightsEnabled;
  bool m_reverselightsEnabled;

  PelvaLix.Car m_car;
  BaseCar m_baseCar;

  Transform m_transform;
  Transform m_headlightsProjectionTransform;
  Vector3 m_headlightsProjectionLocalOffset;
  Vector3 m_headlightsProjectionDirection;

  void Start() {
    var hList = new List<Flare>(2);
    var tList = new List<Flare>(2);
    var bList = new List<Flare>(2);
    var rList = new List<Flare>(2);

    Flare[] flares = GetComponentsInChildren<Flare>();
    foreach (var flare in flares) {
      // Matching is by substring and the first match wins, so a flare whose name contains several
      // keywords lands in the earliest group checked. Unmatched flares are still turned off.
      if (flare.name.Contains("headlight")) {
        hList.Add(flare);
      } else if (flare.name.Contains("taillight")) {
        tList.Add(flare);
      } else if (flare.name.Contains("brakelight")) {
        bList.Add(flare);
      } else if (flare.name.Contains("reverselight")) {
        rList.Add(flare);
      }
      flare.enabled = false;
    }

    m_headlights = hList.ToArray();
    m_taillights = tList.ToArray();
    m_brakelights = bList.ToArray();
    m_reverselights = rList.ToArray();

    m_car = GetComponentInParent<PelvaLix.Car>();
    // Disabling here also skips every subscription. OnDestroy still removes the wheel handler from
    // m_car, and removing a handler that was never added is a no-op for C# events.
    if ((m_car == null) ||
      ((m_headlights.Length == 0) && (m_taillights.Length == 0) && (m_brakelights.Length == 0) && (m_reverselights.Length == 0))) {
      enabled = false;
      return;
    }

    m_car.OnUpdateWheelsEvent += OnFlaresUpdateHandler;

    m_baseCar = GetComponentInParent<BaseCar>();
    if (m_baseCar != null) {
      m_transform = transform;

      m_headlightsProjectionTransform = m_transform.Find("headlight_projection");
      if (m_headlightsProjectionTransform != null) {
        m_headlightsProjection = m_headlightsProjectionTransform.gameObject;
        m_headlightsProjection.SetActive(false);

        m_headlightsProjectionDirection = -Vector3.up;
        // Local offset from the projection to the car origin, plus 10 units along local down.
        // Negated in OnProjectionUpdateHandler, it puts the ray start 10 units above the
        // projection's authored spot in the car's frame.
        m_headlightsProjectionLocalOffset = m_transform.worldToLocalMatrix.MultiplyVector(
          m_transform.position - m_headlightsProjectionTransform.position) +
            m_headlightsProjectionDirection * 10;

        // The projection handler is subscribed only when both a BaseCar and the
        // headlight_projection child exist, which matches the condition OnDestroy checks before
        // unsubscribing.
        m_baseCar.PostUpdateEvent += OnProjectionUpdateHandler;
      }
    }

    if ((Environment.instance != null) && Environment.instance.NightCarLightsMode) {
      SetActiveHeadlights(true);
      SetActiveHeadlightsProjection(!Environment.instance.DisableProjectedCarLights);
      SetActiveTaillights(true);
    }
  }

  void OnDestroy() {
    if (m_car != null) {
      m_car.OnUpdateWheelsEvent -= OnFlaresUpdateHandler;
    }
    if ((m_baseCar != null) && (m_headlightsProjectionTransform != null)) {
      m_baseCar.PostUpdateEvent -= OnProjectionUpdateHandler;
    }
  }

  void SetActiveHeadlights(bool active) {
    if (m_headlightsEnabled == active) return;

    int N = m_headlights.Length;
    for (int i = 0; i < N; ++i) {
      var l = m_headlights[i];
      l.enabled = active;
    }
    m_headlightsEnabled = active;
  }

  void SetActiveHeadlightsProjection(bool active) {
    if (m_headlightsProjectionEnabled == active) return;

    if (m_headlightsProjection != null) m_headlightsProjection.SetActive(active);
    m_headlightsProjectionEnabled = active;
  }

  void SetActiveTaillights(bool active) {
    if (m_taillightsEnabled == active) return;

    int N = m_taillights.Length;
    for (int i = 0; i < N; ++i) {
      var l = m_taillights[i];
      l.enabled = active;
    }
    m_taillightsEnabled = active;
  }

  void SetActiveBrakelights(bool active) {
    if (m_brakelightsEnabled == active) return;

    int N = m_brakelights.Length;
    for (int i = 0; i < N; ++i) {
      var l = m_brakelights[i];
      l.enabled = active;
    }
    m_brakelightsEnabled = active;
  }

  void SetActiveReverselights(bool active) {
    if (m_reverselightsEnabled == active) return;

    int N = m_reverselights.Length;
    for (int i = 0; i < N; ++i) {
      var l = m_reverselights[i];
      l.enabled = active;
    }
    m_reverselightsEnabled = active;
  }

  void OnFlaresUpdateHandler(PelvaLix.Car car) {
    // Brake input of 0.05 or less counts as released. Reverse lights come on only in gear -1.
    SetActiveBrakelights(car.brake > 0.05f);
    SetActiveReverselights(car.gear == -1);
  }

  void OnProjectionUpdateHandler() {
    var w = m_baseCar.positionOnTrack;
    var basisNormal = w.basisNormal;
    var basisOrigin = w.basisOrigin;

    var from = m_baseCar.state.position + m_transform.TransformVector(-m_headlightsProjectionLocalOffset);
    var dir = m_transform.TransformDirection(m_headlightsProjectionDirection);

    // Default placement is the track basis origin, facing into the surface with the car's forward
    // as up. It is overridden when the raycast reports a hit.
    m_headlightsProjectionTransform.position = basisOrigin;
    m_headlightsProjectionTransform.rotation = Quaternion.LookRotation(-basisNormal, m_transform.forward);

    float distance = 0;
    // FastRaycast receives the track basis normal and origin along with the ray. On a hit, the
    // patch moves to the point that distance along the ray.
    if (Optimizations.FastRaycast(basisNormal, basisOrigin, from, dir, out distance)) {
      m_headlightsProjectionTransform.position = from + dir * distance;
    }
  }
}
