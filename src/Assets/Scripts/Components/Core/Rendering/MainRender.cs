/*
 * Renders the main camera into an offscreen RenderTexture at a quality-scaled resolution and blits
 * that texture full screen with an immediate-mode GL quad. With one camera the blit happens at end
 * of frame. With several cameras it happens just before a later camera culls, so that camera draws
 * over the image. m_mainCameraIsDone is a handshake: the scene camera's post-render sets it, and
 * each Draw clears it, so the image is drawn once per scene render. Update re-checks the mode
 * every frame and rebuilds the texture and subscriptions when the mode changes or the camera loses
 * its target. Pause freezes the last rendered image by disabling the camera.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace Rendering
{
    public class MainRender : MonoBehaviour
    {
        /// <summary>
        /// Chosen by CheckMode: Disabled with no main camera, AtEndOfFrame with exactly one camera,
        /// BetweenCameras with more than one.
        /// </summary>
        private enum InjectMode
        {
            Disabled,
            BetweenCameras,
            AtEndOfFrame
        }

        public static RenderTexture sceneImage { get; private set; }
        public static Camera sceneCamera { get; private set; }
        public static Transform sceneCameraTransform { get; private set; }
        public static event Action onSceneCameraPreCull;
        public static event Action onSceneCameraPreRender;
        public static event Action onSceneCameraPostRender;
        public static bool isPaused { get; private set; }
        /// <summary>
        /// While set, neither the pre-cull path nor the end-of-frame coroutine draws the frozen
        /// image.
        /// </summary>
        private static bool m_dontDrawPausedImage;

        private Material m_material;
        private Mesh m_mesh;
        private InjectMode m_currentMode;
        private bool m_mainCameraIsDone;
        private Coroutine m_callAtEndOfFrameCoroutine;
        private MainRenderSettings m_currentSettings = new MainRenderSettings();

        /// <summary>
        /// Disables automatic rendering, then renders once so sceneImage keeps the last frame for
        /// reuse while paused. It does nothing when no scene camera exists.
        /// </summary>
        public static void Pause(bool dontDrawPausedImage = false)
        {
            if (sceneCamera != null)
            {
                sceneCamera.enabled = false;
                sceneCamera.Render();
                isPaused = true;
                m_dontDrawPausedImage = dontDrawPausedImage;
            }
        }
        public static void Continue()
        {
            if (sceneCamera != null)
            {
                sceneCamera.enabled = true;
                isPaused = false;
                m_dontDrawPausedImage = false;
            }
        }
        /// <summary>
        /// Temporarily retargets the scene camera, renders one frame into rt, then restores
        /// sceneImage as the target. A scene camera must exist.
        /// </summary>
        public static void RenderScreenshot(RenderTexture rt)
        {
            sceneCamera.targetTexture = rt;
            sceneCamera.Render();
            sceneCamera.targetTexture = sceneImage;
        }

        private void OnEnable()
        {
            m_mesh = new Mesh()
            {
                vertices = new Vector3[4]
                {
                    new Vector3(-1f, -1f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(1f, -1f, 0f)
                },
                triangles = new int[6]
                {
                    0, 1, 2, 2, 3, 0
                },
                uv = new Vector2[4]
                {
                    new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f)
                }
            };

            QualityManager.Subscribe(ChangeQuality, true);
            // keepSceneCamera is false, so Setup takes Camera.main as the scene camera.
            Setup(CheckMode(), false);
        }

        private void OnDisable()
        {
            QualityManager.Unsubscribe(ChangeQuality);
            Release();
            Destroy(m_mesh);
        }

        private void Update()
        {
            InjectMode mode = m_currentMode;
            // If the scene camera was destroyed, the pause is dropped so the mode check below can
            // rebuild.
            if (sceneCamera == null)
            {
                isPaused = false;
            }

            // CheckMode is skipped while paused because the disabled scene camera no longer counts
            // in Camera.allCamerasCount, which would change the mode.
            if (!isPaused)
            {
                mode = CheckMode();
                // Also rebuilds when the camera's target texture was cleared, so the camera never
                // renders straight to screen unnoticed.
                if (mode != m_currentMode || (sceneCamera != null && sceneCamera.targetTexture == null))
                {
                    Release();
                    Setup(mode);
                }
            }
            else
            {
                // While paused, the flag is forced on each frame so the frozen image is still
                // drawn every frame.
                m_mainCameraIsDone = true;
            }
        }

        private void ChangeQuality(QualitySettings qualitySettings)
        {
            m_currentSettings = qualitySettings.mainRender ?? new MainRenderSettings();
            // Passing isPaused keeps the paused camera. Because that camera is disabled, it is
            // rendered once by hand to fill the newly created texture.
            Setup(m_currentMode, isPaused);
            if (isPaused && sceneCamera != null && sceneCamera.targetTexture != null)
                sceneCamera.Render();
        }

        private InjectMode CheckMode()
        {
            if (Camera.main == null) return InjectMode.Disabled;
            if (Camera.allCamerasCount == 1) return InjectMode.AtEndOfFrame;
            if (Camera.allCamerasCount > 1) return InjectMode.BetweenCameras;
            return InjectMode.Disabled;
        }

        /// <summary>
        /// Releases first, so event handlers are never subscribed twice and the old texture and
        /// material are destroyed before new ones are made.
        /// </summary>
        private void Setup(InjectMode mode, bool keepSceneCamera = false)
        {
            Release(keepSceneCamera);
            m_currentMode = mode;
            if (m_currentMode == InjectMode.Disabled) return;                                   // if mode is disables then return
            if (m_currentMode == InjectMode.BetweenCameras)
            {
                Camera.onPreCull += OnPreCullEvent;
                Camera.onPreRender += OnPreRenderEvent;
                Camera.onPostRender += OnPostRenderEvent;
            }
            else if (m_currentMode == InjectMode.AtEndOfFrame)
            {
                Camera.onPreCull += OnPreCullEvent;
                Camera.onPreRender += OnPreRenderEvent;
                Camera.onPostRender += OnPostRenderEvent;
                m_callAtEndOfFrameCoroutine = StartCoroutine(CallAtEndOfFrame());
            }

            if (!keepSceneCamera)
            {
                sceneCamera = Camera.main;    // set scene camera
                sceneCameraTransform = sceneCamera.transform;
            }
            // resolutionScale is a percentage with integer truncation. For example, 1920x1080 at
            // 75 gives 1440x810.
            int pixelWidth = (sceneCamera.pixelWidth * m_currentSettings.resolutionScale) / 100;
            int pixelHeight = (sceneCamera.pixelHeight * m_currentSettings.resolutionScale) / 100;
            // The depthMode enum's numeric value is passed as the depth-buffer bit count, and
            // antiAliasing's value as the sample count.
            sceneImage = new RenderTexture(pixelWidth, pixelHeight, (int)m_currentSettings.depthMode, RenderTextureFormat.ARGB32);       // create RT
            sceneImage.antiAliasing = (int)m_currentSettings.antiAliasing;
            m_material = new Material(Shader.Find("Hidden/BlitCopy"));                                                        // assign RT to material
            m_material.SetTexture("_MainTex", sceneImage);
            // Once the camera targets sceneImage it no longer draws to the screen, so Draw is what
            // puts its output on screen.
            sceneCamera.targetTexture = sceneImage;
        }

        private void Release(bool keepSceneCamera = false)                                                                          // call before change of mode
        {
            // Release ends by setting the mode to Disabled, so a second call returns here without
            // doing anything.
            if (m_currentMode == InjectMode.Disabled) return;                                       // if mode is disables then return
            if (m_currentMode == InjectMode.BetweenCameras)
            {
                Camera.onPreCull -= OnPreCullEvent;
                Camera.onPreRender -= OnPreRenderEvent;
                Camera.onPostRender -= OnPostRenderEvent;
            }
            else if (m_currentMode == InjectMode.AtEndOfFrame)
            {
                Camera.onPreCull -= OnPreCullEvent;
                Camera.onPreRender -= OnPreRenderEvent;
                Camera.onPostRender -= OnPostRenderEvent;
                StopCoroutine(m_callAtEndOfFrameCoroutine);
            }
            if (sceneCamera != null)
                sceneCamera.targetTexture = null;
            // When keepSceneCamera is true, the camera reference survives so a paused camera can
            // be reused by the Setup that follows.
            if (!keepSceneCamera)
            {
                sceneCamera = null;
                sceneCameraTransform = null;
            }
            DestroyImmediate(sceneImage);
            DestroyImmediate(m_material);
            m_currentMode = InjectMode.Disabled;
        }

        /// <summary>
        /// Forwards the scene camera's pre-cull to listeners. For any other camera, it draws the
        /// scene image before that camera culls, but only in BetweenCameras mode, once the scene
        /// camera has finished, and when the aspects match within 0.01.
        /// </summary>
        private void OnPreCullEvent(Camera cam)
        {
            if (cam == sceneCamera)
            {
                if (onSceneCameraPreCull != null)
                    onSceneCameraPreCull();
            }

            if (m_mainCameraIsDone && cam != sceneCamera && m_currentMode != InjectMode.AtEndOfFrame && Math.Abs(cam.aspect - sceneCamera.aspect) < 0.01f && !m_dontDrawPausedImage)
            {
                Draw();
                m_mainCameraIsDone = false;
            }
        }

        private void OnPreRenderEvent(Camera cam)
        {
            if (cam == sceneCamera)
            {
                if (onSceneCameraPreRender != null)
                    onSceneCameraPreRender();
            }
        }

        /// <summary>
        /// Fires the post-render event once per draw cycle: the flag blocks repeats until a Draw
        /// clears it.
        /// </summary>
        private void OnPostRenderEvent(Camera cam)
        {
            if (!m_mainCameraIsDone && cam == sceneCamera)
            {
                if (onSceneCameraPostRender != null)
                    onSceneCameraPostRender();
                m_mainCameraIsDone = true;
            }
        }

        /// <summary>
        /// WaitForEndOfFrame resumes after all cameras have rendered, so the blit lands on the
        /// final frame. The loop runs until Release stops the coroutine.
        /// </summary>
        private IEnumerator CallAtEndOfFrame()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                if (m_mainCameraIsDone && m_currentMode != InjectMode.Disabled && !m_dontDrawPausedImage)
                {
                    Draw();
                    m_mainCameraIsDone = false;
                }
            }
        }

        /// <summary>
        /// Setting RenderTexture.active to null targets the screen. LoadPixelMatrix makes the
        /// vertices screen pixels, so the quad spans (0,0) to (Screen.width, Screen.height) with
        /// UVs 0 to 1. This stretches a reduced-resolution sceneImage over the full screen.
        /// </summary>
        private void Draw()
        {
            RenderTexture.active = null;
            GL.PushMatrix();
            m_material.SetPass(0);
            GL.LoadPixelMatrix();
            GL.Viewport(new Rect(0.0f, 0.0f, Screen.width, Screen.height));
            GL.Begin(GL.QUADS);
            GL.TexCoord2(0f, 0f);
            GL.Vertex3(0.0f, 0.0f, 0.0f);
            GL.TexCoord2(0f, 1f);
            GL.Vertex3(0.0f, Screen.height, 0.0f);
            GL.TexCoord2(1f, 1f);
            GL.Vertex3(Screen.width, Screen.height, 0.0f);
            GL.TexCoord2(1f, 0f);
            GL.Vertex3(Screen.width, 0.0f, 0.0f);
            GL.End();
            GL.PopMatrix();
        }
    }

    [Serializable]
    public class MainRenderSettings
    {
        /// <summary>
        /// A percentage of the camera's pixel size: 100 is native resolution and 50 is half width
        /// and half height.
        /// </summary>
        public int resolutionScale = 100;
        public AntiAliasing antiAliasing = AntiAliasing.None;
        public DepthMode depthMode = DepthMode.Depth;
    }
}
