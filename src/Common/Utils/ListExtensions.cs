/*
 * Extension helpers for List<T>: reading or removing the last element, mapping any sequence into a
 * new list, and growing or shrinking a list to an exact size.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions
{
    public static T Last<T>(this List<T> list)
    {
        // An empty list yields default(T) instead of throwing, so a null or zero result may mean
        // the list was empty.
        return list.Count > 0 ? list[list.Count - 1] : default(T);
    }

    public static T PopLast<T>(this List<T> list)
    {
        if (list.Count == 0)
            return default(T);

        T last = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return last;
    }

    public static List<TResult> Map<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
    {
        var result = new List<TResult>();
        foreach (var item in source)
        {
            result.Add(selector(item));
        }
        return result;
    }

    public static void Resize<T>(this List<T> list, int size)
    {
        if (list.Count > size)
        {
            // Shrinking keeps the first size items; for example, Count 5 with size 3 removes
            // indices 3 and 4.
            list.RemoveRange(size, list.Count - size);
        }
        else
        {
            while (list.Count < size)
            {
                list.Add(default(T));
            }
        }
    }

    public static void ResizeAllocate<T>(this List<T> list, int size, Func<T> allocator)
    {
        if (list.Count > size)
        {
            list.RemoveRange(size, list.Count - size);
        }
        else
        {
            while (list.Count < size)
            {
                // allocator runs once per new slot, so each added element gets its own value.
                list.Add(allocator());
            }
        }
    }

    public static T PopAt<T>(this List<T> list, int index)
    {
        // Unlike PopLast, an out-of-range index throws from the indexer.
        T item = list[index];
        list.RemoveAt(index);
        return item;
    }
}
