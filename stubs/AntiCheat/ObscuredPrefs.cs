// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredPrefs: PlayerPrefs whose keys and values are stored encrypted
// with CryptoKey (and, when locked to the device, with the device id).
using System;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public enum DeviceLockLevel { None, Soft, Strict }

        public static string CryptoKey { get; set; } = "e806f6";
        public static DeviceLockLevel lockToDevice { get; set; }

        private static string Secret { get { return lockToDevice == DeviceLockLevel.None ? CryptoKey : CryptoKey + SystemInfo.deviceUniqueIdentifier; } }

        internal static string Xor(string text, string secret)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] key = Encoding.UTF8.GetBytes(secret);
            for (int i = 0; i < data.Length && key.Length > 0; i++) data[i] ^= key[i % key.Length];
            return Convert.ToBase64String(data);
        }

        internal static string Unxor(string encoded, string secret)
        {
            byte[] data;
            try { data = Convert.FromBase64String(encoded); }
            catch (FormatException) { return null; }
            byte[] key = Encoding.UTF8.GetBytes(secret);
            for (int i = 0; i < data.Length && key.Length > 0; i++) data[i] ^= key[i % key.Length];
            return Encoding.UTF8.GetString(data);
        }

        private static string EncryptKey(string key) { return Xor(key, CryptoKey); }

        public static bool HasKey(string key) { return PlayerPrefs.HasKey(EncryptKey(key)); }
        public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(EncryptKey(key)); }
        public static void SetString(string key, string value) { PlayerPrefs.SetString(EncryptKey(key), Xor(value ?? "", Secret)); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string stored = PlayerPrefs.GetString(EncryptKey(key), null);
            return stored == null ? defaultValue : Unxor(stored, Secret) ?? defaultValue;
        }
        public static void Save() { PlayerPrefs.Save(); }
    }
}
