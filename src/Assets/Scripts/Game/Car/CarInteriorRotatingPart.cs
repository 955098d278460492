/*
 * Rotates an interior part (steering wheel, speed needle or rev needle) away from its authored
 * rest rotation each frame, using state read from the parent PlayerCar. Awake caches the rest pose
 * and the reciprocal of maxValue, and disables the component when there is no PlayerCar parent.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Car/CarInteriorRotatingPart")]
public class CarInteriorRotatingPart : MonoBehaviour {
  public enum RotatingPart {
    DrivingWheel,
    SpeedArrow,
    TahoArrow
  };

  public RotatingPart part;
  public float maxAngle;
  public float maxValue;
  public Vector3 axis;

  PlayerCar m_car;
  Transform m_cachedTransform;
  Quaternion m_baseRotation;

  private PelvaLix.Car pelvaLix {
    get { return m_car.baseCar.pelvaLix; }
  }

  private float m_invMaxValue;

  void Awake() {
    m_cachedTransform = transform;
    m_baseRotation = m_cachedTransform.localRotation;

    m_car = GetComponentInParent<PlayerCar>();
    if (!m_car) {
      enabled = false;
      return;
    }

    // Near-zero maxValue leaves the reciprocal at 0, so a needle then stays at angle 0.
    if (Mathf.Abs(maxValue) > 0.0001f) {
      m_invMaxValue = 1f / maxValue;
    }
  }

  void Update() {
    var angle = 0f;
    switch (part) {
      case RotatingPart.DrivingWheel:
        // Each unit of steer is 180 degrees in the opposite direction. For example, a steer of 0.5
        // gives -90.
        angle = -m_car.GetSmoothSteer() * 360f * 0.5f;
        break;

      case RotatingPart.SpeedArrow:
        // Speed is normalised by maxValue and clamped. For example, with maxValue 240 and maxAngle
        // 270, a speed of 120 gives 135 degrees, and anything above 240 stays at 270.
        angle = maxAngle * Mathf.Clamp01(pelvaLix.speedKMH * m_invMaxValue);
        break;

      case RotatingPart.TahoArrow:
        angle = maxAngle * Mathf.Clamp01(pelvaLix.rpm * m_invMaxValue);
        break;
    }

    // The angle is applied on top of the rest rotation, so 0 keeps the authored pose.
    m_cachedTransform.localRotation = m_baseRotation * Quaternion.AngleAxis(angle, axis);
  }
}
