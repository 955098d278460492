/*
 * Extension helpers for GameObject, Component, Transform and RectTransform: component lookup with
 * error logging or auto-adding, searches up parents and down children by type or name, reparenting
 * with a reset local transform, single-axis position setters, size getters and readable hierarchy
 * paths. Component and GameObject overloads forward to a single implementation, so each behavior
 * is defined in one place. GetFirstTouchOrMousePosition also supplies the point InputUtils
 * raycasts from when it checks for UI.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UnityExtensions
{
    /// <summary>
    /// A missing component is logged with the GameObject as context so the console entry points at
    /// it, and null is still returned, so callers must check for null.
    /// </summary>
    public static T GetExistingComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            Debug.LogErrorFormat(gameObject, "[{0}] Component {1} is missing", gameObject.name, typeof(T).Name);
        }
        return component;
    }

    public static T GetExistingComponent<T>(this Component owner) where T : Component
    {
        return owner.gameObject.GetExistingComponent<T>();
    }

    /// <summary>
    /// Adds the component only when none exists, so repeated calls return the same instance.
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            component = gameObject.AddComponent<T>();
        }
        return component;
    }

    public static T GetOrAddComponent<T>(this Component owner) where T : Component
    {
        return owner.gameObject.GetOrAddComponent<T>();
    }

    /// <summary>
    /// Checks the object itself first, then walks up one parent at a time; the nearest match wins,
    /// and null is returned after passing the root.
    /// </summary>
    public static T FindInParents<T>(this GameObject gameObject) where T : Component
    {
        Transform current = gameObject.transform;
        while (current != null)
        {
            T component = current.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
            current = current.parent;
        }
        return null;
    }

    public static GameObject FindChildWithName(this GameObject gameObject, string name)
    {
        Transform child = FindChildRecursive(gameObject.transform, name);
        return child != null ? child.gameObject : null;
    }

    /// <summary>
    /// Unlike FindChildWithName, this returns every match and can include inactive objects; the
    /// root is skipped even when its own name matches, because GetComponentsInChildren includes it.
    /// </summary>
    public static GameObject[] FindChildrenWithName(this Transform transform, string name, bool includeInactive)
    {
        List<GameObject> result = new List<GameObject>();
        Transform[] children = transform.GetComponentsInChildren<Transform>(includeInactive);
        for (int i = 0; i < children.Length; i++)
        {
            if (children[i] != transform && children[i].name == name)
            {
                result.Add(children[i].gameObject);
            }
        }
        return result.ToArray();
    }

    public static void AddChildResetPRS(this GameObject parent, GameObject child)
    {
        parent.transform.AddChildResetPRS(child.transform);
    }

    public static void AddChildResetPRS(this GameObject parent, Component child)
    {
        parent.transform.AddChildResetPRS(child.transform);
    }

    public static void AddChildResetPRS(this Transform parent, GameObject child)
    {
        parent.AddChildResetPRS(child.transform);
    }

    public static void AddChildResetPRS(this Transform parent, Component child)
    {
        Transform childTransform = child.transform;
        // With worldPositionStays false, the local values are kept, and the reset then places the
        // child at the parent's origin with identity rotation and unit scale.
        childTransform.SetParent(parent, false);
        childTransform.ResetPRS();
    }

    public static void ResetPRS(this Component component)
    {
        Transform transform = component.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Copies world position and rotation only; scale and parent are left as they are.
    /// </summary>
    public static void AlignAs(this GameObject gameObject, GameObject target)
    {
        Transform transform = gameObject.transform;
        Transform targetTransform = target.transform;
        transform.position = targetTransform.position;
        transform.rotation = targetTransform.rotation;
    }

    public static void SetLocalX(this Transform transform, float x)
    {
        // Vector3 is a struct, so the position is read, edited and written back; assigning
        // localPosition.x directly would not compile.
        Vector3 position = transform.localPosition;
        position.x = x;
        transform.localPosition = position;
    }

    public static void SetLocalY(this Transform transform, float y)
    {
        Vector3 position = transform.localPosition;
        position.y = y;
        transform.localPosition = position;
    }

    public static void SetLocalZ(this Transform transform, float z)
    {
        Vector3 position = transform.localPosition;
        position.z = z;
        transform.localPosition = position;
    }

    public static void SetAnchoredX(this RectTransform rectTransform, float x)
    {
        // Same read-edit-write pattern as the Transform setters, because anchoredPosition is also
        // a struct property.
        Vector2 position = rectTransform.anchoredPosition;
        position.x = x;
        rectTransform.anchoredPosition = position;
    }

    public static void SetAnchoredY(this RectTransform rectTransform, float y)
    {
        Vector2 position = rectTransform.anchoredPosition;
        position.y = y;
        rectTransform.anchoredPosition = position;
    }

    public static float GetWidth(this RectTransform rectTransform)
    {
        // rect gives the laid-out size, which differs from sizeDelta when anchors stretch.
        return rectTransform.rect.width;
    }

    public static float GetHeight(this RectTransform rectTransform)
    {
        return rectTransform.rect.height;
    }

    public static string GetFullPath(this GameObject gameObject)
    {
        // A null object yields the literal text null, so this can be dropped into log messages
        // without a check.
        if (gameObject == null)
        {
            return "null";
        }
        string path = gameObject.name;
        for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
        {
            // Prepends each ancestor, giving a root-first path such as Canvas/Panel/Button.
            path = parent.name + "/" + path;
        }
        return path;
    }

    public static Vector2 GetFirstTouchOrMousePosition()
    {
        if (Input.touchCount > 0)
        {
            // The first touch wins over the mouse; otherwise the mouse position's z is dropped in
            // the Vector2 conversion.
            return Input.GetTouch(0).position;
        }
        return Input.mousePosition;
    }

    /// <summary>
    /// Depth-first search: each child's whole subtree is searched before the next sibling, so a
    /// deep match under an earlier child beats a shallow match under a later one.
    /// </summary>
    private static Transform FindChildRecursive(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindChildRecursive(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
