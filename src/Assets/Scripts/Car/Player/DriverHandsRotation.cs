/*
 * Drives the driver's hands from the player car's smoothed steer by scrubbing one animator state
 * to a chosen point instead of playing it over time.
 */
using UnityEngine;

public class DriverHandsRotation : MonoBehaviour
{
    private PlayerCar m_car;
    private Animator m_animator;
    private int m_stateHash;

    private void Awake()
    {
        m_car = GetComponentInParent<PlayerCar>();
        m_animator = GetComponent<Animator>();
        m_stateHash = Animator.StringToHash("Rotate360");
    }

    private void OnTransformParentChanged()
    {
        // Looks the car up again after reparenting. With no PlayerCar above, Update does nothing.
        m_car = GetComponentInParent<PlayerCar>();
    }

    void Update()
    {
        if (m_car)
        {
            // A steer of 1 gives normalized time 0, a steer of 0 gives 0.5, and a steer of -1
            // gives 1.
            float steer = (-m_car.GetSmoothSteer() + 1.0f) * 0.5f;
            m_animator.Play(m_stateHash, -1, steer);
        }
    }
}
