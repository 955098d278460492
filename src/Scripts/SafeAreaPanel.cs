/*
 * Anchors this RectTransform to the screen's safe area once in Awake, turning the safe-area pixel
 * rectangle into normalized anchors.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class SafeAreaPanel : MonoBehaviour
{
    private RectTransform rectTramnsform;

    private void Awake()
    {
        rectTramnsform = GetComponent<RectTransform>();
        UpdateRectTransform();
    }

    private void UpdateRectTransform()
    {
        Rect area = GetSafeArea();
        UpdateRectTransform(area);
    }

    private void UpdateRectTransform(Rect area)
    {
        Vector2 anchorMin = area.position;
        Vector2 anchorMax = area.max;

        // Pixels are divided by screen size to get 0–1 anchors; for example, a safe area starting
        // at y 60 on a 2400-pixel-high screen gives anchorMin.y 0.025.
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;

        rectTramnsform.anchorMin = anchorMin;
        rectTramnsform.anchorMax = anchorMax;
    }

    private Rect GetSafeArea()
    {
        return Screen.safeArea;
    }
}
