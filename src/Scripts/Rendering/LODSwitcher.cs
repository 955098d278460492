/*
 * Swaps a renderer's mesh and shader for LOD versions when the main camera is farther than
 * m_distance, and swaps them back when it comes closer. Squared distances are compared each
 * LateUpdate, and the mesh and shader are reassigned only when the state flips.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent (typeof (MeshRenderer), typeof (MeshFilter))]
public class LODSwitcher : MonoBehaviour
{
    [SerializeField] private Mesh m_lodMesh;
    [SerializeField] private Shader m_lodShader;
    [SerializeField] private float m_distance;
    private float m_sqrDistance;
    private Transform m_transform;
    private Transform m_cameraTransform;
    private MeshFilter m_meshFilter;
    private Mesh m_mesh;
    private Material m_material;
    private Shader m_shader;
    private bool m_usingLOD;

    private void Start()
    {
        // Squaring once avoids a square root each frame. For example, a distance of 50 becomes
        // 2500.
        m_sqrDistance = m_distance * m_distance;
        m_transform = transform;
        m_cameraTransform = Camera.main.transform;
        m_meshFilter = GetComponent<MeshFilter>();
        m_mesh = m_meshFilter.sharedMesh;
        // Renderer.material returns a per-renderer material instance, so the shader swap affects
        // only this object.
        m_material = GetComponent<MeshRenderer>().material;
        m_shader = m_material.shader;
    }

    private void LateUpdate()
    {
        // Skips frames until Start has cached the references.
        if (m_transform == null) return;
        bool useLod = (m_transform.position - m_cameraTransform.position).sqrMagnitude > m_sqrDistance;
        if (useLod && !m_usingLOD)
        {
            m_meshFilter.sharedMesh = m_lodMesh;
            m_material.shader = m_lodShader;
            m_usingLOD = true;
        }
        else if (!useLod && m_usingLOD)
        {
            m_meshFilter.sharedMesh = m_mesh;
            m_material.shader = m_shader;
            m_usingLOD = false;
        }
    }
}
