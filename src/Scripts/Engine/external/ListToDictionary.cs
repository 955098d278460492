/*
 * Wraps one list of TValue and answers queries only when the requested type is exactly TValue.
 */
using System;
using System.Collections.Generic;

public class ListToDictionary<TValue> : IListToDictionary
where TValue : class, new()
{
    /// <summary>
    /// The constructor replaces this initial list with the caller's list, which stays shared, so
    /// items the caller adds later are also found.
    /// </summary>
    public List<TValue> valuesList = new List<TValue>();
    
    public ListToDictionary(List<TValue> baseList)
    {
        valuesList = baseList;
    }
    
    #region IListToDictionary implementation

    public Type valueType => typeof(TValue);
    
    /// <summary>
    /// Returns the first match in list order, or null when the type differs or nothing matches.
    /// </summary>
    public object Get<T>(Func<T, bool> predicat) where T : class
    {
        if (valueType == typeof(T))
        {
            for (int i = 0, count = valuesList.Count; i < count; i++)
            {
                var value = valuesList[i];

                if(predicat((value as T)))
                    return value;
            }
        }

        return null;
    }

    public List<T> QueryAll<T>() where T : class
    {
        // Null marks a type mismatch, while a matching table always returns a list, even an empty
        // one. BaseXMLDictionaryHolder relies on this difference.
        List<T> result = null;

        if (valueType == typeof(T))
        {
            // A new list, so changing it leaves valuesList alone, although the items are the same
            // objects.
            result = new List<T>();
            for (int i = 0, count = valuesList.Count; i < count; i++)
            {
                var value = valuesList[i];
                result.Add((value as T));
            }
        }


        return result;
    }

    public List<T> QueryByFilter<T>(Func<T, bool> predicat) where T : class
    {
        List<T> result = null;

        if (valueType == typeof(T))
        {
            result = new List<T>();
            for (int i = 0, count = valuesList.Count; i < count; i++)
            {
                var value = valuesList[i];
                var castedValue = value as T;

                if (predicat(castedValue))
                    result.Add(castedValue);
            }
        }

        return result;
    }

    #endregion IListToDictionary implementation
}
