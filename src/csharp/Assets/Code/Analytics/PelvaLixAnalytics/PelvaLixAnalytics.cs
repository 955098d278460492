/*
 * Sends one Unity Analytics custom event named "category_action", with category and action also
 * stored as parameters and any extra pairs added.
 */
using System.Collections.Generic;

public static class PelvaLixAnalytics
{
    private const string CATEGORY_KEY = "category";
    private const string ACTION_KEY = "action";

    public static void LogEvent(string category, string action, Dictionary<string, string> parameters = null)
    {
        var eventData = new Dictionary<string, object>();
        eventData[CATEGORY_KEY] = category;
        eventData[ACTION_KEY] = action;

        if (parameters != null)
        {
            foreach (var pair in parameters)
            {
                // An extra key named category or action overwrites that value.
                eventData[pair.Key] = pair.Value;
            }
        }

        UnityEngine.Analytics.Analytics.CustomEvent(category + "_" + action, eventData);
    }
}
