/*
 * Each frame the target roll comes from the accelerometer and is eased into a rotation about the
 * object's local Z axis.
 */
using UnityEngine;

// Держит горизонт ровным: поворачивает объект против крена устройства
public class TiltHorizon : MonoBehaviour
{
    [SerializeField]
    private float m_maxAngle = 30f;
    [SerializeField]
    private float m_smoothing = 5f;

    private Quaternion m_initialRotation;
    private float m_currentAngle;

    private void Awake()
    {
        m_initialRotation = transform.localRotation;
    }

    private void OnDisable()
    {
        m_currentAngle = 0f;
        transform.localRotation = m_initialRotation;
    }

    private void Update()
    {
        Vector3 acceleration = Input.acceleration;
        float targetAngle = 0f;
        // Readings shorter than 0.1 in length are treated as no data, which sets the target angle
        // to zero.
        if (acceleration.sqrMagnitude > 0.01f)
        {
            // Example: acceleration (0.5, -0.866) gives atan2(0.5, 0.866) = 30 degrees, then it is
            // clamped to plus or minus m_maxAngle.
            targetAngle = Mathf.Clamp(Mathf.Atan2(acceleration.x, -acceleration.y) * Mathf.Rad2Deg, -m_maxAngle, m_maxAngle);
        }

        // With smoothing 5 and a 0.02 s frame the angle moves 10% of the way; the clamp keeps long
        // frames from overshooting.
        m_currentAngle = Mathf.LerpAngle(m_currentAngle, -targetAngle, Mathf.Clamp01(m_smoothing * Time.deltaTime));
        transform.localRotation = m_initialRotation * Quaternion.Euler(0f, 0f, m_currentAngle);
    }
}
