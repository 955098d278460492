// Stand-in for Cinemachine: a virtual camera that runs its pipeline stages each frame (its post-stage hooks may change
// the camera state) and places itself from the result; the brain places its camera where the live virtual camera is
// (the first active one); the Timeline track and shot are plain holders.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
        public float NearClipPlane;
    }

    public struct CameraState
    {
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public LensSettings Lens;
    }

    public static class CinemachineCore
    {
        public enum Stage { Body, Aim, Noise, Finalize }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        protected virtual void LateUpdate()
        {
            // Picks the first enabled virtual camera in enable order and copies only its pose,
            // whereas Cinemachine's brain chooses by priority, blends between cameras and applies
            // the lens.
            foreach (CinemachineVirtualCameraBase vcam in CinemachineVirtualCameraBase.s_active)
            {
                if (!vcam.isActiveAndEnabled) continue;
                transform.SetPositionAndRotation(vcam.transform.position, vcam.transform.rotation);
                return;
            }
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public delegate void OnPostPipelineStageDelegate(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState newState, float deltaTime);

        internal static readonly System.Collections.Generic.List<CinemachineVirtualCameraBase> s_active = new System.Collections.Generic.List<CinemachineVirtualCameraBase>();

        private OnPostPipelineStageDelegate m_postPipelineStages;

        protected virtual void OnEnable() { s_active.Add(this); }
        protected virtual void OnDisable() { s_active.Remove(this); }

        public Transform LookAt { get; set; }
        public Transform Follow { get; set; }

        public void AddPostPipelineStageHook(OnPostPipelineStageDelegate hook) { m_postPipelineStages += hook; }
        public void RemovePostPipelineStageHook(OnPostPipelineStageDelegate hook) { m_postPipelineStages -= hook; }

        protected virtual void LateUpdate()
        {
            var state = new CameraState { RawPosition = transform.position, RawOrientation = transform.rotation, Lens = new LensSettings { FieldOfView = 60f, NearClipPlane = 0.3f } };
            if (Follow != null) state.RawPosition = Follow.position;
            if (LookAt != null && LookAt.position != state.RawPosition) state.RawOrientation = Quaternion.LookRotation(LookAt.position - state.RawPosition);
            // Hooks run only for Body and Aim here, on a fixed 60 degree lens, whereas Cinemachine
            // also calls them for Noise and Finalize and uses the camera's own lens.
            foreach (CinemachineCore.Stage stage in new[] { CinemachineCore.Stage.Body, CinemachineCore.Stage.Aim })
                m_postPipelineStages?.Invoke(this, stage, ref state, Time.deltaTime);
            transform.SetPositionAndRotation(state.RawPosition, state.RawOrientation);
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
    }
}

namespace Cinemachine.Timeline
{
    public class CinemachineTrack : UnityEngine.Timeline.TrackAsset
    {
    }

    public class CinemachineShot : UnityEngine.Playables.PlayableAsset
    {
        public ExposedReference<CinemachineVirtualCameraBase> VirtualCamera;
    }
}
