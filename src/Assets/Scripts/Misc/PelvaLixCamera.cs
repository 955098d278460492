/*
 * Lets race-camera code drive a Cinemachine virtual camera by implementing the proxy interface and
 * registering a post-pipeline hook on the virtual camera on the same object. After the Aim stage
 * the hook replaces the camera position and rotation with this transform's, and after the Body
 * stage it replaces the lens field of view and near clip plane with the values stored in the proxy
 * properties. Those values are taken from Camera.main each time the component is enabled.
 */
using PelvaLix;
using Cinemachine;
using UnityEngine;

public class PelvaLixCamera : MonoBehaviour, PelvaLix.BaseCamera.ICameraProxy
{
    private Transform m_transform = null;

    public float fieldOfView { get; set; }
    public float nearClipPlane { get; set; }
    public Cinemachine.CinemachineVirtualCameraBase virtualCamera { get; private set; }

    public Transform GetTransform()
    {
        // Caches the transform on first use.
        return m_transform ?? (m_transform = transform);
    }

    void Start()
    {
        OnEnable();
    }

    private void OnEnable()
    {
        virtualCamera = GetComponent<Cinemachine.CinemachineVirtualCameraBase>();
        if (virtualCamera == null)
        {
            Debug.LogError("PelvaLixCamera requires a Cinemachine Virtual Camera component.");
            // Without a virtual camera the component disables itself.
            enabled = false;
        }
        else
        {
            virtualCamera.AddPostPipelineStageHook(PostPipelineStageCallback);
            enabled = true;
        }

        Camera camera = Camera.main;
        if (camera != null)
        {
            fieldOfView    = camera.fieldOfView;
            nearClipPlane  = camera.nearClipPlane;
        }
    }

    void OnDestroy()
    {
        if (virtualCamera != null)
            virtualCamera.RemovePostPipelineStageHook(PostPipelineStageCallback);
    }

    void PostPipelineStageCallback(
        CinemachineVirtualCameraBase vcam,
        CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
    {
        // The overrides apply only while this component is enabled, so disabling it hands control
        // back to Cinemachine's own result.
        if (enabled)
        {
            if (stage == CinemachineCore.Stage.Aim)
            {
                state.RawPosition    = GetTransform().position;
                state.RawOrientation = GetTransform().rotation;
            }
            else if (stage == CinemachineCore.Stage.Body)
            {
                LensSettings lens = state.Lens;
                lens.NearClipPlane = nearClipPlane;
                lens.FieldOfView   = fieldOfView;
                state.Lens         = lens;
            }
        }
    }
}
