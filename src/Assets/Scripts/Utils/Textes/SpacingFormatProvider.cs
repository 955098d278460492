/*
 * A lazily created singleton that hands out NumberFormatInfo objects for showing numbers. One
 * follows the current LocDB language and is rebuilt whenever the language changes. The other is
 * fixed, with a space as group separator and a comma as decimal separator. Both are clones of the
 * current culture's number format, so only the two separators differ from it.
 */
using Custom;

using UnityEngine;
using System.Globalization;

public class SpacingFormatProvider
{
    NumberFormatInfo m_currentNumberFormatInfo;
    NumberFormatInfo m_stdNumberFormat;

    static SpacingFormatProvider s_instance = null;

    /// <summary>
    /// Created on first use by either static getter; the constructor subscribes to LocDB language
    /// changes.
    /// </summary>
    static SpacingFormatProvider instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new SpacingFormatProvider();
            }
            return s_instance;
        }
    }

    public SpacingFormatProvider()
    {
        LocDB.Instance().OnLanguageChanged += OnLanguageChanged;
        string curLanguageId = LocDB.Instance().m_currentLanguageId;
        m_currentNumberFormatInfo = GetNewNumberFormatInfoForLanguage(curLanguageId);

        m_stdNumberFormat  = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
        m_stdNumberFormat.NumberGroupSeparator = " ";
        m_stdNumberFormat.NumberDecimalSeparator = ",";
    }

    void OnLanguageChanged()
    {
        string curLanguageId = LocDB.Instance().m_currentLanguageId;
        m_currentNumberFormatInfo = GetNewNumberFormatInfoForLanguage(curLanguageId);
    }

    NumberFormatInfo GetNewNumberFormatInfoForLanguage(string language)
    {
        // These defaults apply to any language not listed below. Matching is case-sensitive, so
        // "en" also gets them, and a grouped 1234.5 shows as 1 234,5.
        string groupSeparator = " ";
        string decimalSeparator = ",";

        switch (language)
        {
            // RU and FR keep the default separators.
            case "RU":
            case "FR":
                groupSeparator = " ";
                break;

            // These languages group with a comma and use a dot for decimals, as in 1,234.5.
            case "EN":
            case "ZH":
            case "JA":
            case "KO":
                groupSeparator = ",";
                decimalSeparator = ".";
                break;

            // These keep the comma for decimals and group with a dot, as in 1.234,5.
            case "DE":
            case "ES":
            case "TR":
            case "IT":
                groupSeparator = ".";
                break;
        }

        // Cloning gives a writable copy and leaves the culture's own format object unchanged.
        NumberFormatInfo numberFormatInfo = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
        numberFormatInfo.NumberGroupSeparator = groupSeparator;
        numberFormatInfo.NumberDecimalSeparator = decimalSeparator;

        return numberFormatInfo;
    }

    public static NumberFormatInfo GetCurrentLocalizedNumberFormat()
    {
        return instance.m_currentNumberFormatInfo;
    }

    public static NumberFormatInfo GetStdNumberFormat()
    {
        return instance.m_stdNumberFormat;
    }
}
