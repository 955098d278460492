/*
 * Shrinks and insets a RectTransform as its parent's aspect narrows from 16:9 toward 4:3,
 * recomputing on enable and whenever its own dimensions change. Scale follows the parent aspect
 * divided by 16:9, capped at 1, while the offsets blend from zero at 16:9 to the two stored offset
 * vectors at 4:3. The tracker marks scale and size delta as driven, and a flag stops the offset
 * writes, which change dimensions again, from re-entering the update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[AddComponentMenu("Layout/HackAspectRatioScaler", 143)]
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
[DisallowMultipleComponent]
public class HackAspectRatioScaler : UIBehaviour, ILayoutSelfController, ILayoutController
{
    public const float FOUR_BY_THREE_ASPECT_VALUE = 4f/3f;
    public const float SIXTEEN_BY_NINE_ASPECT_VALUE = 16f/9f;

    private RectTransform m_Rect;
    private DrivenRectTransformTracker m_Tracker;
    /// <summary>
    /// Set for the duration of UpdateRect so the dimension-change callback it triggers returns at
    /// once.
    /// </summary>
    private bool m_inUpdateRect;

    [HideInInspector]
    public Vector2 lowerLeftOffset = new Vector2(-152.1952f, 128.6252f);
    [HideInInspector]
    public Vector2 upperRightOffset = new Vector2(168.8048f, -128.6248f);

    private RectTransform rectTransform
    {
        get
        {
            if (m_Rect == null)
                m_Rect = GetComponent<RectTransform>();
            return m_Rect;
        }
    }
    
    /// <summary>
    /// The context-menu entry lets the inspector rerun the scaling by calling OnEnable directly.
    /// </summary>
    [ContextMenu("Force scale")]
    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateRect();
    }

    protected override void OnDisable()
    {
        m_Tracker.Clear();
        LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        base.OnDisable();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        UpdateRect();
    }

    private void UpdateRect()
    {
        if (m_inUpdateRect)
        {
            return;
        }

        if (IsActive())
        {
            m_inUpdateRect = true;
            m_Tracker.Clear();
            m_Tracker.Add(this, rectTransform,
                DrivenTransformProperties.Scale
                | DrivenTransformProperties.SizeDelta);
            
            var parent = rectTransform.parent as RectTransform;
            // Without a RectTransform parent of nonzero size no aspect exists; the tracker stays
            // set but scale and offsets are left untouched.
            if (parent == null || parent.rect.width == 0 || parent.rect.height == 0)
            {
                m_inUpdateRect = false;
                return;
            }

            var aspectValue = parent.rect.width / parent.rect.height;
            // Example: a 1600x1200 parent has aspect 1.333, so scale = 1.333 / 1.778 = 0.75; a
            // 1920x1080 parent gives 1, and wider parents stay clamped at 1.
            var scaleFactor = Mathf.Clamp01(aspectValue / SIXTEEN_BY_NINE_ASPECT_VALUE);
            rectTransform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
            // InverseLerp from 16:9 to 4:3: the 1600x1200 parent gives 1 and applies the full
            // offsets, 1920x1080 gives 0 and no offsets.
            var lerpFactor = Mathf.Clamp01(Mathf.InverseLerp(SIXTEEN_BY_NINE_ASPECT_VALUE, FOUR_BY_THREE_ASPECT_VALUE, aspectValue));
            rectTransform.offsetMin = lowerLeftOffset * lerpFactor;
            rectTransform.offsetMax = upperRightOffset * lerpFactor;
        }

        // Also reached when the component is inactive, leaving the flag false either way.
        m_inUpdateRect = false;
    }

    public virtual void SetLayoutHorizontal() {}

    public virtual void SetLayoutVertical() {}
}
