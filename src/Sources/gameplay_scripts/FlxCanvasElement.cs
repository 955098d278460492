/*
 * Applies a saved layout to a live control. A temporary clone placed under the workspace gets the
 * saved anchors and position. It is then moved under this control's parent, keeping its world
 * placement, and its transform and rect values are copied back onto this control before the clone
 * is destroyed. A TouchZone, if present, is then refreshed to match.
 */
using DI;
using SaveData;
using UnityEngine;
using Utils.Math;

public class FlexibleInputControl : MonoBehaviour
{
    public FlexibleInputControlTag flexTag;
    public RectTransform minSizeRect;

    public void ApplyState(FlexControlStateData state, Transform workspace)
    {
        var helperObj = Instantiate(this, workspace, true);

        var helperRt = (RectTransform) helperObj.transform;
        helperRt.anchorMin = state.anchorMin;
        helperRt.anchorMax = state.anchorMax;
        helperRt.anchoredPosition = state.anchoredPosition;

        // сместить геометрию helper`ов в иерархии
        helperObj.transform.SetParent(transform.parent, true);

        transform.CopyFrom(helperObj.transform);
        transform.CopyRectTransformFrom(helperObj.transform, true);
        Destroy(helperObj.gameObject);

        // тач зоны нужно обновить тоже
        var touchZone = GetComponent<TouchZone>();
        if (touchZone != null)
            touchZone.Refresh();
    }
}
