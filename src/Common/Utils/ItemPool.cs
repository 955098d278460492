/*
 * Pools Unity components cloned from one prefab, deactivating GameObjects instead of destroying
 * them. Create builds each item through the optional factory or Object.Instantiate and records it
 * in m_all. m_free holds inactive items ready for reuse. Instantiate pops from m_free or creates a
 * new item, Recycle deactivates an item and returns it, and Clear forgets both collections,
 * optionally destroying every tracked object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemPool<T> where T : Component
{
    private readonly T m_prefab;
    private readonly Func<T, T> m_factory;
    private readonly Stack<T> m_free = new Stack<T>();
    private readonly List<T> m_all = new List<T>();

    public ItemPool(T prefab, Func<T, T> factory)
    {
        m_prefab = prefab;
        m_factory = factory;
    }

    public T prefab
    {
        get { return m_prefab; }
    }

    public void Preload(int count, Transform parent)
    {
        for (int i = 0; i < count; i++)
        {
            T item = Create();
            item.transform.SetParent(parent, false);
            item.gameObject.SetActive(false);
            m_free.Push(item);
        }
    }

    public T Instantiate()
    {
        T item = null;
        // Skips stacked entries whose objects were destroyed elsewhere, since Unity's == reports
        // them as null.
        while (m_free.Count > 0 && item == null)
        {
            item = m_free.Pop();
        }
        if (item == null)
        {
            item = Create();
        }
        item.gameObject.SetActive(true);
        return item;
    }

    public T Instantiate(Vector3 position, Quaternion rotation)
    {
        T item = Instantiate();
        item.transform.SetPositionAndRotation(position, rotation);
        return item;
    }

    public void Recycle(T item)
    {
        if (item == null)
        {
            return;
        }
        item.gameObject.SetActive(false);
        // Without this check, recycling the same item twice would stack it twice, and two later
        // Instantiate calls would return the same object; Contains costs a linear scan.
        if (!m_free.Contains(item))
        {
            m_free.Push(item);
        }
    }

    public void Clear(bool destroyItems)
    {
        if (destroyItems)
        {
            for (int i = 0; i < m_all.Count; i++)
            {
                if (m_all[i] != null)
                {
                    UnityEngine.Object.Destroy(m_all[i].gameObject);
                }
            }
        }
        // With destroyItems false, the objects stay in the scene but the pool no longer tracks
        // them.
        m_all.Clear();
        m_free.Clear();
    }

    private T Create()
    {
        T item = m_factory != null ? m_factory(m_prefab) : UnityEngine.Object.Instantiate(m_prefab);
        m_all.Add(item);
        return item;
    }
}
