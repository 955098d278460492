/*
 * Renders a dynamic reflection environment into two square textures, one from a camera looking
 * straight up and one looking straight down, both placed at the scene camera's position. A single
 * instance is spawned from the RealtimeReflections resource prefab. Start builds a hidden,
 * disabled camera and publishes projection data as shader globals. Each quality change then runs
 * Prepare, which recreates the textures, and StartRendering, which decides whether Update
 * re-renders every frame or renders once. UpdateSide renders one direction with a replacement
 * shader and a pass keyword, adding a blob-shadow quad only to the downward view.
 */
using System;
using UnityEngine;

using Rendering;
using UnityEngine.Rendering;


namespace Rendering
{
    public class RealtimeReflections : MonoBehaviour
    {
        /// <summary>
        /// Set by CreateInstance and cleared by DeleteInstance; an instance created any other way
        /// is not reachable through Instance.
        /// </summary>
        private static RealtimeReflections mInstance;




        [SerializeField]
        private LayerMask m_cullingMask;

        [SerializeField]
        private CameraClearFlags m_clearFlags;
        
        [SerializeField]
        private float m_nearClipPlane;

        [SerializeField]
        private float m_farClipPlane;

        [SerializeField]
        private Shader m_shader;

        [SerializeField]
        private float m_intensity;

        [SerializeField]
        private bool m_debug = false;

        [SerializeField]
        private Texture m_blobShadowTexture;
        [SerializeField]
        private Shader m_blobShadowShader;




        private RealtimeReflectionsSettings m_currentSettings;

        private Transform m_transform;

        private Camera m_camera;

        private Matrix4x4 m_projectionMatrix;

        private Vector3 m_projectionParams;

        private Quaternion m_upRotation;

        private Quaternion m_downRotation;

        private RenderTexture m_upTexture;

        private RenderTexture m_downTexture;

        private int m_propertyIDViewMatrix0;

        private int m_propertyIDViewMatrix1;

        private int m_propertyIDViewMatrix2;

        private Material m_blobShadowMaterial;

        private Mesh m_blobShadowMesh;

        private CommandBuffer m_blobShadowCommandBuffer;




        
        public static RealtimeReflections Instance
        {
            get { return mInstance; }
        }



        /// <summary>
        /// The prefab must carry this component, otherwise Instance ends up null.
        /// </summary>
        public static void CreateInstance()
        {
            GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("RealtimeReflections"));
            mInstance = go.GetComponent<RealtimeReflections>();
        }

        public static void DeleteInstance()
        {
            if (mInstance != null)
            {
                GameObject.Destroy(mInstance.gameObject);
                mInstance = null;
            }
        }



        
        private void Start()
        {
            // HideAndDontSave keeps the helper camera out of the hierarchy and out of saved
            // scenes; it is parented to this object.
            GameObject g = new GameObject("reflection_camera") { hideFlags = HideFlags.HideAndDontSave };

            m_transform = g.transform;
            m_transform.parent = transform;
            m_transform.localPosition = Vector3.zero;
            m_transform.localScale = Vector3.one;
            
            m_camera = g.AddComponent<Camera>();
            // Disabled so it renders only on the explicit Render calls in UpdateSide.
            m_camera.enabled = false;
            m_camera.backgroundColor = Color.black;
            m_camera.clearFlags = m_clearFlags;
            m_camera.nearClipPlane = m_nearClipPlane;
            m_camera.farClipPlane = m_farClipPlane;
            m_camera.cullingMask = m_cullingMask;
            m_camera.renderingPath = RenderingPath.VertexLit;
            // Each object is drawn with the subshader of m_shader whose RenderType tag matches the
            // object's own; objects with no match are not drawn.
            m_camera.SetReplacementShader(m_shader, "RenderType");

            // A square 90 degree perspective is set up only to derive the projection globals
            // below; the camera is switched to orthographic right after.
            m_camera.aspect = 1.0f;
            m_camera.fieldOfView = 90f;
            m_camera.ResetProjectionMatrix();
            // The GPU form of the matrix, built for rendering into a texture, follows the current
            // graphics API's clip-space conventions.
            m_projectionMatrix = GL.GetGPUProjectionMatrix(m_camera.projectionMatrix, true);
            // Keeps the diagonal terms: x and y are the field-of-view scales, of magnitude 1 for
            // 90 degrees at aspect 1, and z is the depth scale.
            m_projectionParams = new Vector3(m_projectionMatrix[0, 0], m_projectionMatrix[1, 1], m_projectionMatrix[2, 2]);

            if (SystemInfo.usesReversedZBuffer)
            {
                // With a reversed depth buffer the z term is shifted down by one before the
                // shaders read it.
                m_projectionParams.z -= 1;
            }


            // The real render is orthographic: a box of half-height farClipPlane around the
            // camera, reaching from 0 out to the far plane.
            m_camera.orthographic = true;
            m_camera.orthographicSize = m_farClipPlane;
            m_camera.nearClipPlane = 0f;
            m_camera.farClipPlane = m_farClipPlane;

            // Forward along world up and world down; UpdateSide pairs these with the up and down
            // textures.
            m_upRotation = Quaternion.LookRotation(Vector3.up);
            m_downRotation = Quaternion.LookRotation(Vector3.down);
            




            // _RR_FarClipPlane keeps the serialized value even when Prepare later scales the
            // camera's own far plane.
            Shader.SetGlobalFloat("_Global_RealtimeReflectionIntensity", m_intensity);

            Shader.SetGlobalMatrix("_RR_ProjMatrix", m_projectionMatrix);
            Shader.SetGlobalVector("_RR_ProjParams", m_projectionParams);
            Shader.SetGlobalFloat ("_RR_NearClipPlane", m_nearClipPlane);
            Shader.SetGlobalFloat ("_RR_FarClipPlane", m_farClipPlane);

            // Property IDs are cached for the three view-matrix rows that are set before every
            // render.
            m_propertyIDViewMatrix0 = Shader.PropertyToID("_RR_ViewMatrix0");
            m_propertyIDViewMatrix1 = Shader.PropertyToID("_RR_ViewMatrix1");
            m_propertyIDViewMatrix2 = Shader.PropertyToID("_RR_ViewMatrix2");

            m_blobShadowMaterial = new Material(m_blobShadowShader);
            m_blobShadowMaterial.SetTexture("_MainTex", m_blobShadowTexture);

            // Drawn with an identity model matrix, so these vertices reach the blob-shadow shader
            // unchanged.
            m_blobShadowMesh = new Mesh();
            m_blobShadowMesh.vertices = new Vector3[]
            {
                new Vector3(-0.5f, -0.5f, 0.5f),
                new Vector3(-0.5f,  0.5f, 0.5f),
                new Vector3( 0.5f,  0.5f, 0.5f),
                new Vector3( 0.5f, -0.5f, 0.5f),
            };
            m_blobShadowMesh.uv = new Vector2[]
            {
                new Vector2(0f, 0f),
                new Vector2(0f, 1f),
                new Vector2(1f, 1f),
                new Vector2(1f, 0f),
            };
            m_blobShadowMesh.triangles = new int[] { 0, 1, 2, 2, 3, 0 };

            // Built once, then attached to the camera only for the duration of each downward
            // render.
            m_blobShadowCommandBuffer = new CommandBuffer();
            m_blobShadowCommandBuffer.DrawMesh(m_blobShadowMesh, Matrix4x4.identity, m_blobShadowMaterial);

            // From here on, each quality change rebuilds the textures and restarts rendering
            // through ChangeQuality.
            QualityManager.Subscribe(ChangeQuality, true);
        }

