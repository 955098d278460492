/*
 * Samples the sky image at the sun's screen position into a 1x1 texture before each scene camera
 * render, and gives that texture and the viewport position to the sibling SunProFlareRender.
 * Quality changes choose Setup or Release, and both check m_isInited, so repeated calls in one
 * direction do nothing.
 */
using System;
using ProFlares;
using UnityEngine;

namespace Rendering
{
    [Serializable]
    public class SunLensFlareSettings
    {
        public bool enabled = true;
    }

    [RequireComponent(typeof(SunProFlareRender))]
    public class SunLensFlare : MonoBehaviour
    {
        private SunLensFlareSettings m_currentSettings;
        private bool m_isInited;

        private Transform m_sunTransform;
        private SunProFlareRender m_sunProFlareRender;
        private Material m_onePixelMat;
        private RenderTexture m_onePixelRT;

        private void OnEnable()
        {
            QualityManager.Subscribe(ChangeQuality, invokeImmediately: true);
        }

        private void OnDisable()
        {
            QualityManager.Unsubscribe(ChangeQuality);
            Release();
        }

        private void ChangeQuality(QualitySettings qualitySettings)
        {
            // Profiles without sun flare settings fall back to a default instance, whose enabled
            // is true.
            m_currentSettings = qualitySettings.sunLensFlare != null ? qualitySettings.sunLensFlare : new SunLensFlareSettings();
            Reset();
        }

        private void Reset()
        {
            if (m_currentSettings.enabled)
            {
                Setup();
            }
            else
            {
                Release();
            }
        }

        private void Setup()
        {
            if (m_isInited)
            {
                return;
            }

            m_sunTransform = GetComponent<Transform>();
            m_onePixelMat = new Material(Shader.Find("Hidden/BlitCopy"));
            m_onePixelRT = new RenderTexture(1, 1, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            m_sunProFlareRender = GetComponent<SunProFlareRender>();
            m_sunProFlareRender.brightnessTexture = m_onePixelRT;

            MainRender.onSceneCameraPreRender += OnSceneCameraPreRender;

            m_sunProFlareRender.Setup();

            m_isInited = true;
        }

        private void Release()
        {
            if (!m_isInited)
            {
                return;
            }

            // Unsubscribing first keeps the pre-render handler away from the material and texture
            // destroyed below.
            MainRender.onSceneCameraPreRender -= OnSceneCameraPreRender;

            Destroy(m_onePixelMat);
            Destroy(m_onePixelRT);
            m_sunProFlareRender.Release();

            m_isInited = false;
        }

        private void OnSceneCameraPreRender()
        {
            var skyImage = MainRender.sceneImage;
            var camera = MainRender.sceneCamera;
            var cameraTransform = MainRender.sceneCameraTransform;
            // Adding the sun's forward vector to the camera position gives a point one unit from
            // the camera, so only the sun's direction matters, not its distance.
            var viewportPos = camera.WorldToViewportPoint(m_sunTransform.forward + cameraTransform.position);

            // Sampling needs that point strictly inside the viewport and with a negative viewport
            // z, which puts it behind the camera.
            if (viewportPos.x > 0 && viewportPos.x < 1
                && viewportPos.y > 0 && viewportPos.y < 1
                && viewportPos.z < 0)
            {
                m_onePixelMat.SetTexture("_MainTex", skyImage);
                // Scale is one texel and offset is the viewport position, so the quad's 0..1
                // coordinates span a single texel at the sun's screen point; a 1920x1080 sky image
                // gives a scale of (1/1920, 1/1080).
                m_onePixelMat.SetVector("_MainTex_ST",
                    new Vector4(skyImage.texelSize.x, skyImage.texelSize.y, viewportPos.x, viewportPos.y));

                // The quad fills the 1x1 target, writing the sampled sky colour into its only
                // pixel.
                RenderTexture.active = m_onePixelRT;
                GL.Clear(false, true, Color.black);
                GL.PushMatrix();
                m_onePixelMat.SetPass(0);
                GL.LoadOrtho();
                GL.Begin(GL.QUADS);
                GL.TexCoord2(0, 0);
                GL.Vertex3(0, 0, 0);
                GL.TexCoord2(0, 1);
                GL.Vertex3(0, 1, 0);
                GL.TexCoord2(1, 1);
                GL.Vertex3(1, 1, 0);
                GL.TexCoord2(1, 0);
                GL.Vertex3(1, 0, 0);
                GL.End();
                GL.PopMatrix();
                RenderTexture.active = null;
            }
            else
            {
                // Otherwise the pixel is cleared to black rather than keeping a stale sample.
                RenderTexture.active = m_onePixelRT;
                GL.Clear(false, true, Color.black);
                RenderTexture.active = null;
            }

            // Set in both branches, even when the sun is off screen.
            m_sunProFlareRender.viewportPositon = viewportPos;
        }
    }
}
