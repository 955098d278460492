// Stand-in for Unity's UnityEngine.EventSystems.EventSystem, BaseInputModule/StandaloneInputModule and BaseRaycaster: selection and pointer-over state.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        // Set by the host to say whether the pointer is currently over UI.
        internal bool m_PointerOverGameObject;

        // Unity scenes carry an EventSystem object; with no scene data the stand-in makes one (kept across scene loads) on first use.
        public static EventSystem current
        {
            get
            {
                m_EventSystems.RemoveAll(e => e == null);
                if (m_EventSystems.Count == 0)
                {
                    var go = new GameObject("EventSystem");
                    EventSystem es = go.AddComponent<EventSystem>();
                    go.AddComponent<StandaloneInputModule>();
                    DontDestroyOnLoad(go);
                    if (!m_EventSystems.Contains(es)) m_EventSystems.Add(es);
                }
                return m_EventSystems[0];
            }
            set
            {
                int i = m_EventSystems.IndexOf(value);
                if (i > 0) { m_EventSystems.RemoveAt(i); m_EventSystems.Insert(0, value); }
            }
        }

        // The current EventSystem without creating one (for use inside lifecycle callbacks).
        internal static EventSystem currentOrNull { get { m_EventSystems.RemoveAll(e => e == null); return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; } }

        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public GameObject lastSelectedGameObject { get { return null; } }
        public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }
        /// <summary>
        /// Always true here, whereas Unity reports whether the application has focus.
        /// </summary>
        public bool isFocused { get { return true; } }

        private BaseEventData baseEventDataCache { get { return m_DummyData ?? (m_DummyData = new BaseEventData(this)); } }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, baseEventDataCache); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard) return;
            if (selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        /// <summary>
        /// Both overloads return the flag the host sets, whatever the pointer id; Unity asks the
        /// current input module instead.
        /// </summary>
        public bool IsPointerOverGameObject() { return m_PointerOverGameObject; }
        public bool IsPointerOverGameObject(int pointerId) { return m_PointerOverGameObject; }
        /// <summary>
        /// No raycasters are queried, so the list always comes back empty; Unity fills it with
        /// sorted hits from the active raycasters.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
        /// <summary>
        /// Does nothing here; Unity rebuilds its list of input modules from the components on this
        /// GameObject.
        /// </summary>
        public void UpdateModules() { }

        protected override void OnEnable() { base.OnEnable(); if (!m_EventSystems.Contains(this)) m_EventSystems.Add(this); }
        protected override void OnDisable() { m_EventSystems.Remove(this); base.OnDisable(); }
        protected override void Start() { base.Start(); if (firstSelectedGameObject != null) SetSelectedGameObject(firstSelectedGameObject); }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public virtual void Process() { }
        public virtual bool IsPointerOverGameObject(int pointerId) { return eventSystem != null && eventSystem.IsPointerOverGameObject(pointerId); }
    }

    public abstract class PointerInputModule : BaseInputModule { }

    public class StandaloneInputModule : PointerInputModule
    {
        public string horizontalAxis { get; set; } = "Horizontal";
        public string verticalAxis { get; set; } = "Vertical";
        public string submitButton { get; set; } = "Submit";
        public string cancelButton { get; set; } = "Cancel";
        public bool forceModuleActive { get; set; }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