        private void ChangeQuality(QualitySettings qualitySettings)
        {
            // A tier without reflection settings falls back to the defaults: 256-pixel textures,
            // FullUpdate and a far-plane scale of 1.
            m_currentSettings = qualitySettings.realtimeReflections ?? new RealtimeReflectionsSettings();

            Reset();
        }

        private void Reset()
        {
            Prepare();

            StartRendering();
        }

        /// <summary>
        /// Frees the previous textures before creating new ones at the current size, so a size
        /// change does not keep the old pair allocated.
        /// </summary>
        private void Prepare()
        {
            var settings = m_currentSettings;

            if (m_upTexture != null)
            {
                m_upTexture.Release();
                Destroy(m_upTexture);
            }

            if (m_downTexture != null)
            {
                m_downTexture.Release();
                Destroy(m_downTexture);
            }


            m_upTexture = new RenderTexture(settings.textureSize, settings.textureSize, 16, RenderTextureFormat.ARGB32);

            m_upTexture.useMipMap = true;
            m_upTexture.autoGenerateMips = true;
            m_upTexture.filterMode = FilterMode.Trilinear;
            m_upTexture.anisoLevel = 2;
            m_upTexture.Create();

            // Only FullUpdate renders downward, so only it needs the second texture; the other
            // modes set REALTIME_REFLECTIONS_ONLY_UP instead.
            if (settings.updateMode == ReflectionsUpdateMode.FullUpdate)
            {
                m_downTexture = new RenderTexture(settings.textureSize, settings.textureSize, 16, RenderTextureFormat.ARGB32);

                m_downTexture.useMipMap = true;
                m_downTexture.autoGenerateMips = true;
                m_downTexture.filterMode = FilterMode.Trilinear;
                m_downTexture.anisoLevel = 2;
                m_downTexture.Create();

                Shader.DisableKeyword("REALTIME_REFLECTIONS_ONLY_UP");
            }
            else
            {
                Shader.EnableKeyword("REALTIME_REFLECTIONS_ONLY_UP");
            }

            Shader.EnableKeyword("REALTIME_REFLECTIONS_ON");

            Shader.SetGlobalTexture("_Global_UpReflectionTex", m_upTexture);
            Shader.SetGlobalTexture("_Global_DownReflectionTex", m_downTexture);
            
            // The far plane is scaled by the tier but never drops below the near plane: a far
            // plane of 100 with scale 0.5 gives 50, and scale 0 gives the near value. The
            // orthographic size stays at the unscaled far plane.
            m_camera.farClipPlane = Mathf.Max(m_nearClipPlane, m_farClipPlane * settings.farClipPlaneScale);
        }

