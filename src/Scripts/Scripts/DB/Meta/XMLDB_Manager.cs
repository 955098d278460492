/*
 * Loads static game data from XML on Awake: tuning data becomes tables in a
 * StaticDictionariesHolder, and GlobalParams is kept as a property. Each file is taken from the
 * CDN common data when that text is non-empty, otherwise from a Resources text asset. Queries
 * reach the tables through a lazy property. A failed load is logged, leaves the tables null and
 * the flag false, so the next query tries again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DB.Globals;
using ZalviRel;
using UnityEngine;
using Xml = System.Xml.Serialization;

public class XMLDictionariesManager : MonoBehaviour
{
    public string globalParamsPath;
    public string tuningPath;

    public GlobalParams globalParams { get; private set; }

    private bool m_initialized = false;
    private StaticDictionariesHolder m_dictionaries = null;

    /// <summary>
    /// Queries made before Awake still load the data. After a failed load this returns null, and
    /// the query calling it throws.
    /// </summary>
    private StaticDictionariesHolder dictionaries
    {
        get
        {
            if (m_initialized == false)
                Initialize();

            return m_dictionaries;
        }
    }

    void Awake()
    {
        Initialize();
    }
        
    /// <summary>
    /// Clearing the flag first makes Initialize build a new holder instead of returning early.
    /// </summary>
    public void ForceReload()
    {
        m_initialized = false;
        Initialize();
    }

    private void Initialize()
    {
        if(m_initialized)
            return;
            
        try
        {
            m_dictionaries = new StaticDictionariesHolder();
            m_dictionaries.Initialize();

            // When the tuning file cannot be loaded, LoadData returns null and Register on it
            // throws, so the whole load fails. A null GlobalParams does not fail it.
            m_dictionaries.RegisterExternal(LoadData<TuningData>(tuningPath));
            globalParams = LoadData<GlobalParams>(globalParamsPath);

            // Set last, so any exception above leaves the manager uninitialized.
            m_initialized = true;
        }
        catch (Exception ex)
        {
            Trace.LogError("Counld not initialize db from resources: " + ex.ToString());
            m_dictionaries = null;
            return;
        }
    }

    /// <summary>
    /// Resolves the name against Unity's persistent data path.
    /// </summary>
    private string GetFullXMLFileName(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    private T LoadXMLFile<T>(string fileName)
        where T : new()
    {
        Xml.XmlSerializer serializer = new Xml.XmlSerializer(typeof(T));
        T data = new T();

        using (var reader = new StreamReader(fileName))
        {
            data = (T)serializer.Deserialize(reader);
        }

        return data;
    }

    public T Get<T>(Func<T, bool> predicat) where T : class, ZalviRel.IDbItem
    {
        return dictionaries.Get(predicat);
    }

    public List<T> QueryAll<T>() where T : class, ZalviRel.IDbItem
    {
        return dictionaries.QueryAll<T>();
    }

    /// <summary>
    /// Needs only a class with a public constructor, not IDbItem, and passes the predicate to
    /// QueryByFilter.
    /// </summary>
    public List<T> QueryRecordsByColumnValue<T>(Func<T, bool> predicat) where T : class, new()
    {
        return dictionaries.QueryByFilter(predicat);
    }

    private T LoadData<T>(string resourcePath)
        where T : class, new()
    {
        #region COMMON DATA
        var resources = CDNManagerCommon.GetCommonAsString(resourcePath);
        
        // Null or empty CDN text falls back to the bundled resource.
        if (string.IsNullOrEmpty(resources))
        {
            #endregion COMMON DATA
            
            // Resources.Load takes a path inside a Resources folder, without the file extension.
            TextAsset asset = Resources.Load(resourcePath) as TextAsset;

            if (asset == null)
            {
                Trace.LogError("Cannot load text asset " + resourcePath);
                return null;
            }

            resources = asset.text;
        }

        // Parse errors are not caught here; they reach the catch in Initialize.
        T data = XMLHelpers.LoadXMLData<T>(resources);

        return data;
    }
}
