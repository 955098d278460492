// Stand-in for Facebook.Unity.Utilities (the SDK's dictionary helper).
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class Utilities
    {
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object resultObj;
            // A null dictionary gives false here, where the SDK's version throws.
            if (dictionary != null && dictionary.TryGetValue(key, out resultObj) && resultObj is T)
            {
                value = (T)resultObj;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
