// Stand-in for Unity's UnityEngine.UI.Mask and RectMask2D: clipping settings only (nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, ICanvasRaycastFilter, IMaterialModifier
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;
        [System.NonSerialized] private Graphic m_Graphic;

        protected Mask() { }

        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public bool showMaskGraphic { get { return m_ShowMaskGraphic; } set { m_ShowMaskGraphic = value; if (graphic != null) graphic.SetMaterialDirty(); } }
        public Graphic graphic { get { return m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>()); } }

        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
        /// <summary>
        /// Returns the base material unchanged; Unity's Mask swaps in a stencil material when the
        /// mask is enabled.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, IClipper, ICanvasRaycastFilter
    {
        [SerializeField] private Vector4 m_Padding;

        protected RectMask2D() { }

        public Vector4 padding { get { return m_Padding; } set { m_Padding = value; } }
        public Rect canvasRect { get { return rectTransform.rect; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera); }
        /// <summary>
        /// Empty here, as are AddClippable and RemoveClippable; Unity computes a clip rect and
        /// passes it to registered clippables.
        /// </summary>
        public virtual void PerformClipping() { }
        public void AddClippable(IClippable clippable) { }
        public void RemoveClippable(IClippable clippable) { }
    }
}
