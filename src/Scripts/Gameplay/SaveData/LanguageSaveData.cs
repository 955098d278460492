/*
 * Keeps the chosen language as a short string ID and notifies subscribers whenever SetLanguage
 * stores a value. The starting ID comes from the device's system language, mapped through a fixed
 * table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SaveData
{
    public class LanguageSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        public LanguageSaveData()
        {
            savedLanguage = GetStringID(Application.systemLanguage);
        }

        public string savedLanguage { get; private set; }

        public string GetLanguage()
        {
            return savedLanguage;
        }

        /// <summary>
        /// Any string is stored as given, without being checked against the table.
        /// </summary>
        public void SetLanguage(string language)
        {
            savedLanguage = language;
            Save();
        }

        /// <summary>
        /// Compares against the mapped ID, so any language missing from the table counts as "EN".
        /// For French, GetStringID gives "EN", so this returns true while "EN" is saved.
        /// </summary>
        public bool IsLanguage(SystemLanguage language)
        {
            return savedLanguage == GetStringID(language);
        }

        private static readonly Dictionary<SystemLanguage, string> m_languages = new Dictionary<SystemLanguage, string>
        {
            { SystemLanguage.Russian, "RU" },
            { SystemLanguage.English, "EN" },
            { SystemLanguage.German, "DE" },
            { SystemLanguage.Unknown, "EN" },
        };

        private string GetStringID(SystemLanguage systemLanguage)
        {
            return m_languages.ContainsKey(systemLanguage) ? m_languages[systemLanguage] : "EN";
        }

        private void Save()
        {
            DataInvalidatedEvent.Call(this);
        }
    }
}
