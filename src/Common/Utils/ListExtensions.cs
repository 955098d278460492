using System.Collections.Generic;

public static class ListExtensions
{
    public static T Last<T>(this List<T> list)
    {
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
}
