/*
 * Growable array list that exposes its size and checks indexes against the used count rather than
 * the capacity. Capacity starts at 1 or more and doubles when full. Removing an item shifts the
 * later items down and clears the freed slot.
 */
using System;

public class FastList<T>
{
    private T[] m_items;
    private int m_size;

    public FastList(int capacity)
    {
        m_items = new T[Math.Max(1, capacity)];
    }

    public int size
    {
        get { return m_size; }
    }

    public T this[int index]
    {
        get
        {
            // The uint cast makes negative indexes fail the same check as indexes that are too
            // large.
            if ((uint)index >= (uint)m_size)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return m_items[index];
        }
        set
        {
            if ((uint)index >= (uint)m_size)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            m_items[index] = value;
        }
    }

    public void Add(T item)
    {
        if (m_size == m_items.Length)
        {
            Array.Resize(ref m_items, m_items.Length * 2);
        }
        m_items[m_size++] = item;
    }

    public bool AddOnce(T item)
    {
        if (IndexOf(item) >= 0)
        {
            return false;
        }
        Add(item);
        return true;
    }

    public int IndexOf(T item)
    {
        // Searches only the used part of the array, using the default equality for T.
        return Array.IndexOf(m_items, item, 0, m_size);
    }

    public bool Remove(T item)
    {
        int index = IndexOf(item);
        if (index < 0)
        {
            return false;
        }
        RemoveAt(index);
        return true;
    }

    public void RemoveAt(int index)
    {
        if ((uint)index >= (uint)m_size)
        {
            throw new ArgumentOutOfRangeException("index");
        }
        m_size--;
        if (index < m_size)
        {
            Array.Copy(m_items, index + 1, m_items, index, m_size - index);
        }
        // Clearing the old last slot drops the reference so the array does not keep the object
        // alive.
        m_items[m_size] = default(T);
    }

    public T Find(Predicate<T> match)
    {
        for (int i = 0; i < m_size; i++)
        {
            if (match(m_items[i]))
            {
                return m_items[i];
            }
        }
        // No match returns default(T), which cannot be told apart from a stored default value.
        return default(T);
    }
}
