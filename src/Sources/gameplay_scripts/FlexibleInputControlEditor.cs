/*
 * Lets the player move and resize an on-screen copy of an input control inside a workspace rect.
 * SetupUsingOriginal copies the original control's rect, sprite, children and minimum size onto
 * the copy. After that, events from FlexDragArea and FlexResizeArea, subscribed while the
 * component is enabled, drive OnDrag and OnResize. A drag moves the transform and then pushes it
 * back inside the parent. A resize shifts anchors by fractions of the parent size and then applies
 * the enlarge-only rule, the minimum size and the border clamp, in that order.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.Math;

public class FlexibleInputControlEditor : MonoBehaviour
{
    /// <summary>
    /// Lower bound for both width and height; SetupUsingOriginal can raise it per axis from the
    /// original's minSizeRect but never below this value.
    /// </summary>
    const float MIN_SIZE = 45.0f;
    const float SIZE_RESERVE = 1.0f;

    public Image targetImage;

    public FlexDragArea dragArea;
    public FlexResizeArea[] resizeAreas;

    /// <summary>
    /// IsFocused treats an alpha of 1 or more as focused, so this value must stay below 1;
    /// otherwise Focus would never bring the control to the front.
    /// </summary>
    public float unfocusedAlpha = 0.5f;

    // задумано для структур данных обнаружения и фильтрации изменений
    [HideInInspector] public bool dirty;
    /// <summary>
    /// Set true only by OnDrag and OnResize and never by ApplyState, so HasChanges can tell user
    /// edits apart from state that was only loaded.
    /// </summary>
    public bool changed { get; private set; }

    // задумано для фильтрации в структурах данных
    public FlexibleInputControlTag flexTag { get; private set; }

    public RectTransform rectTransform
    {
        get
        {
            return (RectTransform)transform;
        }
    }

    private RectTransform parentRectTransform
    {
        get
        {
            return (RectTransform)transform.parent;
        }
    }

    /// <summary>
    /// The tag stays None until SetupUsingOriginal copies it. The CanvasGroup is added if missing
    /// because focus is shown and tested only through its alpha.
    /// </summary>
    void Awake()
    {
        dirty = false;
        changed = false;
        flexTag = FlexibleInputControlTag.None;
        m_minSize = new Vector2(MIN_SIZE, MIN_SIZE);
        m_canvas = gameObject.GetOrAddComponent<CanvasGroup>();
    }

    /// <summary>
    /// dragArea and every entry of resizeAreas must be assigned. OnDisable removes exactly the
    /// handlers added here, so a disabled editor no longer reacts to them.
    /// </summary>
    void OnEnable()
    {
        dragArea.DragEvent += OnDrag;
        dragArea.EndDragEvent += OnEndDrag;
        foreach (var resizeArea in resizeAreas)
        {
            resizeArea.ResizeEvent += OnResize;
            resizeArea.EndResizeEvent += OnEndResize;
        }
    }

    void OnDisable()
    {
        dragArea.DragEvent -= OnDrag;
        dragArea.EndDragEvent -= OnEndDrag;
        foreach (var resizeArea in resizeAreas)
        {
            resizeArea.ResizeEvent -= OnResize;
            resizeArea.EndResizeEvent -= OnEndResize;
        }
    }

    /// <summary>
    /// Only the anchors and anchoredPosition are set, and sizeDelta is kept, so the size follows
    /// from the stored anchors. Marking dirty makes a later save write this state back even if the
    /// user never touches the control.
    /// </summary>
    public void ApplyState(FlexControlStateData state)
    {
        var rt = rectTransform;
        rt.anchorMin = state.anchorMin;
        rt.anchorMax = state.anchorMax;
        rt.anchoredPosition = state.anchoredPosition;

        dirty = true;
    }

    bool IsFocused()
    {
        return m_canvas.alpha >= 1.0f;
    }

    /// <summary>
    /// Raising to the last sibling draws the control above the other editors. It happens only on
    /// the first focused frame, because later frames already have alpha 1.
    /// </summary>
    void Focus()
    {
        if (!IsFocused())
        {
            m_canvas.alpha = 1.0f;
            transform.SetAsLastSibling();
        }
    }

    void Unfocus()
    {
        m_canvas.alpha = unfocusedAlpha;
    }

    public void SetupDefaultsFromTemplate(FlexibleInputControlEditor template)
    {
        // восстановить дефолты на случай если их переписали
        foreach (var ra in resizeAreas)
        {
            ra.SetupDefaultsFromTemplate(template);
        }
    }

    /// <summary>
    /// Parenting to the original's parent without keeping world position lets CopyRectTransformFrom
    /// copy the rect values in the same parent space. The move to newParent then keeps world
    /// position, so the copy appears where the original was; changing this order would misplace it.
    /// </summary>
    public void SetupUsingOriginal(FlexibleInputControl original, Transform newParent)
    {
        // задумано для фильтрации в структурах данных
        flexTag = original.flexTag; 

        //копируем размер элемента
        transform.SetParent(original.transform.parent, false);
        transform.CopyRectTransformFrom(original.transform, true);
        transform.SetParent(newParent, true);

        //копируем картинку из оригинала
        var srcImage = UIUtils.GetFirstAvailableImage(original.gameObject);
        if (srcImage != null)
        {
            targetImage.sprite = srcImage.sprite;
            CopyChilds(targetImage.transform, original.transform);
            // The sprite's native size is applied first, and then the rect values of the source
            // image are copied over it, so its rotation and placement match the original.
            targetImage.SetNativeSize();

            //костыли ротации по Z
            targetImage.transform.CopyRectTransformFrom(srcImage.transform, true);

            FixDoubleNegativeXScale(targetImage.transform);
        }

        // задумано для фильтрации и установки минимальных размеров контрола
        if (original.minSizeRect != null)
        {
            // Example: a minSizeRect 30 wide gives a minimum of 45, while one 80 wide gives 80.
            m_minSize.x = Math.Max(MIN_SIZE, original.minSizeRect.GetWidth());
            m_minSize.y = Math.Max(MIN_SIZE, original.minSizeRect.GetHeight());
        }

        //обновить тач-зоны, если элемент получил новые размеры
        UpdateResizeAreasTapZones();
        // The editor starts unfocused at unfocusedAlpha and is activated only after all its
        // geometry is set.
        Unfocus();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// When the copied image has a negative X scale, each direct child that also has a negative X
    /// scale is made positive, so that child is mirrored only by its parent.
    /// </summary>
    private void FixDoubleNegativeXScale(Transform targetTransform)
    {
        if (targetTransform.localScale.x < 0)
        {
            foreach (Transform child in targetTransform)
            {
                var scale = child.transform.localScale;
                if (scale.x < 0)
                {
                    scale.x = -scale.x;
                    child.transform.localScale = scale;
                }
            }
        }
    }

    // задумано для показа картинки из спрайтов предыдущих состояний
    private void CopyChilds(Transform target, Transform source)
    {
        // Each direct child of source is cloned under target, keeping its local transform values.
        foreach (Transform child in source)
            Instantiate(child, target, false);
    }

    bool IsOutOfTheScreen(PointerEventData dragData)
    {
        // The pointer counts as outside when the parent workspace object is not among the objects
        // it hovers.
        return !dragData.hovered.Contains(parentRectTransform.gameObject);
    }

    void OnEndDrag()
    {
        Unfocus();
    }

    void OnDrag(Vector3 delta, PointerEventData dragData)
    {
        // Inside the workspace the control gets focus, moves by the world delta and is clamped.
        // Outside, it only fades and does not move.
        if (!IsOutOfTheScreen(dragData))
        {
            Focus();
            transform.position += delta;
            dirty = true;
            changed = true;

            ConstrainPositionAtWorkspaceBorders();
        }
        else
        {
            Unfocus();
        }
    }

    /// <summary>
    /// Converts this control's corners into parent-local space. When a corner is past the parent
    /// rect, it moves that side's anchor by the overflow as a fraction of the parent size. Example:
    /// parent width 1000, right edge 20 past xMax gives cropping (−20−1)/1000 = −0.021 on
    /// anchorMax.x.
    /// </summary>
    void ConstrainResizeAtWorkspaceBorders()
    {
        var rt = rectTransform;

        float pw = parentRectTransform.GetWidth();
        float ph = parentRectTransform.GetHeight();

        var lRt = rt.rect;
        var lPt = parentRectTransform.rect;

        var localRtBottomLeft = rt.LocalToLocalPoint(parentRectTransform, new Vector2(lRt.xMin, lRt.yMin));
        var localRtTopRight = rt.LocalToLocalPoint(parentRectTransform, new Vector2(lRt.xMax, lRt.yMax));

        if (localRtTopRight.x > lPt.xMax)
        {
            float cropping = (lPt.xMax - localRtTopRight.x - 1) / pw;
            var al = rt.anchorMax;
            rt.anchorMax = new Vector2(al.x + cropping, al.y);
        }

        if (localRtTopRight.y > lPt.yMax)
        {
            float cropping = (lPt.yMax - localRtTopRight.y + 1) / ph;
            var al = rt.anchorMax;
            rt.anchorMax = new Vector2(al.x, al.y + cropping);
        }

        if (localRtBottomLeft.x < lPt.xMin)
        {
            float cropping = (lPt.xMin - localRtBottomLeft.x + 1) / pw;
            var al = rt.anchorMin;
            rt.anchorMin = new Vector2(al.x + cropping, al.y);
        }


        if (localRtBottomLeft.y < lPt.yMin)
        {
            float cropping = (lPt.yMin - localRtBottomLeft.y - 1) / ph;
            var al = rt.anchorMin;
            rt.anchorMin = new Vector2(al.x, al.y + cropping);
        }
    }

    /// <summary>
    /// Converts the parent's corners into this control's local space and builds a shift that brings
    /// an overflowing edge back inside with a margin of 1 unit. Example: xMax 510 against a parent
    /// edge at 500 gives correction.x = −11. The min-side checks run last, so if the control is
    /// wider than the parent, the left or bottom edge wins.
    /// </summary>
    void ConstrainPositionAtWorkspaceBorders()
    {
        var rt = rectTransform;

        var lRt = rt.rect;
        var lPt = parentRectTransform.rect;

        var localPtBottomLeft = parentRectTransform.LocalToLocalPoint(rt, new Vector2(lPt.xMin, lPt.yMin));
        var localPtTopRight = parentRectTransform.LocalToLocalPoint(rt, new Vector2(lPt.xMax, lPt.yMax));

        Vector3 correction = Vector3.zero;

        if (lRt.xMax > localPtTopRight.x)
        {
            correction.x = localPtTopRight.x - lRt.xMax - 1;
        }

        if (lRt.yMax > localPtTopRight.y)
        {
            correction.y = localPtTopRight.y - lRt.yMax - 1;
        }

        if (lRt.xMin < localPtBottomLeft.x)
        {
            correction.x = (localPtBottomLeft.x - lRt.xMin + 1);
        }

        if (lRt.yMin < localPtBottomLeft.y)
        {
            correction.y = (localPtBottomLeft.y - lRt.yMin + 1);
        }

        if (correction.sqrMagnitude > 0)
        {
            var crt = rectTransform;
            crt.localPosition += correction;
        }
    }

    /// <summary>
    /// Clearing pointerDrag stops the event system from routing the rest of this gesture to the
    /// drag area.
    /// </summary>
    void CancelDrag(PointerEventData dragData)
    {
        dragData.pointerDrag = null;

        UpdateResizeAreasTapZones();
    }

    void UpdateResizeAreasTapZones()
    {
        RectTransform target = rectTransform;

        //обновить размер тач-зоны
        foreach (var ra in resizeAreas)
        {
            ra.UpdateTapZone(target);
        }
    }

    void OnEndResize()
    {
        Unfocus();
        UpdateResizeAreasTapZones();
    }

    /// <summary>
    /// A None corner or a parent with zero size ends the gesture; the size check keeps the
    /// divisions below from dividing by zero. A frame whose pointer is outside the workspace is
    /// ignored.
    /// </summary>
    void OnResize(FlexResizeType resizeType, Vector3 worldDelta, PointerEventData dragData)
    {
        if (resizeType == FlexResizeType.None)
        {
            CancelDrag(dragData);
            return;
        }

        if (IsOutOfTheScreen(dragData))
            return;

        var pt = parentRectTransform;

        float pw = pt.GetWidth();
        float ph = pt.GetHeight();
        if (pw <= 0 || ph <= 0)
        {
            CancelDrag(dragData);
            return;
        }

        dirty = true;
        changed = true;

        //передвинуть углы, если они не вышли за границы
        Focus();
        // Turns the world delta into an anchor fraction: a parent of 1000×500 with a local delta
        // of (50, 25) gives (0.05, 0.05).
        var pivotless = pt.InverseTransformVector(worldDelta);
        pivotless.x /= pw;
        pivotless.y /= ph;

        RectTransform target = rectTransform;

        var storedAnchorMax = target.anchorMax;
        var storedAnchorMin = target.anchorMin;

        // The multipliers choose which anchor parts move: UpRight moves anchorMax x and y,
        // DownLeft moves anchorMin x and y, and the mixed corners move one of each.
        var mult = FlexResizeHelper.GetAnchorMultipliers(resizeType);

        target.anchorMax += new Vector2(mult.multMaxX * pivotless.x, mult.multMaxY * pivotless.y);
        target.anchorMin += new Vector2(mult.multMinX * pivotless.x, mult.multMinY * pivotless.y);

        // The anchors from before this frame are passed in so that axes the enlarge-only rule
        // rejects can be put back. The minimum size and then the border clamp must run after that
        // revert.
        ApplyEnlargeConstraints(resizeType, dragData, storedAnchorMin, storedAnchorMax);

        //ограничить минимальный размер
        ApplyMinSizeConstraints(pw, ph, ref mult);

        // строгое наложение клиппинга в области гейм-воркспейса
        ConstrainResizeAtWorkspaceBorders();
    }

    /// <summary>
    /// Example: minimum 45, width 40, parent width 1000 gives scalingX (1+45−40)/1000 = 0.006,
    /// added on the side being dragged. Growing the control sets m_enlargeOnly, so later resize
    /// frames are limited until the pointer moves outward again.
    /// </summary>
    void ApplyMinSizeConstraints(float parentWidth, float parentHeight, ref FlexAnchorMultipliers mult)
    {
        RectTransform target = rectTransform;

        float scalingX = 0;
        float scalingY = 0;
        if (target.GetWidth() < m_minSize.x)
        {
            scalingX = (1.0f + m_minSize.x - target.GetWidth()) / parentWidth;
        }

        if (target.GetHeight() < m_minSize.y)
        {
            scalingY = (1.0f + m_minSize.y - target.GetHeight()) / parentHeight;
        }

        if (scalingX > 0 || scalingY > 0)
        {
            m_enlargeOnly = true;
            target.anchorMax += new Vector2(scalingX * mult.multMaxX, scalingY * mult.multMaxY);
            target.anchorMin -= new Vector2(scalingX * mult.multMinX, scalingY * mult.multMinY);
        }
    }

    /// <summary>
    /// While m_enlargeOnly is set, an axis keeps this frame's new anchors only if the cursor is
    /// past the minimum-size point on that axis toward the dragged corner; otherwise that axis gets
    /// back its stored values. Once both axes pass, the flag clears.
    /// </summary>
    void ApplyEnlargeConstraints(FlexResizeType resizeType, PointerEventData dragData, Vector2 storedAnchorMin, Vector2 storedAnchorMax)
    {
        if (m_enlargeOnly)
        {
            RectTransform target = rectTransform;
            bool byX, byY;
            if (!FlexResizeHelper.IsEnlarging(resizeType, target, parentRectTransform, m_minSize, dragData, out byX, out byY))
            {
                if (byX)
                {
                    storedAnchorMin.x = target.anchorMin.x;
                    storedAnchorMax.x = target.anchorMax.x;
                }

                if (byY)
                {
                    storedAnchorMin.y = target.anchorMin.y;
                    storedAnchorMax.y = target.anchorMax.y;
                }

                //применить исходные значения отвергнутых углов
                target.anchorMax = storedAnchorMax;
                target.anchorMin = storedAnchorMin;
            }
            else
            {
                m_enlargeOnly = false;
            }
        }
    }

    private Vector2 m_minSize;
    private CanvasGroup m_canvas;
    /// <summary>
    /// Set by ApplyMinSizeConstraints and cleared by ApplyEnlargeConstraints, so its value carries
    /// over between OnResize calls.
    /// </summary>
    private bool m_enlargeOnly = false;
}
