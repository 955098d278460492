/*
 * Holds registered tables as IListToDictionary and answers typed queries by scanning them in
 * registration order. The first non-null or non-empty answer wins. Subclasses fill allLists from
 * Initialize.
 */
using System;
using System.Collections.Generic;
using Xml = System.Xml.Serialization;

public abstract class BaseXMLDictionaryHolder
{
    /// <summary>
    /// Ignored by XmlSerializer, so serialization never writes the registered tables.
    /// </summary>
    [Xml.XmlIgnore] 
    protected List<IListToDictionary> allLists = new List<IListToDictionary>();

    protected BaseXMLDictionaryHolder()
    {
    }

    [Xml.XmlIgnore]
    public string fileName { get; private set; }

    public void SetFileName(string _fileName)
    {
        fileName = _fileName;
    }

    #region Queries

    /// <summary>
    /// Each table answers null when its type differs from T, so the result is the first match in
    /// the first table holding T, or null.
    /// </summary>
    public T Get<T>(Func<T, bool> predicat) where T : class, ZalviRel.IDbItem
    {
        T result = null;

        for (int i = 0, count = allLists.Count; i < count; i++)
        {
            IListToDictionary currentList = allLists[i];
            result = currentList.Get(predicat) as T;

            if (result != null)
                return result;
        }

        return result;
    }

    public List<T> QueryAll<T>() where T : class, ZalviRel.IDbItem
    {
        List<T> result = new List<T>();

        for (int i = 0, count = allLists.Count; i < count; i++)
        {
            IListToDictionary currentList = allLists[i];

            // The types must match exactly, so asking for a base type finds no table of a derived
            // type.
            if (currentList.valueType == typeof(T))
            {
                result = currentList.QueryAll<T>();

                // A matching but empty table does not stop the scan. With no items anywhere, the
                // result is the empty list from the start or from the last matching table.
                if (result != null && result.Count > 0)
                    return result;
            }
        }


        return result;
    }

    public List<T> QueryByFilter<T>(Func<T, bool> predicat) where T : class
    {
        var results = new List<T>();

        for (int i = 0, count = allLists.Count; i < count; i++)
        {
            IListToDictionary currentList = allLists[i];

            if (currentList.valueType == typeof(T))
            {
                results = currentList.QueryByFilter<T>(predicat);

                if (results != null && results.Count > 0)
                    return results;
            }
        }

        return results;
    }

    #endregion Queries

    public abstract void Initialize();
}
