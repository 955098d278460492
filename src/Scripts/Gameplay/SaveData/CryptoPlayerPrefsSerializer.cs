/*
 * Persists each save-data object as JSON in ObscuredPrefs under its type's full name, and loads it
 * back by parsing that JSON into the requested type, falling back to a new default instance when
 * nothing usable is stored.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJSON;

namespace SaveData
{
    public class CryptoPlayerPrefsSerializer : ISaveDataSerializer
    {
        public CryptoPlayerPrefsSerializer(string cryptoKey)
        {
            // Both settings are static on ObscuredPrefs, so they apply to every ObscuredPrefs use
            // in the process, not just this serializer.
            ObscuredPrefs.lockToDevice = ObscuredPrefs.DeviceLockLevel.Strict;
            ObscuredPrefs.CryptoKey = cryptoKey;
        }

        public ISaveData LoadType(System.Type dataType)
        {
            string key = KeyFromType(dataType);
            ISaveData data = null;

            if (ObscuredPrefs.HasKey(key))
            {
                string savedValue = ObscuredPrefs.GetString(key, string.Empty);
                if (GeneralExtensions.IsNullOrEmtpy(savedValue) == false)
                {
                    data = (ISaveData)JSON.Parse(savedValue, dataType);
                }
            }

            if (data == null)
            {
                // Reached on a missing key, an empty string or a null parse result; the type needs
                // a public parameterless constructor.
                data = (ISaveData)System.Activator.CreateInstance(dataType);
            }

            return data;
        }

        public void SaveType(ISaveData data)
        {
            System.Type dataType = data.GetType();
            string key = KeyFromType(dataType);
            string dataJson = JSON.Serialize(data);
            ObscuredPrefs.SetString(key, dataJson);
            // Each call writes through to storage immediately.
            ObscuredPrefs.Save();
        }

        private string KeyFromType(System.Type type)
        {
            return type.FullName;
        }
    }
}
