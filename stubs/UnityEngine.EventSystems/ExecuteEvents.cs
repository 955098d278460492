// Stand-in for Unity's UnityEngine.EventSystems.ExecuteEvents: delivers an event to the handler components on a GameObject.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T)) throw new System.ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            return data as T;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);

        private static void GetEventList<T>(GameObject go, List<IEventSystemHandler> results) where T : IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) results.Add((IEventSystemHandler)c);
        }

        // GameObjects whose click is being delivered to all their handlers right now (so a Button/Toggle does not re-deliver it).
        private static readonly List<GameObject> s_ClickTargets = new List<GameObject>();

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = new List<IEventSystemHandler>();
            GetEventList<T>(target, handlers);
            bool click = typeof(T) == typeof(IPointerClickHandler);
            // Unity keeps no such record. The target stays listed until every handler has run,
            // even when one throws, so ExecuteClickOnOthers skips it and the click is not
            // delivered twice.
            if (click) s_ClickTargets.Add(target);
            try
            {
                foreach (IEventSystemHandler h in handlers)
                {
                    try { functor((T)h, eventData); }
                    catch (System.Exception e) { Debug.LogException(e); }
                }
            }
            finally { if (click) s_ClickTargets.RemoveAt(s_ClickTargets.Count - 1); }
            return handlers.Count > 0;
        }

        // Used by Button/Toggle.OnPointerClick when the host clicks them directly: the GameObject's other click handlers get the click too.
        internal static void ExecuteClickOnOthers(GameObject target, PointerEventData eventData, Component except)
        {
            if (target == null || s_ClickTargets.Contains(target)) return;
            var handlers = new List<IEventSystemHandler>();
            GetEventList<IPointerClickHandler>(target, handlers);
            // The component that forwarded the click is left out so it is not called again. The
            // target is listed during the loop so that forwarding started by the other handlers
            // stops at the check above.
            handlers.RemoveAll(h => ReferenceEquals(h, except));
            if (handlers.Count == 0) return;
            s_ClickTargets.Add(target);
            try
            {
                foreach (IEventSystemHandler h in handlers)
                {
                    try { ((IPointerClickHandler)h).OnPointerClick(eventData); }
                    catch (System.Exception e) { Debug.LogException(e); }
                }
            }
            finally { s_ClickTargets.RemoveAt(s_ClickTargets.Count - 1); }
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
                if (eventData != null && eventData.used) break;
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            var handlers = new List<IEventSystemHandler>();
            GetEventList<T>(go, handlers);
            return handlers.Count > 0;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}
