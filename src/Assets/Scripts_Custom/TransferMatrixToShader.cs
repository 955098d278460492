/*
 * Before each render of this object, even in edit mode, copies the local-to-world matrix of every
 * listed transform into the shader array _Object2WorldMatrices through a property block.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
[DisallowMultipleComponent]
public class TransferMatrixToShader : MonoBehaviour
{
    [SerializeField]
    private Transform[] m_transforms;

    private Renderer m_renderer;
    private MaterialPropertyBlock m_materialPropertyBlock;
    private int m_propertyID;
    private Matrix4x4[] m_matrices;

    private void OnEnable()
    {
        m_renderer = GetComponent<Renderer>();
        m_materialPropertyBlock = new MaterialPropertyBlock();
        m_propertyID = Shader.PropertyToID("_Object2WorldMatrices");
        // Sized once here from the transform list and reused every frame, so no array is allocated
        // per render.
        m_matrices = new Matrix4x4[m_transforms.Length];
    }

    private void OnWillRenderObject()
    {
        // Reading the existing block first keeps any other per-renderer properties already set on
        // it.
        m_renderer.GetPropertyBlock(m_materialPropertyBlock);
        for (int i = 0, iMax = m_transforms.Length; i < iMax; i++)
        {
            m_matrices[i] = m_transforms[i].localToWorldMatrix;
        }
        m_materialPropertyBlock.SetMatrixArray(m_propertyID, m_matrices);
        m_renderer.SetPropertyBlock(m_materialPropertyBlock);
    }
}
