using System;
using System.Collections.Generic;
using UnityEngine;

// Keeps a list of UI items made from the template found under the owner: the first 'count' are active, the rest are freed.
public static class GOPool
{
    public static void Allocate<T>(GameObject owner, ref List<T> items, int count, Action<T> onAllocated = null, Action<T> onFreed = null) where T : Component
    {
        if (items == null)
        {
            items = new List<T>();
        }

        items.RemoveAll(item => item == null);

        if (items.Count == 0)
        {
            T template = owner.GetComponentInChildren<T>(true);
            if (template == null)
            {
                Debug.LogErrorFormat("[GOPool] No template of {0} under {1}", typeof(T).Name, owner.name);
                return;
            }
            items.Add(template);
        }

        T original = items[0];
        Transform parent = original.transform.parent;

        for (int i = 0; i < count; i++)
        {
            if (i >= items.Count)
            {
                T clone = UnityEngine.Object.Instantiate(original, parent);
                clone.name = original.name + "_" + i;
                items.Add(clone);
            }

            T item = items[i];
            item.gameObject.SetActive(true);
            if (onAllocated != null)
            {
                onAllocated(item);
            }
        }

        for (int i = Mathf.Max(count, 0); i < items.Count; i++)
        {
            T item = items[i];
            if (onFreed != null)
            {
                onFreed(item);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }
    }
}
