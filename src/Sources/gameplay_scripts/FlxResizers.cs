/*
 * Provides pointer drag input for the layout editor. FlexDragArea projects the pointer onto the
 * parent's rect plane and reports the world delta between frames. FlexResizeArea takes over
 * ProcessDrag so that it raises ResizeEvent with its corner instead of DragEvent. It also enlarges
 * its corner image during a drag and scales its tap zone with the target's size. FlexResizeHelper
 * turns a corner into direction normals and anchor multipliers and decides whether the cursor is
 * moving the control outward.
 */
using System;
using DI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public enum FlexResizeType
{
    /// <summary>
    /// The editor treats None as a reason to cancel the current gesture.
    /// </summary>
    None = 0,
    DownLeft,
    DownRight,
    UpLeft,
    UpRight
}

public class FlexDragArea : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public event Action<Vector3, PointerEventData> DragEvent;
    public event Action EndDragEvent;

    protected RectTransform rectTransform
    {
        get
        {
            return (RectTransform) transform;
        }
    }

    protected RectTransform parentRectTransform
    {
        get
        {
            return (RectTransform) transform.parent;
        }
    }

    private void GetDragPosition(PointerEventData data, out Vector3 pos)
    {
        FlexResizeHelper.GetWorldCursorPos(parentRectTransform, data, out pos);
    }

    public virtual void OnBeginDrag(PointerEventData data)
    {
        // Stores the start point, so the first OnDrag delta is measured from the press position.
        GetDragPosition(data, out m_lastDragPos);
    }

    public virtual void OnDrag(PointerEventData data)
    {
        Vector3 currentPos;
        GetDragPosition(data, out currentPos);
        // The base point is replaced before dispatch, so each event carries only the movement
        // since the previous frame.
        var delta = currentPos - m_lastDragPos;
        m_lastDragPos = currentPos;
        if (!ProcessDrag(delta, data))
        {
            DragEvent.Call(delta, data);
        }
    }

    public virtual void OnEndDrag(PointerEventData data)
    {
        EndDragEvent.Call();
    }

    protected virtual bool ProcessDrag(Vector3 delta, PointerEventData data)
    {
        // The base class returns false, so a plain drag area always raises DragEvent.
        return false;
    }

    private Vector3 m_lastDragPos;
}

public class FlexResizeArea : FlexDragArea
{
    public event Action<FlexResizeType, Vector3, PointerEventData> ResizeEvent;
    public event Action EndResizeEvent;

    public FlexResizeType resizeType;

    //визуализация курсоров
    public Image cornerImage;
    private static readonly Vector3 CornerScale = new Vector3(1.5f, 1.5f, 1.0f);

    /// <summary>
    /// Records the template's size and this area's own size and offset as baselines for
    /// UpdateTapZone. It must run before UpdateTapZone, because until then the target baseline is
    /// zero and the scale divides by zero.
    /// </summary>
    public void SetupDefaultsFromTemplate(FlexibleInputControlEditor template)
    {
        // восстановить дефолты на случай если их переписали
        m_defaultTargetSize = template.rectTransform.sizeDelta;
        RectTransform rt = rectTransform;
        m_defaultSize = rt.sizeDelta;
        m_defaultOffset = rt.anchoredPosition;
    }

    /// <summary>
    /// Example: with a baseline target of 100×100, offset (40, −40) and size (30, 30), a target of
    /// 200×100 gives scale (2, 1) and offset (80, −40). The size becomes (30+80−40, 30+40−40) =
    /// (70, 30), so the zone grows by as much as its offset moved.
    /// </summary>
    public void UpdateTapZone(RectTransform target)
    {
        var rect = target.rect;

        //посчитать на сколько изменился каждый размер элемента
        float scaleX = rect.width / m_defaultTargetSize.x;
        float scaleY = rect.height/ m_defaultTargetSize.y;

        //обновить сдвиг зоны тапов с учётом изменения размера
        float nx = m_defaultOffset.x * scaleX;
        float ny = m_defaultOffset.y * scaleY;

        RectTransform rt = rectTransform;
        rt.anchoredPosition = new Vector2(nx, ny);

        rt.sizeDelta = new Vector2(m_defaultSize.x + Mathf.Abs(nx) - Mathf.Abs(m_defaultOffset.x),
            m_defaultSize.y + Mathf.Abs(ny) - Mathf.Abs(m_defaultOffset.y));
    }

    private void SetCornerScale(Vector3 scale)
    {
        if(cornerImage != null)
            cornerImage.transform.localScale = scale;
    }

