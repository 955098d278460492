/*
 * Converts between type-keyed and name-keyed save-data dictionaries: one direction keys by
 * Type.FullName so the map can be written as JSON, and the other resolves each name back to a
 * type.
 */
using System.Collections.Generic;
using System.Reflection;

namespace SaveData
{
    public static class SaveDataConverter
    {
        public static Dictionary<string, ISaveData> ToJsonFriendlySaveData(Dictionary<System.Type, ISaveData> saveData)
        {
            Dictionary<string, ISaveData> jsonFriendlyData = new Dictionary<string, ISaveData>();

            foreach (KeyValuePair<System.Type, ISaveData> pair in saveData)
            {
                var key = pair.Key.FullName;
                jsonFriendlyData[key] = pair.Value;
            }

            return jsonFriendlyData;
        }

        public static Dictionary<System.Type, ISaveData> FromJsonFriendlySaveData(Dictionary<string, ISaveData> jsonFriendlyData)
        {
            var result = new Dictionary<System.Type, ISaveData>();
            // Names are looked up only in the assembly that defines ISaveData, so save-data types
            // from other assemblies are not found.
            Assembly assembly = Assembly.GetAssembly(typeof(ISaveData));

            foreach (KeyValuePair<string, ISaveData> pair in jsonFriendlyData)
            {
                var key = pair.Key;
                var type = assembly.GetType(key);
                // Entries whose type name does not resolve are dropped rather than failing the
                // whole conversion.
                if (type == null) continue;
                result[type] = pair.Value;
            }

            return result;
        }
    }
}
