/*
 * Turns UI pointer presses on a RectTransform into a held state with a single down event and a
 * single up event, even when several fingers overlap. Pointer ids are kept in a list; OnDownEvent
 * fires when the first id is added and OnUpEvent when the last one is removed. Update also
 * releases fingers that ended or slid outside the rect, because the event system does not release
 * a pointer just for leaving the zone. Refresh caches the rect and the canvas camera and clears
 * presses; disabling the component or making it untouchable releases everything too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class TouchZone : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public UnityEvent OnDownEvent = new UnityEvent();
    public UnityEvent OnUpEvent = new UnityEvent();

    private readonly List<int> m_pointers = new List<int>();
    private bool m_isTouchable = true;
    private RectTransform m_rectTransform;
    private Camera m_eventCamera;

    public bool isPressed
    {
        get { return m_pointers.Count > 0; }
    }

    private void Awake()
    {
        Refresh();
    }

    private void OnDisable()
    {
        ReleaseAll();
    }

    public void SetTouchable(bool isTouchable)
    {
        m_isTouchable = isTouchable;
        if (!isTouchable)
        {
            ReleaseAll();
        }
    }

    // геометрия зоны могла измениться (перенос контролов) - сбрасываем нажатия и пересчитываем камеру
    public void Refresh()
    {
        m_rectTransform = transform as RectTransform;

        var canvas = GetComponentInParent<Canvas>();
        // Screen-space overlay canvases need a null camera for RectangleContainsScreenPoint; other
        // render modes use the canvas camera.
        m_eventCamera = (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay) ? canvas.worldCamera : null;

        ReleaseAll();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A repeated down from a pointer already held is ignored, so each finger is counted once.
        if (!enabled || !m_isTouchable || m_pointers.Contains(eventData.pointerId))
        {
            return;
        }

        m_pointers.Add(eventData.pointerId);
        if (m_pointers.Count == 1)
        {
            OnDownEvent.Invoke();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Release(eventData.pointerId);
    }

    private void Update()
    {
        if (m_pointers.Count == 0 || m_rectTransform == null)
        {
            return;
        }

        // палец ушёл с зоны - отпускаем
        for (int i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);
            if (!m_pointers.Contains(touch.fingerId))
            {
                continue;
            }

            bool ended = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
            // Touch pointer ids in the event system are the finger ids, which makes this lookup
            // work; mouse pointers never appear in Input touches and are released only by
            // OnPointerUp or ReleaseAll.
            if (ended || !RectTransformUtility.RectangleContainsScreenPoint(m_rectTransform, touch.position, m_eventCamera))
            {
                Release(touch.fingerId);
            }
        }
    }

    private void Release(int pointerId)
    {
        // Up fires only when the id was actually held and was the last one, so stray ups do
        // nothing.
        if (m_pointers.Remove(pointerId) && m_pointers.Count == 0)
        {
            OnUpEvent.Invoke();
        }
    }

    private void ReleaseAll()
    {
        if (m_pointers.Count == 0)
        {
            return;
        }

        // Clears every held pointer but raises a single up event, matching the single down.
        m_pointers.Clear();
        OnUpEvent.Invoke();
    }
}
