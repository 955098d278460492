/*
 * Extension helpers used across the game: null-safe delegate calls, calls that also catch and log
 * exceptions, and null-or-empty checks. It also covers singleton bookkeeping for Unity objects,
 * list and array utilities, random picking and shuffling, batch operations on components, integer
 * rounding, range remapping and number formatting. The methods are independent and keep no state,
 * and the random ones draw from UnityEngine.Random.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class GeneralExtensions
{
    /// <summary>
    /// Invokes the delegate only when at least one handler is attached; a null delegate is a no-op.
    /// </summary>
    public static void Call(this Action action)
    {
        if (action != null)
        {
            action();
        }
    }

    public static void Call<T>(this Action<T> action, T arg)
    {
        if (action != null)
        {
            action(arg);
        }
    }

    public static void Call<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
    {
        if (action != null)
        {
            action(arg1, arg2);
        }
    }

    public static void Call<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
    {
        if (action != null)
        {
            action(arg1, arg2, arg3);
        }
    }

    public static void SafeCall(this Action action)
    {
        if (action == null)
        {
            return;
        }
        // An exception is logged and swallowed so the caller continues. With a multicast delegate,
        // the handlers after the failing one are not run.
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static void SafeCall<T>(this Action<T> action, T arg)
    {
        if (action == null)
        {
            return;
        }
        try
        {
            action(arg);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static void SafeCall<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
    {
        if (action == null)
        {
            return;
        }
        try
        {
            action(arg1, arg2);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static bool IsNullOrEmtpy(this string str)
    {
        return string.IsNullOrEmpty(str);
    }

    public static bool IsNullOrEmtpy<T>(this ICollection<T> collection)
    {
        return collection == null || collection.Count == 0;
    }

    public static object MemberwiseClone(this object obj)
    {
        if (obj == null)
        {
            return null;
        }
        // Calls the protected object.MemberwiseClone through reflection, which makes a shallow
        // copy: fields are copied as they are and references are shared.
        var method = typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        return method.Invoke(obj, null);
    }

    /// <summary>
    /// Singleton registration: when a different live instance is already set, this logs an error
    /// and returns that instance; otherwise it returns self for the caller to store.
    /// </summary>
    public static T InitInstance<T>(this T self, T instance) where T : UnityEngine.Object
    {
        if (instance != null && instance != self)
        {
            Debug.LogErrorFormat("[{0}] Instance already exists: {1}. Ignoring {2}", typeof(T).Name, instance.name, self.name);
            return instance;
        }
        return self;
    }

    public static T ReleaseInstance<T>(this T self, T instance) where T : UnityEngine.Object
    {
        // ReferenceEquals bypasses Unity's overloaded equality, so a destroyed self still matches.
        // Only the current owner gets null back to clear the slot.
        if (ReferenceEquals(instance, self))
        {
            return null;
        }
        return instance;
    }

    public static bool AddOnce<T>(this List<T> list, T item)
    {
        // Contains is a linear scan, so each AddOnce costs time proportional to the list length.
        if (list.Contains(item))
        {
            return false;
        }
        list.Add(item);
        return true;
    }

    public static int GetCount<T>(this List<T> list, Predicate<T> match)
    {
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (match(list[i]))
            {
                count++;
            }
        }
        return count;
    }

    public static int IndexOf<T>(this T[] array, T item)
    {
        if (array == null)
        {
            return -1;
        }
        return Array.IndexOf(array, item);
    }

    public static bool HasAny<T>(this IEnumerable<T> collection, Predicate<T> match)
    {
        if (collection == null)
        {
            return false;
        }
        foreach (T item in collection)
        {
            if (match(item))
            {
                return true;
            }
        }
        return false;
    }

    public static List<T> ShallowCopy<T>(this List<T> list)
    {
        if (list == null)
        {
            return null;
        }
        return new List<T>(list);
    }

    public static List<T> GetStableSorted<T, TKey>(this List<T> list, Func<T, TKey> keySelector)
    {
        List<KeyValuePair<int, T>> indexed = new List<KeyValuePair<int, T>>(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            indexed.Add(new KeyValuePair<int, T>(i, list[i]));
        }
        Comparer<TKey> comparer = Comparer<TKey>.Default;
        // List.Sort is not stable, so ties are broken by original index. Example: keys 2, 1, 2 for
        // a, b, c give b, a, c. The method returns a new list and leaves the source unchanged.
        indexed.Sort((a, b) =>
        {
            int result = comparer.Compare(keySelector(a.Value), keySelector(b.Value));
            return result != 0 ? result : a.Key.CompareTo(b.Key);
        });
        List<T> sorted = new List<T>(list.Count);
        for (int i = 0; i < indexed.Count; i++)
        {
            sorted.Add(indexed[i].Value);
        }
        return sorted;
    }

    public static T RandomItem<T>(this IList<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static int RandomIndex<T>(this IList<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return -1;
        }
        return UnityEngine.Random.Range(0, list.Count);
    }

    public static List<T> RandomShuffledCopy<T>(this IList<T> list)
    {
        List<T> copy = new List<T>(list);
        for (int i = copy.Count - 1; i > 0; i--)
        {
            // Fisher-Yates shuffle: Range's upper bound is exclusive, so i + 1 lets an item stay
            // in place.
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = copy[i];
            copy[i] = copy[j];
            copy[j] = tmp;
        }
        return copy;
    }

    public static string ToStringFormat<T>(this IEnumerable<T> collection, string format, string emptyValue)
    {
        StringBuilder sb = new StringBuilder();
        if (collection != null)
        {
            foreach (T item in collection)
            {
                // The format receives each item as {0}, for example '{0}, '. If nothing was
                // written, including when every item formats to empty text, emptyValue is
                // returned.
                sb.AppendFormat(format, item);
            }
        }
        if (sb.Length == 0)
        {
            return emptyValue;
        }
        return sb.ToString();
    }

    public static T GetFirstInactiveOrNull<T>(this List<T> list) where T : Component
    {
        for (int i = 0; i < list.Count; i++)
        {
            T item = list[i];
            // This checks activeSelf, not activeInHierarchy, so an item under an inactive parent
            // still counts as active here.
            if (item != null && !item.gameObject.activeSelf)
            {
                return item;
            }
        }
        return null;
    }

    public static void SetAllObjectsActive<T>(this List<T> list, bool active) where T : Component
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
            {
                list[i].gameObject.SetActive(active);
            }
        }
    }

    public static void SetAllParentsTo<T>(this List<T> list, Transform parent) where T : Component
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
            {
                // Passing worldPositionStays as false keeps the local position, rotation and
                // scale.
                list[i].transform.SetParent(parent, false);
            }
        }
    }

    public static int CeilingToNearestX(this int value, int x)
    {
        if (x <= 0)
        {
            return value;
        }
        // Rounds up to the next multiple of x: 7 with x 5 gives 10, and -7 has remainder -2,
        // giving -5. An x of 0 or less returns the value unchanged.
        int remainder = value % x;
        if (remainder == 0)
        {
            return value;
        }
        return remainder > 0 ? value + x - remainder : value - remainder;
    }

    public static float Remap(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        // Equal source bounds would divide by zero, so toMin is returned instead. The result is
        // not clamped: Remap(15, 0, 10, 0, 100) gives 150.
        if (Mathf.Approximately(fromMax, fromMin))
        {
            return toMin;
        }
        return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
    }

    public static string FormatCash(this int value)
    {
        // Uses invariant grouping, so 1234567 gives 1,234,567 on any device locale.
        return value.ToString("#,0", CultureInfo.InvariantCulture);
    }

    public static string FormatExp(this int value)
    {
        return value.ToString("#,0", CultureInfo.InvariantCulture);
    }

    public static string FormatVIPScores(this int value)
    {
        return value.ToString("#,0", CultureInfo.InvariantCulture);
    }

    public static string FormatLocalizedNumberWithK(this float value, string format = "0")
    {
        // Values of 1000 or more in magnitude are shown in thousands with a K: 2500 with format
        // 0.0 gives 2.5K, using the current culture's decimal mark.
        if (Mathf.Abs(value) >= 1000f)
        {
            return (value / 1000f).ToString(format, CultureInfo.CurrentCulture) + "K";
        }
        return value.ToString(format, CultureInfo.CurrentCulture);
    }
}
