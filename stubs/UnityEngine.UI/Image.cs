// Stand-in for Unity's UnityEngine.UI.Image: holds its sprite, colour, type and fill settings.
using System;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement, ICanvasRaycastFilter
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        protected static Material s_ETC1DefaultUI;

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [SerializeField] private bool m_UseSpriteMesh;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;
        private float m_AlphaHitTestMinimumThreshold;

        protected Image() { }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { if (ReferenceEquals(m_Sprite, value) && m_Sprite == value) return; m_Sprite = value; SetAllDirty(); }
        }
        public Sprite overrideSprite
        {
            get { return activeSprite; }
            set { if (ReferenceEquals(m_OverrideSprite, value)) return; m_OverrideSprite = value; SetAllDirty(); }
        }
        private Sprite activeSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } }
        /// <summary>
        /// Type, the fill settings and preserveAspect only mark the vertices dirty here, and the
        /// mesh stays Graphic's plain quad. Unity instead generates sliced, tiled or filled
        /// geometry from these settings.
        /// </summary>
        public Type type { get { return m_Type; } set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { if (m_PreserveAspect == value) return; m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get { return m_FillCenter; } set { if (m_FillCenter == value) return; m_FillCenter = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { if (m_FillMethod == value) return; m_FillMethod = value; SetVerticesDirty(); m_FillOrigin = 0; } }
        public float fillAmount { get { return m_FillAmount; } set { float v = Mathf.Clamp01(value); if (m_FillAmount == v) return; m_FillAmount = v; SetVerticesDirty(); } }
        public bool fillClockwise { get { return m_FillClockwise; } set { if (m_FillClockwise == value) return; m_FillClockwise = value; SetVerticesDirty(); } }
        public int fillOrigin { get { return m_FillOrigin; } set { if (m_FillOrigin == value) return; m_FillOrigin = value; SetVerticesDirty(); } }
        public bool useSpriteMesh { get { return m_UseSpriteMesh; } set { if (m_UseSpriteMesh == value) return; m_UseSpriteMesh = value; SetVerticesDirty(); } }
        public float pixelsPerUnitMultiplier { get { return m_PixelsPerUnitMultiplier; } set { m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); } }
        public float alphaHitTestMinimumThreshold { get { return m_AlphaHitTestMinimumThreshold; } set { m_AlphaHitTestMinimumThreshold = value; } }
        [Obsolete("eventAlphaThreshold has been deprecated. Use eventMinimumAlphaThreshold instead (UnityUpgradable) -> alphaHitTestMinimumThreshold")]
        public float eventAlphaThreshold { get { return 1 - alphaHitTestMinimumThreshold; } set { alphaHitTestMinimumThreshold = 1 - value; } }
        public bool hasBorder { get { Sprite s = activeSprite; return s != null && s.border.sqrMagnitude > 0f; } }
        public float pixelsPerUnit
        {
            get
            {
                float spritePPU = activeSprite != null ? activeSprite.pixelsPerUnit : 100f;
                float refPPU = canvas != null ? canvas.referencePixelsPerUnit : 100f;
                return spritePPU / refPPU;
            }
        }
        public override Texture mainTexture
        {
            get
            {
                Sprite s = activeSprite;
                if (s != null) return s.texture;
                return m_Material != null && m_Material.mainTexture != null ? m_Material.mainTexture : s_WhiteTexture;
            }
        }
        public override Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { base.material = value; }
        }
        public static Material defaultETC1GraphicMaterial { get { return s_ETC1DefaultUI; } }

        public override void SetNativeSize()
        {
            Sprite s = activeSprite;
            if (s == null) return;
            float ppu = pixelsPerUnit;
            float w = s.rect.width / ppu, h = s.rect.height / ppu;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(w, h);
            SetAllDirty();
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { Sprite s = activeSprite; return s == null ? 0f : s.rect.size.x / pixelsPerUnit; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { Sprite s = activeSprite; return s == null ? 0f : s.rect.size.y / pixelsPerUnit; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }

        /// <summary>
        /// Every point counts as a hit here, whereas Unity rejects points where the sprite's alpha
        /// is below alphaHitTestMinimumThreshold when that threshold is above zero.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) { return true; }
        public void OnBeforeSerialize() { }
        public void OnAfterDeserialize() { m_FillAmount = Mathf.Clamp01(m_FillAmount); }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage() { }

        /// <summary>
        /// With no texture, a material that has no main texture gives null here, where Unity falls
        /// back to the white texture.
        /// </summary>
        public override Texture mainTexture { get { return m_Texture != null ? m_Texture : (material != null ? material.mainTexture : s_WhiteTexture); } }
        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get { return m_UVRect; } set { if (m_UVRect == value) return; m_UVRect = value; SetVerticesDirty(); } }

        public override void SetNativeSize()
        {
            Texture tex = mainTexture;
            if (tex == null) return;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(Mathf.RoundToInt(tex.width * uvRect.width), Mathf.RoundToInt(tex.height * uvRect.height));
        }
    }
}
