/*
 * Draws a sky mesh through a command buffer that runs after opaque forward rendering. It is used
 * only for cameras that clear to skybox while no skybox material is set in render settings. Before
 * each camera renders, the buffer is detached and then reattached if that camera still qualifies.
 * The camera is also remembered, so OnDisable can detach the buffer from every camera seen.
 * Setting the mesh or material through the properties rebuilds the buffer contents.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode, DisallowMultipleComponent]
public class Sky : MonoBehaviour
{
    [SerializeField] private Mesh m_skyMesh;
    [SerializeField] private Material m_skyMaterial;
    private CommandBuffer m_commandBuffer;
    private System.Collections.Generic.List<Camera> m_cams = new System.Collections.Generic.List<Camera>();
    private const CameraEvent CameraEvent = UnityEngine.Rendering.CameraEvent.AfterForwardOpaque;
    private const string CommandBufferName = "Sky";

    public Mesh SkyMesh { get { return m_skyMesh; } set { m_skyMesh = value; UpdateCommandBuffer(); } }
    public Material SkyMaterial { get { return m_skyMaterial; } set { m_skyMaterial = value; UpdateCommandBuffer(); } }

    private void UpdateCommandBuffer()
    {
        if(m_commandBuffer == null)
        {
            m_commandBuffer = new CommandBuffer() { name = CommandBufferName };
        }
        // The buffer object is reused, so cameras that already hold it pick up the new contents.
        // It stays empty when the mesh or material is missing.
        m_commandBuffer.Clear();
        if(m_skyMaterial != null && m_skyMesh != null)
        {
            m_commandBuffer.DrawMesh(m_skyMesh, Matrix4x4.identity, m_skyMaterial, 0, 0);
        }
    }

    private void CheckCameraOnPreRender(Camera cam)
    {
        if (m_commandBuffer == null) return;
        // Removing first keeps the buffer from being attached twice to the same camera across
        // frames.
        cam.RemoveCommandBuffer(CameraEvent, m_commandBuffer);
        if (cam.clearFlags == CameraClearFlags.Skybox && RenderSettings.skybox == null)
            cam.AddCommandBuffer(CameraEvent, m_commandBuffer);
        if(!m_cams.Contains(cam)) m_cams.Add(cam);
    }

    private bool ContainsCommandBuffer(Camera cam, CameraEvent cameraEvent)
    {
        CommandBuffer[] commandBuffers = cam.GetCommandBuffers(cameraEvent);
        for (int i = 0; i < commandBuffers.Length; i++)
            if (commandBuffers[i].name == CommandBufferName) return true;
        return false;
    }

    private void OnEnable()
    {
        // A second Sky logs an error and returns without hooking into camera rendering.
        if(FindObjectsOfType<Sky>().Length > 1) { Trace.LogError(this + ": Scene could have only one Sky-component!"); return; }
        Camera.onPreRender += CheckCameraOnPreRender;
        UpdateCommandBuffer();
    }

    private void OnDisable()
    {
        for (var i = 0; i < m_cams.Count; i++)
        {
            var cam = m_cams[i];
            if (cam != null && ContainsCommandBuffer(cam, CameraEvent))
                cam.RemoveCommandBuffer(CameraEvent, m_commandBuffer);
        }
        m_cams.Clear();
        Camera.onPreRender -= CheckCameraOnPreRender;
    }
}
