/*
 * Double-ended queue over a circular array. m_head is the slot of the first item, and item i sits
 * at (m_head + i) modulo capacity, so pushes and pops at either end move no other items. When
 * full, the buffer doubles and is unwrapped so the head returns to slot 0. The struct Enumerator
 * walks items by index through the indexer without allocating. Pop and Clear reset freed slots to
 * default.
 */
using System;

public class FastQueue<T>
{
    public struct Enumerator
    {
        private readonly FastQueue<T> m_queue;
        private int m_index;

        public Enumerator(FastQueue<T> queue)
        {
            m_queue = queue;
            // Starts before the first item; after the end it parks at count, so reading Current
            // then throws.
            m_index = -1;
        }

        public T Current
        {
            get { return m_queue[m_index]; }
        }

        public bool MoveNext()
        {
            if (m_index + 1 < m_queue.count)
            {
                m_index++;
                return true;
            }
            m_index = m_queue.count;
            return false;
        }
    }

    private T[] m_items;
    private int m_head;
    private int m_count;

    public FastQueue(int capacity)
    {
        m_items = new T[Math.Max(1, capacity)];
    }

    public int count
    {
        get { return m_count; }
    }

    public T this[int index]
    {
        get
        {
            if ((uint)index >= (uint)m_count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return m_items[(m_head + index) % m_items.Length];
        }
    }

    public void PushTail(T item)
    {
        EnsureCapacity();
        m_items[(m_head + m_count) % m_items.Length] = item;
        m_count++;
    }

    public void PushHead(T item)
    {
        EnsureCapacity();
        // Moves the head one slot back with wrap-around: capacity 4 and head 0 give head 3.
        m_head = (m_head - 1 + m_items.Length) % m_items.Length;
        m_items[m_head] = item;
        m_count++;
    }

    public T PopHead()
    {
        T item = PeekHead();
        m_items[m_head] = default(T);
        m_head = (m_head + 1) % m_items.Length;
        m_count--;
        return item;
    }

    public T PopTail()
    {
        T item = PeekTail();
        // The tail slot is head + count - 1, wrapped; count shrinks only after that slot is
        // cleared.
        m_items[(m_head + m_count - 1) % m_items.Length] = default(T);
        m_count--;
        return item;
    }

    public T PeekHead()
    {
        if (m_count == 0)
        {
            throw new InvalidOperationException("FastQueue is empty");
        }
        return m_items[m_head];
    }

    public T PeekTail()
    {
        if (m_count == 0)
        {
            throw new InvalidOperationException("FastQueue is empty");
        }
        return m_items[(m_head + m_count - 1) % m_items.Length];
    }

    public void Clear()
    {
        Array.Clear(m_items, 0, m_items.Length);
        m_head = 0;
        m_count = 0;
    }

    public Enumerator GetEnumerator()
    {
        return new Enumerator(this);
    }

    private void EnsureCapacity()
    {
        if (m_count < m_items.Length)
        {
            return;
        }
        // Copies in logical order so the new buffer starts at slot 0, which is why m_head is
        // reset.
        T[] items = new T[m_items.Length * 2];
        for (int i = 0; i < m_count; i++)
        {
            items[i] = m_items[(m_head + i) % m_items.Length];
        }
        m_items = items;
        m_head = 0;
    }
}
