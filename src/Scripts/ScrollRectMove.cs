/*
 * Scrolls the first ScrollRect found on this object or its children at a constant normalized speed
 * per second, pausing while a drag that began on this object is in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using  UnityEngine.EventSystems;

public class ScrollRectMove : MonoBehaviour, IEndDragHandler, IBeginDragHandler
{
    public Vector2 speed;

    private ScrollRect m_scollRect = null;
    private bool m_isDrag = false;

    private void Awake()
    {
        m_scollRect = GetComponentInChildren<ScrollRect>();
    }

    private void Update()
    {
        if (!m_isDrag && speed != Vector2.zero)
        {
            // Speed is in normalized units per second, so it is scaled by the frame time.
            m_scollRect.normalizedPosition += speed * Time.deltaTime;
        }    
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        m_isDrag = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        m_isDrag = false;
    }
}
