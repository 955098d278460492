// Stand-in for Unity's UnityEngine.UI.LayoutRebuilder and LayoutUtility: immediate layout passes over a RectTransform subtree.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class LayoutRebuilder : ICanvasElement
    {
        /// <summary>
        /// Unlike Unity's pooled rebuilders, this stub never sets this field, so transform is null
        /// and IsDestroyed is true unless something else assigns it.
        /// </summary>
        private RectTransform m_ToRebuild;

        public Transform transform { get { return m_ToRebuild; } }
        public bool IsDestroyed() { return m_ToRebuild == null; }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            PerformLayoutControl(layoutRoot, c => c.SetLayoutHorizontal());
            PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputVertical());
            PerformLayoutControl(layoutRoot, c => c.SetLayoutVertical());
        }

        // Unity rebuilds marked layouts before the next render; the stand-in records nothing and lets ForceRebuildLayoutImmediate do the work.
        public static void MarkLayoutForRebuild(RectTransform rect) { }

        public void Rebuild(CanvasUpdate executing) { if (executing == CanvasUpdate.Layout) ForceRebuildLayoutImmediate(m_ToRebuild); }
        public void LayoutComplete() { }
        public void GraphicUpdateComplete() { }

        private static bool Active(Component c) { return !(c is Behaviour b) || b.isActiveAndEnabled; }

        private static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            var controllers = new List<ILayoutController>();
            foreach (ILayoutController c in rect.GetComponents<ILayoutController>()) if (Active((Component)c)) controllers.Add(c);
            foreach (ILayoutController c in controllers) if (c is ILayoutSelfController) action(c);
            foreach (ILayoutController c in controllers) if (!(c is ILayoutSelfController)) action(c);
            // Children are always visited, even when this rect has no active controllers; Unity
            // skips such a subtree and leaves deeper controllers to be rebuilt as their own roots.
            for (int i = 0; i < rect.childCount; i++) PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
        }

        private static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            // Recursion here always descends; Unity only descends into children when this rect has
            // an active layout element or a layout group.
            for (int i = 0; i < rect.childCount; i++) PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
            foreach (ILayoutElement e in rect.GetComponents<ILayoutElement>()) if (Active((Component)e)) action(e);
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect); }
        public static float GetPreferredSize(RectTransform rect, int axis) { return axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect); }
        public static float GetFlexibleSize(RectTransform rect, int axis) { return axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect); }
        public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0); }
        public static float GetPreferredWidth(RectTransform rect) { return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0)); }
        public static float GetFlexibleWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleWidth, 0); }
        public static float GetMinHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.minHeight, 0); }
        public static float GetPreferredHeight(RectTransform rect) { return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0)); }
        public static float GetFlexibleHeight(RectTransform rect) { return GetLayoutProperty(rect, e => e.flexibleHeight, 0); }

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            ILayoutElement dummy;
            return GetLayoutProperty(rect, property, defaultValue, out dummy);
        }

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (ILayoutElement e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(e);
                if (prop < 0) continue;
                if (priority > maxPriority) { min = prop; maxPriority = priority; source = e; }
                else if (prop > min) { min = prop; source = e; }
            }
            return min;
        }
    }
}
