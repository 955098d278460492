/*
 * Scales a camera's per-layer cull distances and its far clip plane by a factor taken from the
 * current quality settings. Enabling subscribes to QualityManager and disabling unsubscribes. Each
 * quality change replaces the settings, using a default scale of 1 when the quality entry has
 * none, and then re-applies the scaled values to the camera.
 */
using System;
using UnityEngine;

namespace Rendering
{
    [RequireComponent(typeof(Camera))]
    public class CameraLayerCullDistances : MonoBehaviour
    {
        [SerializeField] private TransparencySortMode m_transparencySortMode;
        [SerializeField] private float[] m_layerCullDistances = new float[32];
        private CameraLayerCullDistancesSettings m_currentSettings = new CameraLayerCullDistancesSettings();
        private Camera m_camera;
        /// <summary>
        /// Read once, on the first Setup, so that each later scale multiplies the original far
        /// plane rather than the last scaled one. For example, an initial value of 1000 with scale
        /// 0.5 gives 500, and a later scale of 2 gives 2000, not 1000.
        /// </summary>
        private float m_intialFarClipPlane;

        private void OnEnable()
        {
            QualityManager.Subscribe(ChangeQuality, true);
        }

        private void OnDisable()
        {
            QualityManager.Unsubscribe(ChangeQuality);
        }

        private void ChangeQuality(QualitySettings qualitySettings)
        {
            m_currentSettings = qualitySettings.cameraLayerCullingSettings ?? new CameraLayerCullDistancesSettings();
            Setup();
        }

        private void Setup()
        {
            if (m_camera == null)
            {
                m_camera = GetComponent<Camera>();
                m_intialFarClipPlane = m_camera.farClipPlane;
            }
            float scale = m_currentSettings.farClipPlaneScale;
            // The serialized array is cloned so the inspector values stay unscaled across repeated
            // quality changes. Entries left at 0 stay 0 after scaling.
            float[] arr = (float[])m_layerCullDistances.Clone();
            for (int i = 0; i < arr.Length; ++i)
                arr[i] *= scale;
            m_camera.layerCullDistances = arr;
            m_camera.farClipPlane = m_intialFarClipPlane * scale;
            m_camera.transparencySortMode = m_transparencySortMode;
        }
    }

    [Serializable]
    public class CameraLayerCullDistancesSettings
    {
        public float farClipPlaneScale = 1f;
    }
}
