/*
 * Keeps a light quad lying on whatever surface a ray finds along this object's local down axis,
 * either once at start or every frame.
 */
using UnityEngine;

public class ProjectingLightQuad : MonoBehaviour
{
    [SerializeField]
    private Transform m_lightQuadTransform;
    [SerializeField]
    private LayerMask m_raycastMask;
    [SerializeField]
    private float m_raycastMaxDistance;
    [SerializeField]
    private bool m_projectOnlyOnStart;

    private Transform m_transform;
    private Vector3 m_offset;
    private Vector3 m_direction;

    private void Project()
    {
        Vector3 rayOrigin = m_transform.position - m_transform.localToWorldMatrix.MultiplyVector(m_offset);
        Vector3 rayDirection = m_transform.localToWorldMatrix.MultiplyVector(m_direction);
        RaycastHit hit;
        if (Physics.Raycast(rayOrigin, rayDirection, out hit, m_raycastMaxDistance, m_raycastMask.value))
        {
            m_lightQuadTransform.position = hit.point;
            m_lightQuadTransform.rotation = Quaternion.LookRotation(-hit.normal, m_transform.forward);
        }
    }

    private void Start()
    {
        if (m_lightQuadTransform == null)
        {
            enabled = false;
            Trace.LogError("No light-quad", this);
            return;
        }

        m_transform = transform;
        m_direction = -Vector3.up;
        // Stored in local space so it turns with the object; Project subtracts it back, which puts
        // the ray origin 10 units above the quad's starting point. For example, a quad 2 units
        // below the object gives an origin 8 units above the object.
        m_offset = m_transform.worldToLocalMatrix.MultiplyVector(m_transform.position - m_lightQuadTransform.position)
            + m_direction * 10.0f;

        Project();

        if (m_projectOnlyOnStart)
        {
            enabled = false;
        }
    }

    private void Update()
    {
        Project();
    }
}
