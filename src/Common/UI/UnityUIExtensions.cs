/*
 * UI helpers on Unity components: alpha change, a color ping tween, centering a child in a
 * ScrollRect, selecting a toggle by index, and RectTransform sizing. PingFX and ResetPingFX share
 * a static map of each pinging image's original color, which the reset restores and then removes.
 * As a result, an image returns to its own color after a ping ends or is restarted. ScrollTo by
 * index clamps the index and defers to the GameObject overload.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public static class UnityUIExtensions
{
    /// <summary>
    /// An image has an entry only while a ping runs; ResetPingFX removes it.
    /// </summary>
    private static readonly Dictionary<Image, Color> s_pingOriginalColors = new Dictionary<Image, Color>();

    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        if (graphic == null)
        {
            return;
        }
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void PingFX(this Image image, Color pingColor, float time)
    {
        if (image == null)
        {
            return;
        }
        // Resetting first restores the true original color before it is recorded, so a ping
        // restarted mid-tween does not store the tinted color as the original.
        ResetPingFX(image);
        s_pingOriginalColors[image] = image.color;
        // The tween spends half the time going toward pingColor, then yoyos back, so the whole
        // ping takes the full time.
        image.DOColor(pingColor, time * 0.5f)
            .SetLoops(2, LoopType.Yoyo)
            .OnComplete(() => ResetPingFX(image));
    }

    public static void ResetPingFX(Image image)
    {
        if (image == null)
        {
            return;
        }
        // Stops this image's running tweens before the color is restored.
        image.DOKill();
        Color original;
        if (s_pingOriginalColors.TryGetValue(image, out original))
        {
            image.color = original;
            s_pingOriginalColors.Remove(image);
        }
    }

    public static Tweener ScrollTo(this ScrollRect scrollRect, int index, float duration = 0f, float childScale = 1f)
    {
        RectTransform content = scrollRect.content;
        if (content == null || content.childCount == 0)
        {
            return null;
        }
        index = Mathf.Clamp(index, 0, content.childCount - 1);
        return scrollRect.ScrollTo(content.GetChild(index).gameObject, duration, childScale);
    }

    // brings the child to the middle of the viewport (horizontal or vertical, as the scroll rect moves)
    public static Tweener ScrollTo(this ScrollRect scrollRect, GameObject child, float duration = 0f, float childScale = 1f)
    {
        RectTransform content = scrollRect.content;
        RectTransform childRt = child != null ? child.transform as RectTransform : null;
        if (content == null || childRt == null)
        {
            return null;
        }

        RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
        Rect contentRect = content.rect;
        Rect viewRect = viewport.rect;
        // The child center is converted into content space so it can be compared with contentRect.
        Vector2 childCenter = content.InverseTransformPoint(childRt.TransformPoint(childRt.rect.center));
        Vector2 childSize = childRt.rect.size * childScale;

        // The horizontal axis is used when it is enabled, or when neither axis is enabled.
        bool horizontal = scrollRect.horizontal || !scrollRect.vertical;
        float target;
        if (horizontal)
        {
            float scrollable = contentRect.width - viewRect.width;
            // This is the distance the content must move so the child center meets the viewport
            // center, plus half the size growth from childScale. Example: content 1000 wide,
            // viewport 400, child center 500 from the left edge gives offset 300, scrollable 600,
            // target 0.5.
            float offset = childCenter.x - contentRect.xMin - viewRect.width * 0.5f + (childSize.x - childRt.rect.width) * 0.5f;
            target = scrollable > 0f ? Mathf.Clamp01(offset / scrollable) : 0f;
        }
        else
        {
            float scrollable = contentRect.height - viewRect.height;
            float offset = contentRect.yMax - childCenter.y - viewRect.height * 0.5f + (childSize.y - childRt.rect.height) * 0.5f;
            // The vertical normalized position is 1 at the top, while the offset is measured from
            // the content top, hence 1 minus the ratio. Content that is not taller than the
            // viewport stays at the top.
            target = scrollable > 0f ? 1f - Mathf.Clamp01(offset / scrollable) : 1f;
        }

        // Zeroes the current scroll velocity so leftover inertia does not move the view away from
        // the target.
        scrollRect.StopMovement();
        if (horizontal)
        {
            // A zero or negative duration jumps immediately and returns null; otherwise the tween
            // is returned for the caller to manage.
            if (duration <= 0f)
            {
                scrollRect.horizontalNormalizedPosition = target;
                return null;
            }
            return DOTween.To(() => scrollRect.horizontalNormalizedPosition, v => scrollRect.horizontalNormalizedPosition = v, target, duration)
                .SetEase(Ease.OutQuad);
        }

        if (duration <= 0f)
        {
            scrollRect.verticalNormalizedPosition = target;
            return null;
        }
        return DOTween.To(() => scrollRect.verticalNormalizedPosition, v => scrollRect.verticalNormalizedPosition = v, target, duration)
            .SetEase(Ease.OutQuad);
    }

    public static void SetOn(this ToggleGroup toggleGroup, int index)
    {
        var toggles = new List<Toggle>();
        // Inactive children are included, and the index counts only toggles that belong to this
        // group, in hierarchy order. An out-of-range index changes nothing.
        foreach (Toggle toggle in toggleGroup.GetComponentsInChildren<Toggle>(true))
        {
            if (toggle.group == toggleGroup)
            {
                toggles.Add(toggle);
            }
        }

        if (index >= 0 && index < toggles.Count)
        {
            toggleGroup.SetAllTogglesOff();
            toggles[index].isOn = true;
        }
    }

    public static void SetWidth(this RectTransform rectTransform, float width)
    {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    public static void SetHeight(this RectTransform rectTransform, float height)
    {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    public static void SetSize(this RectTransform rectTransform, Vector2 size)
    {
        rectTransform.SetWidth(size.x);
        rectTransform.SetHeight(size.y);
    }

    public static Vector2 GetSize(this RectTransform rectTransform)
    {
        return rectTransform.rect.size;
    }
}
