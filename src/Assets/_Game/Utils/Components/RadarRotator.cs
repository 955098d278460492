/*
 * Tilts the object around z in proportion to its local x: x divided by half the screen width,
 * times maxAngle. Example: with a width of 1080, x 270 gives 15 degrees.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RadarRotator : MonoBehaviour
{
    public int maxAngle = 30;
    private float m_divider;
    private Transform m_transform;
    private Vector3 m_newRotation;

    private void Awake()
    {
        m_divider = Screen.width / 2f;
        m_transform = transform;
    }

    private void LateUpdate()
    {
        m_newRotation = m_transform.rotation.eulerAngles;

        m_newRotation.z = m_transform.localPosition.x / m_divider * maxAngle;

        m_transform.rotation = Quaternion.Euler(m_newRotation);
    }
}
