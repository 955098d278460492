// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: colour, material, raycast target, dirty flags, cross-fades.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        protected static Material s_DefaultUI;
        protected static Texture2D s_WhiteTexture;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Vector4 m_RaycastPadding;

        [NonSerialized] private RectTransform m_RectTransform;
        [NonSerialized] private CanvasRenderer m_CanvasRenderer;
        [NonSerialized] private Canvas m_Canvas;
        [NonSerialized] private bool m_VertsDirty, m_MaterialDirty;
        [NonSerialized] protected UnityAction m_OnDirtyLayoutCallback, m_OnDirtyVertsCallback, m_OnDirtyMaterialCallback;

        protected Graphic() { }

        /// <summary>
        /// Null here, because s_DefaultUI is never assigned in this stub; Unity lazily loads its
        /// default canvas material. The same goes for the white texture behind mainTexture.
        /// </summary>
        public static Material defaultGraphicMaterial { get { return s_DefaultUI; } }
        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public Vector4 raycastPadding { get { return m_RaycastPadding; } set { m_RaycastPadding = value; } }
        public int depth { get { return 0; } }
        public RectTransform rectTransform { get { return m_RectTransform ?? (m_RectTransform = transform as RectTransform); } }
        public Canvas canvas { get { return m_Canvas != null ? m_Canvas : (m_Canvas = GetComponentInParent<Canvas>()); } }
        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null) m_CanvasRenderer = GetComponent<CanvasRenderer>();
                if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering
        {
            get
            {
                Material m = material;
                foreach (IMaterialModifier mod in GetComponents<IMaterialModifier>()) m = mod.GetModifiedMaterial(m);
                return m;
            }
        }
        public virtual Texture mainTexture { get { return s_WhiteTexture; } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty()
        {
            if (!IsActive()) return;
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            if (m_OnDirtyLayoutCallback != null) m_OnDirtyLayoutCallback();
        }
        public virtual void SetVerticesDirty()
        {
            if (!IsActive()) return;
            // Only sets a flag: unlike Unity, nothing is registered for a graphic rebuild, so the
            // geometry and material are refreshed only when Rebuild is called directly.
            m_VertsDirty = true;
            if (m_OnDirtyVertsCallback != null) m_OnDirtyVertsCallback();
        }
        public virtual void SetMaterialDirty()
        {
            if (!IsActive()) return;
            m_MaterialDirty = true;
            if (m_OnDirtyMaterialCallback != null) m_OnDirtyMaterialCallback();
        }

        public void RegisterDirtyLayoutCallback(UnityAction action) { m_OnDirtyLayoutCallback += action; }
        public void UnregisterDirtyLayoutCallback(UnityAction action) { m_OnDirtyLayoutCallback -= action; }
        public void RegisterDirtyVerticesCallback(UnityAction action) { m_OnDirtyVertsCallback += action; }
        public void UnregisterDirtyVerticesCallback(UnityAction action) { m_OnDirtyVertsCallback -= action; }
        public void RegisterDirtyMaterialCallback(UnityAction action) { m_OnDirtyMaterialCallback += action; }
        public void UnregisterDirtyMaterialCallback(UnityAction action) { m_OnDirtyMaterialCallback -= action; }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (m_VertsDirty) { UpdateGeometry(); m_VertsDirty = false; }
            if (m_MaterialDirty) { UpdateMaterial(); m_MaterialDirty = false; }
        }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        protected virtual void UpdateMaterial() { }
        protected virtual void UpdateGeometry()
        {
            // The built vertex data is thrown away here; Unity fills a mesh from it and passes it
            // to the CanvasRenderer.
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (IMeshModifier mod in GetComponents<IMeshModifier>()) mod.ModifyMesh(vh);
        }
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public virtual void SetNativeSize() { }
        /// <summary>
        /// Ignores the point and the camera, whereas Unity also checks ICanvasRaycastFilter
        /// components and CanvasGroups up the hierarchy.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled && raycastTarget; }
        /// <summary>
        /// The point here and the rect below come back unadjusted; Unity snaps them to pixels when
        /// the canvas is pixel perfect.
        /// </summary>
        public Vector2 PixelAdjustPoint(Vector2 point) { return point; }
        public Rect GetPixelAdjustedRect() { return rectTransform != null ? rectTransform.rect : new Rect(); }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }
        /// <summary>
        /// Applies the colour at once, ignoring duration and ignoreTimeScale, where Unity tweens it
        /// over time; CrossFadeAlpha below does the same with alpha.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color c = canvasRenderer.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            canvasRenderer.SetColor(c);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }

        public virtual void OnCullingChanged() { }

        protected override void OnEnable() { base.OnEnable(); m_Canvas = null; SetAllDirty(); }
        protected override void OnDisable() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); base.OnDisable(); }
        protected override void OnTransformParentChanged() { base.OnTransformParentChanged(); m_Canvas = null; SetAllDirty(); }
        protected override void OnCanvasHierarchyChanged() { base.OnCanvasHierarchyChanged(); m_Canvas = null; }
        protected override void OnRectTransformDimensionsChange() { if (isActiveAndEnabled) { SetVerticesDirty(); SetLayoutDirty(); } }
        protected override void OnDidApplyAnimationProperties() { SetAllDirty(); }

        bool ICanvasElement.IsDestroyed() { return IsDestroyed(); }
        Transform ICanvasElement.transform { get { return transform; } }
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_Maskable = true;
        [SerializeField] private CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
        [NonSerialized] protected bool m_ShouldRecalculateStencil = true;
        [NonSerialized] protected Material m_MaskMaterial;
        [NonSerialized] protected int m_StencilValue;

        public CullStateChangedEvent onCullStateChanged { get { return m_OnCullStateChanged; } set { m_OnCullStateChanged = value; } }
        public bool maskable { get { return m_Maskable; } set { if (m_Maskable == value) return; m_Maskable = value; SetMaterialDirty(); } }
        public bool isMaskingGraphic { get; set; }

        /// <summary>
        /// Returns the material unchanged, whereas Unity substitutes a stencil material when the
        /// graphic is under a mask.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
        public virtual void SetClipSoftness(Vector2 clipSoftness) { }
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { m_ShouldRecalculateStencil = true; SetMaterialDirty(); }
        GameObject IClippable.gameObject { get { return gameObject; } }
        RectTransform IClippable.rectTransform { get { return rectTransform; } }
    }
}
