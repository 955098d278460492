// Stand-in for Unity's UnityEngine.UI interfaces and canvas-update plumbing (ICanvasElement, IMaterialModifier, IMeshModifier, ILayout*, CanvasUpdateRegistry).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMeshModifier
    {
        [System.Obsolete("use IMeshModifier.ModifyMesh (VertexHelper verts) instead", false)]
        void ModifyMesh(Mesh mesh);
        void ModifyMesh(VertexHelper verts);
    }
    public interface IMaskable { void RecalculateMasking(); }
    public interface IClippable
    {
        GameObject gameObject { get; }
        void RecalculateClipping();
        RectTransform rectTransform { get; }
        void Cull(Rect clipRect, bool validRect);
        void SetClipRect(Rect value, bool validRect);
        void SetClipSoftness(Vector2 clipSoftness);
    }
    public interface IClipper { void PerformClipping(); }

    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    /// <summary>
    /// Elements are only stored here: none is ever rebuilt, both IsRebuilding checks always report
    /// false, and the Try methods return true even for an element already queued, where Unity
    /// returns false.
    /// </summary>
    public class CanvasUpdateRegistry
    {
        private static readonly CanvasUpdateRegistry s_Instance = new CanvasUpdateRegistry();
        private readonly List<ICanvasElement> m_Layout = new List<ICanvasElement>(), m_Graphic = new List<ICanvasElement>();
        protected CanvasUpdateRegistry() { }
        public static CanvasUpdateRegistry instance { get { return s_Instance; } }
        public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element) { if (!s_Instance.m_Layout.Contains(element)) s_Instance.m_Layout.Add(element); }
        public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element) { RegisterCanvasElementForLayoutRebuild(element); return true; }
        public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element) { if (!s_Instance.m_Graphic.Contains(element)) s_Instance.m_Graphic.Add(element); }
        public static bool TryRegisterCanvasElementForGraphicRebuild(ICanvasElement element) { RegisterCanvasElementForGraphicRebuild(element); return true; }
        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element) { s_Instance.m_Layout.Remove(element); s_Instance.m_Graphic.Remove(element); }
        public static bool IsRebuildingLayout() { return false; }
        public static bool IsRebuildingGraphics() { return false; }
    }
}
