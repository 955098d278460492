// Stand-in for CodeStage Anti-Cheat Toolkit's CryptoPlayerPrefs: ints and floats kept through ObscuredPrefs.
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;

namespace CodeStage.AntiCheat.Storage
{
    public static class CryptoPlayerPrefs
    {
        public static bool HasKey(string key) { return ObscuredPrefs.HasKey(key); }
        public static void DeleteKey(string key) { ObscuredPrefs.DeleteKey(key); }
        public static void Save() { ObscuredPrefs.Save(); }
        public static void SetInt(string key, int value) { ObscuredPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            return int.TryParse(ObscuredPrefs.GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }
        public static void SetFloat(string key, float value) { ObscuredPrefs.SetString(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return float.TryParse(ObscuredPrefs.GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : defaultValue;
        }
    }
}