        private void StartRendering()
        {
            // OnlyOnce disables the component so Unity stops calling Update, leaving only the
            // single render made below; the other modes keep Update running every frame.
            switch (m_currentSettings.updateMode)
            {
                case ReflectionsUpdateMode.OnlyOnce:
                    enabled = false;
                    break;

                case ReflectionsUpdateMode.HalfUpdate:
                case ReflectionsUpdateMode.FullUpdate:
                    enabled = true;
                    break;
            }
            
            // Renders at once, which is the only render OnlyOnce gets for this quality setting; if
            // the scene camera is missing at that moment, Update returns early and the texture
            // stays unrendered until the next quality change.
            Update();
        }




        private void Update()
        {
            // Before the first quality callback, or without a scene camera, there is nothing to
            // render from.
            if (MainRender.sceneCameraTransform == null || m_currentSettings == null)
            {
                return;
            }


            m_transform.position = MainRender.sceneCameraTransform.position;
            
            // HalfUpdate and OnlyOnce render only the up texture; FullUpdate renders both on every
            // call.
            if (m_currentSettings.updateMode == ReflectionsUpdateMode.FullUpdate)
            {
                UpdateSide(true);
                UpdateSide(false);
            }
            else if (m_currentSettings.updateMode == ReflectionsUpdateMode.HalfUpdate ||
                     m_currentSettings.updateMode == ReflectionsUpdateMode.OnlyOnce)
            {
                UpdateSide(true);
            }
        }
        
        private void UpdateSide(bool updateUpTexture)
        {
            var rotation = updateUpTexture ? m_upRotation : m_downRotation;
            var texture = updateUpTexture ? m_upTexture : m_downTexture;


            m_transform.rotation = rotation;

            m_camera.targetTexture = texture;
            
            // It is attached after opaque geometry just for this render and detached below, so it
            // never stays on the camera for the up view.
            if (!updateUpTexture)// don't render on up image
                m_camera.AddCommandBuffer(CameraEvent.AfterForwardOpaque, m_blobShadowCommandBuffer);
            
            // Only the first three rows reach the shaders; the fourth row of this affine view
            // matrix is always (0, 0, 0, 1).
            var viewMatrix = m_camera.worldToCameraMatrix;

            Shader.SetGlobalVector(m_propertyIDViewMatrix0, viewMatrix.GetRow(0));
            Shader.SetGlobalVector(m_propertyIDViewMatrix1, viewMatrix.GetRow(1));
            Shader.SetGlobalVector(m_propertyIDViewMatrix2, viewMatrix.GetRow(2));
            // The pass keyword is enabled only around this Render call, so it applies to this
            // camera's draws alone.
            Shader.EnableKeyword("REALTIME_REFLECTIONS_PASS_ON");

            m_camera.Render();

            Shader.DisableKeyword("REALTIME_REFLECTIONS_PASS_ON");

            if (!updateUpTexture)
                m_camera.RemoveCommandBuffer(CameraEvent.AfterForwardOpaque, m_blobShadowCommandBuffer);
        }

        /// <summary>
        /// Frees the textures, material, mesh and command buffer, then clears the reflection
        /// keyword and textures so shaders stop using them, and stops listening to quality changes.
        /// </summary>
        private void OnDestroy()
        {
            if (m_upTexture != null)
            {
                m_upTexture.Release();
                Destroy(m_upTexture);
            }

            if (m_downTexture != null)
            {
                m_downTexture.Release();
                Destroy(m_downTexture);
            }

            if (m_blobShadowMaterial != null)
            {
                Destroy(m_blobShadowMaterial);
            }
            if (m_blobShadowMesh != null)
            {
                Destroy(m_blobShadowMesh);
            }

            if (m_blobShadowCommandBuffer != null)
            {
                m_blobShadowCommandBuffer.Dispose();
            }


            Shader.DisableKeyword("REALTIME_REFLECTIONS_ON");
            Shader.SetGlobalTexture("_Global_UpReflectionTex", null);
            Shader.SetGlobalTexture("_Global_DownReflectionTex", null);

            QualityManager.Unsubscribe(ChangeQuality);
        }
        
        /// <summary>
        /// On Direct3D devices, negates the second row to flip y and replaces the third row with
        /// half of rows three and four combined, which maps clip depth from -w..w to 0..w: z = -w
        /// becomes 0, and z = w becomes w. A null camera yields identity.
        /// </summary>
        private static Matrix4x4 GetProjectionMatrix(Camera cam)
        {
            bool d3d = SystemInfo.graphicsDeviceType.ToString().Contains("Direct3D");
            var p = cam == null ? Matrix4x4.identity : cam.projectionMatrix;
            if (d3d)
            {
                for (int i = 0; i < 4; i++)
                {
                    p[1, i] = -p[1, i];
                }
                for (int i = 0; i < 4; i++)
                {
                    p[2, i] = p[2, i] * 0.5f + p[3, i] * 0.5f;
                }
            }
            return p;
        }
    }
}
