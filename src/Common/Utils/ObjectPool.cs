/*
 * Pools plain reference objects in a stack prefilled to capacity; Instantiate pops an object or
 * allocates a new one when empty, and Recycle pushes back any non-null item.
 */
using System.Collections.Generic;

public class ObjectPool<T> where T : class, new()
{
    private readonly Stack<T> m_free;

    public ObjectPool(int capacity)
    {
        m_free = new Stack<T>(capacity);
        for (int i = 0; i < capacity; i++)
        {
            m_free.Push(new T());
        }
    }

    public T Instantiate()
    {
        if (m_free.Count > 0)
        {
            return m_free.Pop();
        }
        return new T();
    }

    public void Recycle(T item)
    {
        if (item != null)
        {
            m_free.Push(item);
        }
    }
}
