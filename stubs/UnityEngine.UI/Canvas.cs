// Stand-in for Unity's UnityEngine.Canvas, CanvasRenderer and RenderMode: holds canvas settings and per-renderer alpha/colour.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public bool overridePixelPerfect { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int targetDisplay { get; set; }
        /// <summary>
        /// Always 0 in this stub, whereas Unity reports the canvas's actual place in the render
        /// order.
        /// </summary>
        public int renderOrder { get { return 0; } }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public bool isRootCanvas { get { Transform p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
        public Vector2 renderingDisplaySize { get { return new Vector2(Screen.width, Screen.height); } }

        public static void ForceUpdateCanvases() { if (willRenderCanvases != null) willRenderCanvases(); }
        /// <summary>
        /// Both default-material getters return null in this stub, whereas Unity returns its
        /// built-in canvas materials.
        /// </summary>
        public static Material GetDefaultCanvasMaterial() { return null; }
        public static Material GetETC1SupportedCanvasMaterial() { return null; }
    }

    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private float m_Alpha = 1f;

        public bool cull { get; set; }
        /// <summary>
        /// hasMoved is always false and absoluteDepth always 0 here; Unity reports real movement
        /// and hierarchy depth.
        /// </summary>
        public bool hasMoved { get { return false; } }
        public int absoluteDepth { get { return 0; } }
        public int materialCount { get; set; }
        public bool cullTransparentMesh { get; set; }

        public Color GetColor() { return m_Color; }
        public void SetColor(Color color) { m_Color = color; }
        public float GetAlpha() { return m_Alpha; }
        public void SetAlpha(float alpha) { m_Alpha = alpha; }
        public float GetInheritedAlpha()
        {
            float a = m_Alpha;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    a *= g.alpha;
                    if (g.ignoreParentGroups) return a;
                }
            return a;
        }
        /// <summary>
        /// SetMaterial, SetTexture, SetMesh, Clear and the clipping calls do nothing here and
        /// GetMaterial gives null, unlike Unity's renderer, which keeps and draws them.
        /// </summary>
        public void SetMaterial(Material material, int index) { }
        public void SetMaterial(Material material, Texture texture) { }
        public Material GetMaterial() { return null; }
        public Material GetMaterial(int index) { return null; }
        public void SetTexture(Texture texture) { }
        public void SetAlphaTexture(Texture texture) { }
        public void SetMesh(Mesh mesh) { }
        public void Clear() { }
        public void EnableRectClipping(Rect rect) { }
        public void DisableRectClipping() { }
    }
}
