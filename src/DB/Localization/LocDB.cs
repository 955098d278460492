/*
 * Lazy singleton serving localized strings from JSON text assets under Resources/Localization,
 * keyed by language id. The constructor loads the EN table as a permanent fallback, switches to
 * the saved language, and rereads the saved choice whenever player data is applied from the
 * server. Get tries the current table, then the fallback, and finally returns the key itself, so a
 * missing entry shows its key instead of failing. SetLanguage reloads and raises OnLanguageChanged
 * only when the id actually changes.
 */
using System;
using System.Collections.Generic;
using SaveData;
using UnityEngine;
using Utils.CustomEvents;

public class LocDB
{
    private const string RESOURCES_DIR = "Localization/";
    private const string DEFAULT_LANGUAGE_ID = "EN";

    private static LocDB s_instance;

    /// <summary>
    /// Starts as null, so the constructor's first SetLanguage always loads a table and raises the
    /// event.
    /// </summary>
    public string m_currentLanguageId;

    private Dictionary<string, string> m_strings = new Dictionary<string, string>();
    private Dictionary<string, string> m_defaultStrings = new Dictionary<string, string>();

    public event Action OnLanguageChanged;

    private LocDB()
    {
        m_defaultStrings = LoadLanguage(DEFAULT_LANGUAGE_ID);
        SetLanguage(GetSavedLanguageId());
        GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnPlayerDataApplied;
    }

    public static LocDB Instance()
    {
        if (s_instance == null)
        {
            s_instance = new LocDB();
        }
        return s_instance;
    }

    public static string Get(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        LocDB db = Instance();
        string text;
        if (db.m_strings.TryGetValue(key, out text) || db.m_defaultStrings.TryGetValue(key, out text))
        {
            return text;
        }
        return key;
    }

    public static bool HasKey(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return false;
        }

        LocDB db = Instance();
        return db.m_strings.ContainsKey(key) || db.m_defaultStrings.ContainsKey(key);
    }

    public SpeedUnit GetCurrentSpeedUnit()
    {
        // Only the EN id gives miles per hour; every other language id gives km/h.
        return m_currentLanguageId == "EN" ? SpeedUnit.MPH : SpeedUnit.KMH;
    }

    private void SetLanguage(string languageId)
    {
        if (string.IsNullOrEmpty(languageId))
        {
            // A null or empty saved id falls back to EN instead of trying to load an asset with no
            // name.
            languageId = DEFAULT_LANGUAGE_ID;
        }

        if (m_currentLanguageId == languageId)
        {
            return;
        }

        m_currentLanguageId = languageId;
        // EN reuses the fallback dictionary instead of loading it again, so both fields then refer
        // to the same table.
        m_strings = languageId == DEFAULT_LANGUAGE_ID ? m_defaultStrings : LoadLanguage(languageId);
        OnLanguageChanged.Call();
    }

    private void OnPlayerDataApplied(PlayerDataHasAppliedFromServerEvent e)
    {
        SetLanguage(GetSavedLanguageId());
    }

    private static string GetSavedLanguageId()
    {
        // Before the save system exists, a fresh LanguageSaveData supplies its default language.
        if (SaveDataProxy.instance != null && SaveDataProxy.instance.saveDataManager != null)
        {
            return SaveDataProxy.instance.Get<LanguageSaveData>().GetLanguage();
        }
        return new LanguageSaveData().GetLanguage();
    }

    // Resources/Localization/<ID>.json: { "#key": "text", ... }
    private static Dictionary<string, string> LoadLanguage(string languageId)
    {
        TextAsset asset = Resources.Load<TextAsset>(RESOURCES_DIR + languageId);
        if (asset == null)
        {
            // A missing non-default language is not logged and yields an empty table, so every Get
            // falls through to EN.
            if (languageId == DEFAULT_LANGUAGE_ID)
            {
                Trace.LogError("Cannot load localization " + RESOURCES_DIR + languageId);
            }
            return new Dictionary<string, string>();
        }

        var strings = SimpleJSON.JSON.Parse<Dictionary<string, string>>(asset.text);
        // A parse failure is logged for any language and also yields an empty table.
        if (strings == null)
        {
            Trace.LogError("Cannot parse localization " + RESOURCES_DIR + languageId);
            return new Dictionary<string, string>();
        }
        return strings;
    }
}
