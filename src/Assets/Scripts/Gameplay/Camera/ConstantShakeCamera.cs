/*
 * Jitters the camera each LateUpdate by a small offset in its own right/up plane, drawn from
 * Perlin noise whose coordinates advance at shakeRandomness per second.
 */
using UnityEngine;

public sealed class ConstantShakeCamera : MonoBehaviour
{
    public float shakeStrengthX = 0.05f;
    public float shakeStrengthY = 0.05f;
    public float shakeRandomness = 1f;
    
    private Transform   m_transform;
    private float m_x;
    private float m_y;

    private void Awake()
    {
        m_transform = GetComponent<Transform>();
        // Random start points keep separate instances from shaking in step.
        m_x = Random.Range(0f, 100f);
        m_y = Random.Range(0f, 100f);
    }

    private void LateUpdate()
    {
        float delta = Time.deltaTime;
        // Frames with zero delta, such as while paused, are skipped, so the noise does not
        // advance.
        if (delta == 0.0f)
            return;

        m_x += shakeRandomness * delta;
        m_y += shakeRandomness * delta;

        // Swapping the coordinates gives the two axes different noise, and subtracting 0.5 centres
        // it, so a strength of 0.05 moves roughly ±0.025.
        float rY = (Mathf.PerlinNoise(m_x, m_y) - 0.5f) * shakeStrengthY;
        float rX = (Mathf.PerlinNoise(m_y, m_x) - 0.5f) * shakeStrengthX;

        m_transform.position += m_transform.rotation * new Vector3(rX, rY, 0f);
    }
}
