/*
 * Before each camera renders, multiplies its GPU-adjusted projection matrix by its world-to-camera
 * matrix. The four rows of the result are published as global shader vectors _Global_MatrixVP0 to
 * _Global_MatrixVP3. Start caches the property IDs, enables the GLOBAL_MATRIX_VP_ON keyword and
 * subscribes. OnDestroy disables the keyword and unsubscribes.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CameraMatrixManager : MonoBehaviour
{
    private const string PropertyName = "_Global_MatrixVP";
    private int m_propertyID0 = 0;
    private int m_propertyID1 = 0;
    private int m_propertyID2 = 0;
    private int m_propertyID3 = 0;

    private void Start()
    {
        m_propertyID0 = Shader.PropertyToID(PropertyName + 0);
        m_propertyID1 = Shader.PropertyToID(PropertyName + 1);
        m_propertyID2 = Shader.PropertyToID(PropertyName + 2);
        m_propertyID3 = Shader.PropertyToID(PropertyName + 3);
        Shader.EnableKeyword("GLOBAL_MATRIX_VP_ON");
        Camera.onPreRender += OnCameraPreRender;
    }

    private void OnDestroy()
    {
        Shader.DisableKeyword("GLOBAL_MATRIX_VP_ON");
        Camera.onPreRender -= OnCameraPreRender;
    }

    private void OnCameraPreRender(Camera cam)
    {
        Matrix4x4 worldToCamera = cam.worldToCameraMatrix;
        // The second argument is true when the camera renders into a texture, so
        // GetGPUProjectionMatrix can apply the platform's render-texture convention.
        Matrix4x4 projection = GL.GetGPUProjectionMatrix(cam.projectionMatrix, cam.targetTexture ? true : false);
        Matrix4x4 worldToClip = projection * worldToCamera;
        Shader.SetGlobalVector(m_propertyID0, worldToClip.GetRow(0));
        Shader.SetGlobalVector(m_propertyID1, worldToClip.GetRow(1));
        Shader.SetGlobalVector(m_propertyID2, worldToClip.GetRow(2));
        Shader.SetGlobalVector(m_propertyID3, worldToClip.GetRow(3));
    }
}
