/*
 * Reads the primary pointer the same way on touch screens and with a mouse. The first touch is
 * used when any touch exists; otherwise the left mouse button is used. IsTouch can drop a press
 * that lands on UI. IsPointerOverUIObject makes that call by raycasting the current EventSystem at
 * the position from UnityExtensions.GetFirstTouchOrMousePosition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class InputUtils
{
    /// <summary>
    /// Shared result buffer, cleared after each query so one call's hits never carry into the next.
    /// </summary>
    private static readonly List<RaycastResult> s_raycastResults = new List<RaycastResult>();

    public static bool IsHasTouch()
    {
        return Input.touchCount > 0 || Input.GetMouseButton(0);
    }

    public static bool IsTouch(TouchPhase phase, bool checkUi = false)
    {
        bool touched = false;
        if (Input.touchCount > 0)
        {
            touched = Input.GetTouch(0).phase == phase;
        }
        else
        {
            // The mouse has no Moved or Stationary phase, so those phases fall to the held-button
            // check in default.
            switch (phase)
            {
                case TouchPhase.Began:
                    touched = Input.GetMouseButtonDown(0);
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    touched = Input.GetMouseButtonUp(0);
                    break;
                default:
                    touched = Input.GetMouseButton(0);
                    break;
            }
        }

        if (touched && checkUi && IsPointerOverUIObject())
        {
            return false;
        }
        return touched;
    }

    public static bool IsPointerOverUIObject()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
        {
            return false;
        }

        var eventData = new PointerEventData(eventSystem);
        eventData.position = UnityExtensions.GetFirstTouchOrMousePosition();
        eventSystem.RaycastAll(eventData, s_raycastResults);
        // Either a raycast hit or the EventSystem's own pointer check counts as being over UI.
        bool over = s_raycastResults.Count > 0 || eventSystem.IsPointerOverGameObject();
        s_raycastResults.Clear();
        return over;
    }
}