    public override void OnBeginDrag(PointerEventData data)
    {
        SetCornerScale(CornerScale);
        // The corner is scaled up to 1.5 for the length of the drag, and the base class records
        // the start point.
        base.OnBeginDrag(data);
    }

    /// <summary>
    /// The base class is not called here, so a resize area raises EndResizeEvent and never
    /// EndDragEvent.
    /// </summary>
    public override void OnEndDrag(PointerEventData data)
    {
        SetCornerScale(Vector3.one);
        EndResizeEvent.Call();
    }

    /// <summary>
    /// Returning true means a resize area never raises DragEvent.
    /// </summary>
    protected override bool ProcessDrag(Vector3 delta, PointerEventData data)
    {
        ResizeEvent.Call(resizeType, delta, data);
        return true;
    }

    private Vector2 m_defaultSize;
    private Vector2 m_defaultOffset;
    private Vector2 m_defaultTargetSize;
}

public static class FlexResizeHelper
{
    /// <summary>
    /// Up corners give +y, Down corners −y, and None a zero vector; GetHNormal does the same along
    /// x for Right and Left.
    /// </summary>
    public static Vector2 GetVNormal(FlexResizeType resizeType)
    {
        switch (resizeType)
        {
            case FlexResizeType.UpLeft:
            case FlexResizeType.UpRight:
                return new Vector2(0, 1);
            case FlexResizeType.DownRight:
            case FlexResizeType.DownLeft:
                return new Vector2(0,-1);
        }
        return Vector2.zero;
    }

    public static Vector2 GetHNormal(FlexResizeType resizeType)
    {
        switch (resizeType)
        {
            case FlexResizeType.UpRight:
            case FlexResizeType.DownRight:
                return new Vector2(1, 0);
            case FlexResizeType.UpLeft:
            case FlexResizeType.DownLeft:
                return new Vector2(-1, 0);
        }
        return Vector2.zero;
    }

    public static bool GetWorldCursorPos(RectTransform parentTransform, PointerEventData dragData, out Vector3 pos)
    {
        return RectTransformUtility.ScreenPointToWorldPointInRectangle(parentTransform,
            dragData.position,
            dragData.pressEventCamera,
            out pos);
    }

    /// <summary>
    /// The reference point is the center of origin, shifted in world space by half the minimum size
    /// toward the dragged corner. Example: UpRight with center (0, 0), minimum 45 at unit scale and
    /// cursor (30, 10) gives a point at (22.5, 22.5). Then byX is true, byY is false, and the
    /// result is false.
    /// </summary>
    public static bool IsEnlarging(FlexResizeType resizeType, 
        RectTransform origin, 
        RectTransform parent, 
        Vector2 minSize, 
        PointerEventData dragData,
        out bool byX,
        out bool byY)
    {
        //посчитать в каком направлении происходит "увеличение"
        Vector3 draggingPos;
        GetWorldCursorPos(parent, dragData, out draggingPos);

        Vector2 worldCurr = draggingPos;

        Vector2 hNorm = GetHNormal(resizeType);
        Vector2 vNorm = GetVNormal(resizeType);

        Vector2 worldBaseCenter = origin.TransformPoint(origin.rect.center);

        Vector2 snMinSize = origin.TransformVector(minSize);
        worldBaseCenter.x += hNorm.x * snMinSize.x * 0.5f;
        worldBaseCenter.y += vNorm.y * snMinSize.y * 0.5f;

        Vector2 wh = worldCurr - worldBaseCenter;
        byX = (wh.x * hNorm.x) > 0;
        byY = (wh.y * vNorm.y) > 0;

        return byX && byY;
    }

    /// <summary>
    /// Each corner sets two of the four multipliers to 1. On x it picks max for Right and min for
    /// Left; on y it picks max for Up and min for Down.
    /// </summary>
    public static FlexAnchorMultipliers GetAnchorMultipliers(FlexResizeType resizeType)
    {
        var multipliers = new FlexAnchorMultipliers();

        switch (resizeType)
        {
            case FlexResizeType.UpRight:
                {
                    multipliers.multMaxX = 1f;
                    multipliers.multMaxY = 1f;
                    break;
                }
            case FlexResizeType.UpLeft:
                {
                    multipliers.multMinX = 1f;
                    multipliers.multMaxY = 1f;
                    break;
                }
            case FlexResizeType.DownRight:
                {
                    multipliers.multMaxX = 1f;
                    multipliers.multMinY = 1f;
                    break;
                }
            case FlexResizeType.DownLeft:
                {
                    multipliers.multMinX = 1f;
                    multipliers.multMinY = 1f;
                    break;
                }
        }

        return multipliers;
    }
}
