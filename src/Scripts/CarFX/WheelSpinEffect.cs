/*
 * Swaps a wheel's spoke mesh for a cap disc that shows a spin effect as the wheel turns faster.
 * Each update reads the wheel's angular speed from the parent wheel accessor, scales it into a
 * value w, and turns the spoke and cap renderers on or off by comparing w with fixed thresholds.
 * It then sends two texture scale/offset vectors, a blend factor and a cap alpha to the cap's
 * material through a MaterialSetter. OnEnableHandler must find the accessor and build the setter
 * before updates run. Disabling drops the setter and shows the spokes only.
 */
using PelvaLix;
using UnityEngine;

[AddComponentMenu("Car/WheelSpinEffect")]
public class WheelSpinEffect : PELVALIXBaseScript
{
    /// <summary>
    /// Each vector has scale 0.5 and offsets of 0 or 0.5, so each selects one quarter of the cap
    /// texture. Neighbouring speed bands pass overlapping pairs of these vectors as the two texture
    /// transforms.
    /// </summary>
    private static readonly Vector4 m_texST0 = new Vector4(0.5f, 0.5f, 0, 0.5f);
    private static readonly Vector4 m_texST1 = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
    private static readonly Vector4 m_texST2 = new Vector4(0.5f, 0.5f, 0f, 0f);
    private static readonly Vector4 m_texST3 = new Vector4(0.5f, 0.5f, 0.5f, 0f);

    /// <summary>
    /// Band limits on w. Each m_inv value is the reciprocal of one band's width, so (w - start) *
    /// inv rises from 0 to 1 across that band. For example, w = 30 falls in p1..p2, giving (30 -
    /// 25) / 10 = 0.5.
    /// </summary>
    private static readonly float m_p0 = 10.0f;
    private static readonly float m_p1 = 25.0f;
    private static readonly float m_p2 = 35.0f;
    private static readonly float m_p3 = 80.0f;
    private static readonly float m_p4 = 150.0f;
    private static readonly float m_inv0 = 1.0f / (m_p1 - m_p0);
    private static readonly float m_inv1 = 1.0f / (m_p2 - m_p1);
    private static readonly float m_inv2 = 1.0f / (m_p3 - m_p2);
    private static readonly float m_inv3 = 1.0f / (m_p4 - m_p3);

    [SerializeField] MeshRenderer m_diskSpokes;
    [SerializeField] MeshRenderer m_diskCap;

    private PELVALIXWheelAccessor m_wheelAccessor;
    private MaterialSetter m_materialSetter;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, which fills both
    /// renderer fields from children with these names.
    /// </summary>
    void Reset()
    {
        m_diskSpokes = FindMeshRendererWithName("DiskSpokes");
        m_diskCap = FindMeshRendererWithName("DiskCap");
    }

    private MeshRenderer FindMeshRendererWithName(string name)
    {
        var gameObject = this.gameObject.FindChildWithName(name);
        // Returns null when no child with that name exists.
        return gameObject ? gameObject.GetComponent<MeshRenderer>() : null;
    }

    protected override bool OnEnableHandler()
    {
        if (!m_wheelAccessor)
        {
            m_wheelAccessor = GetComponentInParent<PELVALIXWheelAccessor>();
            // Without a wheel accessor there is no speed to read, so enabling reports failure.
            if (!m_wheelAccessor)
                return false;
        }

        ResetMeshRenderers();

        // Indices 0 to 3 in the Set calls in UpdateHandler refer to these property names in this
        // order. m_diskCap must be assigned before this line runs.
        m_materialSetter = new MaterialSetter(m_diskCap.gameObject, new string[]
        {
                "_WheelST1",
                "_WheelST2",
                "_WheelFactor",
                "_CapAlpha",
        }, false);

        return true;
    }

    protected override void OnDisableHandler()
    {
        m_materialSetter = null;

        ResetMeshRenderers();
    }

    private void ResetMeshRenderers()
    {
        if (m_diskSpokes)
            m_diskSpokes.enabled = true;

        if (m_diskCap)
            m_diskCap.enabled = false;
    }

    protected override void UpdateHandler(float dt)
    {
        var wheelAccessor = m_wheelAccessor;
        // For example, wheel.w = 10 gives 10 * 0.033 * 57.3 ≈ 18.9. That value lies between p0 and
        // p1, so both meshes are visible and the cap alpha is (18.9 - 10) / 15 ≈ 0.59.
        float w = Mathf.Abs(wheelAccessor.wheel.w) * 0.033f * Mathf.Rad2Deg;

        // From p0 to p1 the spokes and the cap are both visible while the cap fades in.
        bool show1 = w < m_p1;
        bool show2 = w > m_p0;

        m_diskSpokes.enabled = show1;
        m_diskCap.enabled = show2;

        if (show2)
        {
            float factor = 1.0f;
            if (w < m_p1) // p0...p1
            {
                factor = (w - m_p0) * m_inv0;
                m_materialSetter.SetVector(0, m_texST0);
                m_materialSetter.SetVector(1, m_texST1);
                m_materialSetter.SetFloat(2, 0f);
                m_materialSetter.SetFloat(3, factor);
            }
            else if (w < m_p2) // p1...p2
            {
                factor = (w - m_p1) * m_inv1;
                m_materialSetter.SetVector(0, m_texST0);
                m_materialSetter.SetVector(1, m_texST1);
                m_materialSetter.SetFloat(2, factor);
                m_materialSetter.SetFloat(3, 1f);
            }
            else if (w < m_p3) // p2...p3
            {
                factor = (w - m_p2) * m_inv2;
                m_materialSetter.SetVector(0, m_texST1);
                m_materialSetter.SetVector(1, m_texST2);
                m_materialSetter.SetFloat(2, factor);
                m_materialSetter.SetFloat(3, 1f);
            }
            else // p3...p4
            {
                // At p4 and above, factor keeps its starting value of 1.
                if (w < m_p4) factor = (w - m_p3) * m_inv3;
                m_materialSetter.SetVector(0, m_texST2);
                m_materialSetter.SetVector(1, m_texST3);
                m_materialSetter.SetFloat(2, factor);
                m_materialSetter.SetFloat(3, 1f);
            }
        }
    }
}
