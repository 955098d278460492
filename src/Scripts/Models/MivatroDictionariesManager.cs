/*
 * Indexes the ScriptableObject databases in a container by the item type each schema stores, and
 * serves lookups by id, by predicate or as a whole list. Setup runs from Awake, or earlier on
 * first access through the lazy db property. It also hands the same array to
 * DatabasesAccessor.Instance so that accessor's db-prefixed fields get filled. Lookups for an item
 * type with no schema return null.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using UnityEngine;

public class MivatroDictionariesManager : MonoBehaviour
{
    public SOContainer mivatroDBContainer;
    private Dictionary<Type, ZalviRel.ISchema> m_databaseMap;
    private ScriptableObject[] m_databases;

    /// <summary>
    /// Lets lookups work even when they are called before Awake has run.
    /// </summary>
    private Dictionary<Type, ZalviRel.ISchema> db
    {
        get
        {
            if (m_databaseMap == null)
            {
                Initialize();
            }
            return m_databaseMap;
        }
    }

    public UpgradeDataMivatro upgrades
    {
        get
        {
            var upgradeDataGroms = QueryAll<UpgradeDataMivatro>();
            // Takes the first row. This throws if no UpgradeDataMivatro schema exists, because
            // QueryAll then returns null, and it also throws if that list is empty.
            return upgradeDataGroms[0];
        }
    }

    private void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Assigned before the guard, so a repeated call refreshes m_databases even though the map
        // is only built once.
        m_databases = mivatroDBContainer.array;
        if (m_databaseMap != null)
        {
            return;
        }
        DatabasesAccessor.Instance.Initialize(m_databases);
        m_databaseMap = new Dictionary<Type, ZalviRel.ISchema>(m_databases.Length);
        foreach (var db in m_databases)
        {
            var schema = db as ZalviRel.ISchema;
            if (schema == null)
                continue;

            var type = schema.GetType();
            // Walks up from the concrete schema class to its first generic type; a class deriving
            // from BaseSchema<T> yields T as the key. Objects that are not ISchema are skipped,
            // and Add throws if two schemas store the same item type.
            while (type != null && !type.IsGenericType)
                type = type.BaseType;
            type = type.GetGenericArguments()[0];
            m_databaseMap.Add(type, schema);
        }
    }

    public T Get<T>(int id) where T : class, ZalviRel.IDbItem
    {
        ZalviRel.ISchema schema;
        if (db.TryGetValue(typeof(T), out schema))
        {
            return schema.GetElementById<T>(id);
        }
        return null;
    }

    public T Get<T>(Func<T, bool> predicat) where T : class, ZalviRel.IDbItem
    {
        ZalviRel.ISchema schema;
        if (db.TryGetValue(typeof(T), out schema))
        {
            for (int i = 0, c = schema.Count; i < c; i++)
            {
                // Scans in index order and returns the first item that matches.
                var item = schema.GetElementByIndex<T>(i);
                if (predicat(item))
                    return item;
            }
        }
        return null;
    }

    public List<T> QueryAll<T>() where T : class, ZalviRel.IDbItem
    {
        ZalviRel.ISchema schema;
        if (db.TryGetValue(typeof(T), out schema))
        {
            // Assumes the schema is a BaseSchema<T>. It returns that schema's own m_database list,
            // so a caller that changes the list changes the stored data.
            var translatedSchema = (ZalviRel.BaseSchema<T>)schema;
            return translatedSchema.m_database;
        }
        return null;
    }
}
