// Stand-in for Unity's Graphics, GL, Gizmos, GeometryUtility, QualitySettings and RenderSettings: blits copy pixel buffers, immediate-mode drawing only tracks state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        public static RenderTexture activeColorBuffer { get { return RenderTexture.active; } }

        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, (Material)null, -1); }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest, mat, -1); }
        /// <summary>
        /// Material and pass are ignored here: the source pixels are only copied scaled into dest,
        /// whereas Unity renders the source through the material's shader. A null dest only clears
        /// the active target, whereas Unity draws to the screen.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            if (dest != null && source != null && source != dest) Texture.CopyScaled(source, dest);
            RenderTexture.active = dest;
        }
        public static void Blit(Texture source, Material mat) { Blit(source, null, mat, -1); }
        public static void Blit(Texture source, Material mat, int pass) { Blit(source, null, mat, pass); }
        /// <summary>
        /// Scale and offset are ignored in this stub, unlike Unity, which applies them to the
        /// source texture coordinates.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { Blit(source, dest, (Material)null, -1); }
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src.width != dst.width || src.height != dst.height) throw new ArgumentException("Graphics.CopyTexture called with mismatching texture sizes");
            Array.Copy(src.Pixels, dst.Pixels, dst.Pixels.Length);
        }
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
        public static void SetRenderTarget(RenderTexture rt, int mipLevel) { RenderTexture.active = rt; }
        /// <summary>
        /// The draw calls from here to the end of the class have empty bodies in this stub, while
        /// Unity renders the mesh or texture or runs the buffer.
        /// </summary>
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void ExecuteCommandBuffer(Rendering.CommandBuffer buffer) { }
    }

    public static class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;

        private static readonly Stack<Matrix4x4> s_matrixStack = new Stack<Matrix4x4>();
        private static int s_mode = -1;
        private static Color s_color = new Color(1f, 1f, 1f, 1f);
        private static Vector3 s_texCoord;
        private static Rect s_viewport;

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;
        public static Matrix4x4 projection { get; private set; } = Matrix4x4.identity;
        public static bool wireframe { get; set; }
        public static bool sRGBWrite { get; set; }
        public static bool invertCulling { get; set; }
        internal static int vertexCount { get; private set; }

        public static void PushMatrix() { s_matrixStack.Push(modelview); s_matrixStack.Push(projection); }
        public static void PopMatrix()
        {
            if (s_matrixStack.Count < 2) { Debug.LogError("Matrix stack empty"); return; }
            projection = s_matrixStack.Pop();
            modelview = s_matrixStack.Pop();
        }
        public static void LoadIdentity() { modelview = Matrix4x4.identity; }
        public static void LoadOrtho() { modelview = Matrix4x4.identity; projection = Matrix4x4.Ortho(0f, 1f, 0f, 1f, -1f, 100f); }
        public static void LoadPixelMatrix()
        {
            RenderTexture rt = RenderTexture.active;
            LoadPixelMatrix(0f, rt != null ? rt.width : Screen.width, 0f, rt != null ? rt.height : Screen.height);
        }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { modelview = Matrix4x4.identity; projection = Matrix4x4.Ortho(left, right, bottom, top, -1f, 100f); }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { projection = mat; }
        public static void MultMatrix(Matrix4x4 m) { modelview = modelview * m; }
        /// <summary>
        /// The matrix is returned unchanged in this stub, unlike Unity, which adjusts it to the
        /// graphics API's clip-space conventions.
        /// </summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) { return proj; }
        public static void Viewport(Rect pixelRect) { s_viewport = pixelRect; }

        public static void Begin(int mode) { if (s_mode != -1) Debug.LogError("GL.Begin already called"); s_mode = mode; }
        public static void End() { s_mode = -1; }
        public static void Color(Color c) { s_color = c; }
        public static void TexCoord(Vector3 v) { s_texCoord = v; }
        public static void TexCoord2(float x, float y) { s_texCoord = new Vector3(x, y, 0f); }
        public static void TexCoord3(float x, float y, float z) { s_texCoord = new Vector3(x, y, z); }
        public static void MultiTexCoord2(int unit, float x, float y) { s_texCoord = new Vector3(x, y, 0f); }
        /// <summary>
        /// Vertices are only counted here; Unity submits each one with the current color and
        /// texture coordinate to the primitive begun by Begin.
        /// </summary>
        public static void Vertex(Vector3 v) { vertexCount++; }
        public static void Vertex3(float x, float y, float z) { vertexCount++; }
        public static void Flush() { }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
        public static void InvalidateState() { }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { Clear(clearDepth, clearColor, backgroundColor, 1f); }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            // Depth is ignored and only an active RenderTexture is filled, whereas Unity clears
            // whatever render target is current, including the screen.
            if (clearColor && RenderTexture.active != null) Texture.Fill(RenderTexture.active, backgroundColor);
        }
        /// <summary>
        /// This has an empty body in this stub, while Unity clears the target with the camera's
        /// skybox.
        /// </summary>
        public static void ClearWithSkybox(bool clearDepth, Camera camera) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// Every Gizmos draw method has an empty body in this stub, while Unity draws the shape in
        /// the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawIcon(Vector3 center, string name) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
        public static void DrawGUITexture(Rect screenRect, Texture texture) { }
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) { var p = new Plane[6]; CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, p); return p; }
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) { CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes); }
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix) { var p = new Plane[6]; CalculateFrustumPlanes(worldToProjectionMatrix, p); return p; }
        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes)
        {
            if (planes == null || planes.Length != 6) throw new ArgumentException("Planes array must be of length 6.");
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            Vector4[] eq = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            for (int i = 0; i < 6; i++)
            {
                var n = new Vector3(eq[i].x, eq[i].y, eq[i].z);
                float len = n.magnitude;
                planes[i] = new Plane(n / len, eq[i].w / len);
            }
        }
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (Vector3.Dot(n, c) + p.distance + r < 0f) return false;
            }
            return true;
        }
        public static Bounds CalculateBounds(Vector3[] positions, Matrix4x4 transform)
        {
            if (positions == null || positions.Length == 0) return new Bounds();
            var b = new Bounds(transform.MultiplyPoint3x4(positions[0]), Vector3.zero);
            foreach (Vector3 p in positions) b.Encapsulate(transform.MultiplyPoint3x4(p));
            return b;
        }
    }

    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
    public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }

    public static class QualitySettings
    {
        private static readonly string[] s_names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        /// <summary>
        /// The stub starts at a fixed last level of a fixed name list, unlike Unity, which reads
        /// both from the project's quality settings.
        /// </summary>
        private static int s_level = 5;

        public static string[] names { get { return (string[])s_names.Clone(); } }
        public static int GetQualityLevel() { return s_level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_level = Math.Max(0, Math.Min(index, s_names.Length - 1)); }
        public static void IncreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(s_level + 1); }
        public static void DecreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(s_level - 1); }

        public static int vSyncCount { get; set; } = 1;
        public static int masterTextureLimit { get { return Texture.masterTextureLimit; } set { Texture.masterTextureLimit = value; } }
        public static float lodBias { get; set; } = 2f;
        public static int maximumLODLevel { get; set; }
        public static int antiAliasing { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static float shadowDistance { get; set; } = 150f;
        public static int shadowCascades { get; set; } = 4;
        public static int pixelLightCount { get; set; } = 4;
        public static bool softParticles { get; set; }
        public static bool realtimeReflectionProbes { get; set; } = true;
        public static bool billboardsFaceCameraPosition { get; set; } = true;
        public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1f;
        public static int particleRaycastBudget { get; set; } = 4096;
        public static int asyncUploadTimeSlice { get; set; } = 2;
        public static int asyncUploadBufferSize { get; set; } = 4;
        /// <summary>
        /// Both color-space properties return a fixed Gamma in this stub, unlike Unity, which
        /// reports the project's color space.
        /// </summary>
        public static ColorSpace activeColorSpace { get { return ColorSpace.Gamma; } }
        public static ColorSpace desiredColorSpace { get { return ColorSpace.Gamma; } }
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientSkyColor { get { return ambientLight; } set { ambientLight = value; } }
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static float reflectionIntensity { get; set; } = 1f;
        public static int reflectionBounces { get; set; } = 1;
        public static Texture customReflection { get; set; }
        public static float haloStrength { get; set; } = 0.5f;
        public static float flareStrength { get; set; } = 1f;
        public static float flareFadeSpeed { get; set; } = 3f;
    }
}
