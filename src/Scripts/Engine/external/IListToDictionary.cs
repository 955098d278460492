/*
 * Typed list of records queryable by predicate, singly or as lists.
 */
using System;
using System.Collections.Generic;

public interface IListToDictionary
{
    Type valueType { get; }

    object Get<T>(Func<T, bool> predicat) where T : class;

    List<T> QueryAll<T>() where T : class;

    List<T> QueryByFilter<T>(Func<T, bool> predicat) where T : class;
}
