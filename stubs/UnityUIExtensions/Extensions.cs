// Stand-in for the Unity UI Extensions package (UnityEngine.UI.Extensions): UILineRenderer points, HorizontalScrollSnap pages, UI_InfiniteScroll.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class UIPrimitiveBase : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public override Texture mainTexture { get { return m_Sprite != null ? m_Sprite.texture : s_WhiteTexture; } }
    }

    /// <summary>
    /// No line mesh is built from Points here, unlike the package, which draws the segments in
    /// OnPopulateMesh.
    /// </summary>
    public class UILineRenderer : UIPrimitiveBase
    {
        [SerializeField] private Vector2[] m_points = new Vector2[0];
        [SerializeField] private float lineThickness = 2;
        public bool RelativeSize;
        public bool LineList;
        public bool LineCaps;
        public int BezierSegmentsPerCurve = 10;

        public Vector2[] Points { get { return m_points; } set { if (m_points == value) return; m_points = value; SetAllDirty(); } }
        public float LineThickness { get { return lineThickness; } set { lineThickness = value; SetAllDirty(); } }
    }

    public class SelectionChangeStartEvent : UnityEvent { }
    public class SelectionPageChangedEvent : UnityEvent<int> { }
    public class SelectionChangeEndEvent : UnityEvent<int> { }

    [RequireComponent(typeof(ScrollRect))]
    public class ScrollSnapBase : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        internal RectTransform _screensContainer;
        internal ScrollRect _scroll_rect;
        internal int _currentPage;
        public int StartingScreen;
        public GameObject[] ChildObjects = new GameObject[0];
        public float transitionSpeed = 7.5f;
        public bool UseHardSwipe;
        public bool UseFastSwipe;
        public SelectionChangeStartEvent OnSelectionChangeStartEvent = new SelectionChangeStartEvent();
        public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();
        public SelectionChangeEndEvent OnSelectionChangeEndEvent = new SelectionChangeEndEvent();

        public int CurrentPage
        {
            get { return _currentPage; }
            internal set
            {
                if (value == _currentPage || value < 0 || value >= ChildObjects.Length) return;
                _currentPage = value;
                OnSelectionPageChangedEvent.Invoke(_currentPage);
            }
        }

        protected virtual void Awake()
        {
            _scroll_rect = GetComponent<ScrollRect>();
            _screensContainer = _scroll_rect != null ? _scroll_rect.content : null;
            RefreshChildObjects();
        }

        protected virtual void Start() { GoToScreen(StartingScreen); }

        internal void RefreshChildObjects()
        {
            if (_screensContainer == null) { ChildObjects = new GameObject[0]; return; }
            var list = new List<GameObject>();
            foreach (Transform t in _screensContainer) list.Add(t.gameObject);
            ChildObjects = list.ToArray();
        }

        private float PageWidth { get { RectTransform r = transform as RectTransform; return r != null ? r.rect.width : 0f; } }

        public void GoToScreen(int screenIndex, bool pagination = false)
        {
            if (ChildObjects.Length == 0 || screenIndex < 0 || screenIndex >= ChildObjects.Length) return;
            OnSelectionChangeStartEvent.Invoke();
            CurrentPage = screenIndex;
            // Jumps the container to the page at once, unlike the package, which eases it there
            // over frames at transitionSpeed.
            if (_screensContainer != null) _screensContainer.anchoredPosition = new Vector2(-screenIndex * PageWidth, _screensContainer.anchoredPosition.y);
            OnSelectionChangeEndEvent.Invoke(_currentPage);
        }
        public void NextScreen() { GoToScreen(_currentPage + 1); }
        public void PreviousScreen() { GoToScreen(_currentPage - 1); }

        public void AddChild(GameObject GO) { AddChild(GO, false); }
        public void AddChild(GameObject GO, bool WorldPositionStays)
        {
            if (GO == null || _screensContainer == null) return;
            GO.transform.SetParent(_screensContainer, WorldPositionStays);
            RefreshChildObjects();
        }
        public void RemoveChild(int index, out GameObject ChildRemoved) { RemoveChild(index, false, out ChildRemoved); }
        public void RemoveChild(int index, bool WorldPositionStays, out GameObject ChildRemoved)
        {
            ChildRemoved = null;
            if (_screensContainer == null || index < 0 || index >= _screensContainer.childCount) return;
            ChildRemoved = _screensContainer.GetChild(index).gameObject;
            ChildRemoved.transform.SetParent(null, WorldPositionStays);
            RefreshChildObjects();
            if (_currentPage > ChildObjects.Length - 1) CurrentPage = ChildObjects.Length - 1;
        }
        public void RemoveAllChildren(out GameObject[] ChildrenRemoved) { RemoveAllChildren(false, out ChildrenRemoved); }
        public void RemoveAllChildren(bool WorldPositionStays, out GameObject[] ChildrenRemoved)
        {
            ChildrenRemoved = (GameObject[])ChildObjects.Clone();
            foreach (GameObject go in ChildrenRemoved) go.transform.SetParent(null, WorldPositionStays);
            ChildObjects = new GameObject[0];
            _currentPage = 0;
        }

        /// <summary>
        /// The drag callbacks do nothing here, unlike the package, where dragging moves the pages
        /// and ending a drag snaps to a page.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class HorizontalScrollSnap : ScrollSnapBase { }
    public class VerticalScrollSnap : ScrollSnapBase { }

    [RequireComponent(typeof(ScrollRect))]
    public class UI_InfiniteScroll : MonoBehaviour
    {
        public bool InitByUser;
        protected ScrollRect _scrollRect;
        private bool _initialized;

        protected virtual void Awake() { if (!InitByUser) Init(); }

        /// <summary>
        /// Only finds the ScrollRect here, unlike the package, which also sets up the items and
        /// wraps them as the view scrolls.
        /// </summary>
        public void Init()
        {
            _scrollRect = GetComponent<ScrollRect>();
            _initialized = _scrollRect != null && _scrollRect.content != null;
        }
    }
}
