/*
 * Rotates its object by -100 degrees per second around z, capping each frame's step at 0.1 s, so a
 * long frame turns at most 10 degrees.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
    Transform m_transform;


    public void Start()
    {
        m_transform = transform;
    }

    public void Update()
    {
        var e = m_transform.rotation.eulerAngles;

        var dt = Mathf.Min(Time.deltaTime, 0.1f);

        e.z += dt * -100f;

        m_transform.rotation = Quaternion.Euler(e);
    }
}
