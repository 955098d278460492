// Stand-in for Unity's Camera: real projection math (world/viewport/screen conversions) from its Transform, Screen size and field of view; Render only runs callbacks and clears the target.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2, CustomAxis = 3 }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }

        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        private Owned<Dictionary<CameraEvent, List<CommandBuffer>>> m_commandBuffers;
        private Dictionary<CameraEvent, List<CommandBuffer>> CommandBuffers
        {
            get
            {
                return Owned<Dictionary<CameraEvent, List<CommandBuffer>>>.Of(ref m_commandBuffers, this, () => new Dictionary<CameraEvent, List<CommandBuffer>>(),
                    d => { var c = new Dictionary<CameraEvent, List<CommandBuffer>>(); foreach (var p in d) c[p.Key] = new List<CommandBuffer>(p.Value); return c; });
            }
        }
        // Every camera made (scene or asset); the scene's are those on live objects of a scene.
        private static readonly List<Camera> s_cameras = new List<Camera>();
        public Camera() { s_cameras.Add(this); }
        private static IEnumerable<Camera> SceneCameras()
        {
            s_cameras.RemoveAll(c => c.m_destroyed);
            foreach (Camera c in s_cameras.ToArray())
                if (c.gameObject != null && c.gameObject.activeInHierarchy && !Engine.IsAsset(c.gameObject)) yield return c;
        }

        private float m_aspect = -1f;
        private Matrix4x4? m_projection;
        private Matrix4x4? m_worldToCamera;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        /// <summary>
        /// In this stub UsePlayerSettings always resolves to Forward, while Unity resolves it from
        /// the player and graphics settings.
        /// </summary>
        public RenderingPath actualRenderingPath { get { return renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath; } }
        public OpaqueSortMode opaqueSortMode { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public Vector3 transparencySortAxis { get; set; } = new Vector3(0f, 0f, 1f);
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool forceIntoRenderTexture { get; set; }
        /// <summary>
        /// Always false in this stub, while Unity reports true when the camera renders in stereo.
        /// </summary>
        public bool stereoEnabled { get { return false; } }
        public int commandBufferCount { get { return CommandBuffers.Values.Sum(l => l.Count); } }

        public float aspect { get { return m_aspect > 0f ? m_aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } set { m_aspect = value; } }
        public void ResetAspect() { m_aspect = -1f; }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                float xMin = Mathf.Clamp01(r.xMin) * w, yMin = Mathf.Clamp01(r.yMin) * h, xMax = Mathf.Clamp01(r.xMax) * w, yMax = Mathf.Clamp01(r.yMax) * h;
                return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        /// <summary>
        /// In this stub these equal the unscaled pixel size, while Unity applies the dynamic
        /// resolution scale to them.
        /// </summary>
        public int scaledPixelWidth { get { return pixelWidth; } }
        public int scaledPixelHeight { get { return pixelHeight; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_projection.HasValue) return m_projection.Value;
                if (orthographic)
                {
                    float h = orthographicSize, w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { m_projection = value; }
        }
        public void ResetProjectionMatrix() { m_projection = null; }
        /// <summary>
        /// In this stub, reading gives projectionMatrix and writing replaces projectionMatrix; in
        /// Unity, setting the non-jittered matrix leaves projectionMatrix as it was.
        /// </summary>
        public Matrix4x4 nonJitteredProjectionMatrix { get { return projectionMatrix; } set { projectionMatrix = value; } }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (m_worldToCamera.HasValue) return m_worldToCamera.Value;
                Transform t = transform;
                Matrix4x4 camToWorld = t != null ? Matrix4x4.TRS(t.position, t.rotation, Vector3.one) : Matrix4x4.identity;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * camToWorld.inverse;
            }
            set { m_worldToCamera = value; }
        }
        public void ResetWorldToCameraMatrix() { m_worldToCamera = null; }
        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }
        /// <summary>
        /// Gives this frame's view-projection in this stub, whereas Unity gives the one from the
        /// previous frame.
        /// </summary>
        public Matrix4x4 previousViewProjectionMatrix { get { return projectionMatrix * worldToCameraMatrix; } }

        public static Camera main
        {
            get
            {
                foreach (Camera c in SceneCameras())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        public static Camera current { get; private set; }
        public static Camera[] allCameras { get { return SceneCameras().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); } }
        public static int allCamerasCount { get { return allCameras.Length; } }
        public static int GetAllCameras(Camera[] cameras)
        {
            Camera[] all = allCameras;
            int n = Math.Min(all.Length, cameras.Length);
            Array.Copy(all, cameras, n);
            return n;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = Math.Abs(clip.w) > 1e-7f ? clip.w : 1e-7f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position, MonoOrStereoscopicEye eye) { return WorldToViewportPoint(position); }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 WorldToScreenPoint(Vector3 position, MonoOrStereoscopicEye eye) { return WorldToScreenPoint(position); }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 near, far;
            UnprojectViewport(position.x, position.y, out near, out far);
            Matrix4x4 v = worldToCameraMatrix;
            float dn = -v.MultiplyPoint(near).z, df = -v.MultiplyPoint(far).z;
            float t = Math.Abs(df - dn) > 1e-7f ? (position.z - dn) / (df - dn) : 0f;
            return near + (far - near) * t;
        }
        public Vector3 ViewportToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) { return ViewportToWorldPoint(position); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position, MonoOrStereoscopicEye eye) { return ScreenToWorldPoint(position); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near, far;
            UnprojectViewport(position.x, position.y, out near, out far);
            return new Ray(near, (far - near).normalized);
        }
        public Ray ViewportPointToRay(Vector3 position, MonoOrStereoscopicEye eye) { return ViewportPointToRay(position); }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
        public Ray ScreenPointToRay(Vector3 position, MonoOrStereoscopicEye eye) { return ScreenPointToRay(position); }

        private void UnprojectViewport(float vx, float vy, out Vector3 near, out Vector3 far)
        {
            Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
            float x = vx * 2f - 1f, y = vy * 2f - 1f;
            Vector4 n = inv * new Vector4(x, y, -1f, 1f), f = inv * new Vector4(x, y, 1f, 1f);
            near = new Vector3(n.x / n.w, n.y / n.w, n.z / n.w);
            far = new Vector3(f.x / f.w, f.y / f.w, f.z / f.w);
        }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            rect = other.rect; targetTexture = other.targetTexture; depthTextureMode = other.depthTextureMode;
            renderingPath = other.renderingPath; m_aspect = other.m_aspect; m_projection = other.m_projection; m_worldToCamera = other.m_worldToCamera;
            if (transform != null && other.transform != null) transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }

        public Shader replacementShader { get; private set; }
        /// <summary>
        /// In this stub the replacement tag is ignored, and no rendering uses the shader stored
        /// here; Unity draws with the replacement shader by matching the tag.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; }
        public void ResetReplacementShader() { replacementShader = null; }
        /// <summary>
        /// Ignores both arguments and does a plain Render in this stub, while Unity renders once
        /// with the given replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { Render(); }
        public bool RenderToCubemap(RenderTexture cubemap) { return RenderToCubemap(cubemap, 63); }
        /// <summary>
        /// In this stub it ignores the face mask, writes no cube faces and always returns true;
        /// Unity renders the chosen faces into the cubemap and returns false when it cannot.
        /// </summary>
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask) { Render(); return true; }

        /// <summary>
        /// Draws nothing in this stub: it runs the pre-cull, pre-render and post-render hooks
        /// around an optional fill of targetTexture with backgroundColor, which also stands in for
        /// the skybox, and never runs the added command buffers; Unity renders the scene.
        /// </summary>
        public void Render()
        {
            Camera previous = current;
            current = this;
            try
            {
                if (onPreCull != null) onPreCull(this);
                if (gameObject != null) gameObject.SendMessage("OnPreCull", SendMessageOptions.DontRequireReceiver);
                if (onPreRender != null) onPreRender(this);
                if (gameObject != null) gameObject.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
                if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
                    Texture.Fill(targetTexture, backgroundColor);
                if (onPostRender != null) onPostRender(this);
                if (gameObject != null) gameObject.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
            }
            finally { current = previous; }
        }

        internal static void RenderAll()
        {
            foreach (Camera c in allCameras) if (c.isActiveAndEnabled) c.Render();
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (!CommandBuffers.TryGetValue(evt, out list)) CommandBuffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (CommandBuffers.TryGetValue(evt, out list)) list.Remove(buffer);
        }
        public void RemoveCommandBuffers(CameraEvent evt) { CommandBuffers.Remove(evt); }
        public void RemoveAllCommandBuffers() { CommandBuffers.Clear(); }
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            List<CommandBuffer> list;
            return CommandBuffers.TryGetValue(evt, out list) ? list.ToArray() : new CommandBuffer[0];
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum OpaqueSortMode { Default = 0, FrontToBack = 1, NoDistanceSort = 2 }
    public enum CameraEvent { BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeDepthNormalsTexture = 2, AfterDepthNormalsTexture = 3, BeforeGBuffer = 4, AfterGBuffer = 5, BeforeLighting = 6, AfterLighting = 7, BeforeFinalPass = 8, AfterFinalPass = 9, BeforeForwardOpaque = 10, AfterForwardOpaque = 11, BeforeImageEffectsOpaque = 12, AfterImageEffectsOpaque = 13, BeforeSkybox = 14, AfterSkybox = 15, BeforeForwardAlpha = 16, AfterForwardAlpha = 17, BeforeImageEffects = 18, AfterImageEffects = 19, AfterEverything = 20, BeforeReflections = 21, AfterReflections = 22, BeforeHaloAndLensFlares = 23, AfterHaloAndLensFlares = 24 }
    public enum BuiltinRenderTextureType { CurrentActive = 1, CameraTarget = 2, Depth = 3, DepthNormals = 4, ResolvedDepth = 5, PrepassNormalsSpec = 7, PrepassLight = 8, PrepassLightSpec = 9, GBuffer0 = 10, GBuffer1 = 11, GBuffer2 = 12, GBuffer3 = 13, Reflections = 14, MotionVectors = 15 }
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }

    public struct RenderTargetIdentifier
    {
        internal int m_nameID;
        internal Texture m_texture;
        internal BuiltinRenderTextureType m_type;
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { m_type = type; m_nameID = -1; m_texture = null; }
        public RenderTargetIdentifier(int nameID) { m_type = 0; m_nameID = nameID; m_texture = null; }
        public RenderTargetIdentifier(string name) : this(Shader.PropertyToID(name)) { }
        public RenderTargetIdentifier(Texture tex) { m_type = 0; m_nameID = -1; m_texture = tex; }
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public static implicit operator RenderTargetIdentifier(string name) { return new RenderTargetIdentifier(name); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
    }

    /// <summary>
    /// Records only the name of each call and drops its arguments, and nothing here ever executes
    /// them, unlike Unity's command buffer, which the camera or graphics code runs.
    /// </summary>
    public class CommandBuffer : IDisposable
    {
        private readonly List<string> m_commands = new List<string>();

        public string name { get; set; } = "Unnamed command buffer";
        /// <summary>
        /// In this stub each recorded command counts as a fixed 16 bytes, not the real encoded size
        /// that Unity reports.
        /// </summary>
        public int sizeInBytes { get { return m_commands.Count * 16; } }

        public void Clear() { m_commands.Clear(); }
        public void Release() { m_commands.Clear(); }
        public void Dispose() { Release(); }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { m_commands.Add("DrawMesh"); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) { m_commands.Add("DrawMesh"); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) { m_commands.Add("DrawMesh"); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) { m_commands.Add("DrawMesh"); }
        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties) { m_commands.Add("DrawMeshInstanced"); }
        public void DrawRenderer(Renderer renderer, Material material) { m_commands.Add("DrawRenderer"); }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { m_commands.Add("DrawRenderer"); }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { m_commands.Add("DrawRenderer"); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { m_commands.Add("Blit"); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { m_commands.Add("Blit"); }
        public void Blit(Texture source, RenderTargetIdentifier dest) { m_commands.Add("Blit"); }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) { m_commands.Add("Blit"); }
        public void SetRenderTarget(RenderTargetIdentifier rt) { m_commands.Add("SetRenderTarget"); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { m_commands.Add("ClearRenderTarget"); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { m_commands.Add("ClearRenderTarget"); }
        public void GetTemporaryRT(int nameID, int width, int height) { m_commands.Add("GetTemporaryRT"); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer) { m_commands.Add("GetTemporaryRT"); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) { m_commands.Add("GetTemporaryRT"); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { m_commands.Add("GetTemporaryRT"); }
        public void ReleaseTemporaryRT(int nameID) { m_commands.Add("ReleaseTemporaryRT"); }
        public void SetGlobalFloat(string name, float value) { m_commands.Add("SetGlobalFloat"); }
        public void SetGlobalFloat(int nameID, float value) { m_commands.Add("SetGlobalFloat"); }
        public void SetGlobalVector(string name, Vector4 value) { m_commands.Add("SetGlobalVector"); }
        public void SetGlobalVector(int nameID, Vector4 value) { m_commands.Add("SetGlobalVector"); }
        public void SetGlobalColor(string name, Color value) { m_commands.Add("SetGlobalColor"); }
        public void SetGlobalMatrix(string name, Matrix4x4 value) { m_commands.Add("SetGlobalMatrix"); }
        public void SetGlobalMatrix(int nameID, Matrix4x4 value) { m_commands.Add("SetGlobalMatrix"); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { m_commands.Add("SetGlobalTexture"); }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { m_commands.Add("SetGlobalTexture"); }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { m_commands.Add("SetViewProjectionMatrices"); }
        public void EnableShaderKeyword(string keyword) { m_commands.Add("EnableShaderKeyword"); }
        public void DisableShaderKeyword(string keyword) { m_commands.Add("DisableShaderKeyword"); }
    }
}
