// Stand-in for CryptoPlayerPrefs (encrypted PlayerPrefs asset): keys are hashed, values are stored XOR-scrambled in UnityEngine.PlayerPrefs.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class CryptoPlayerPrefs
{
    private const string SALT = "CryptoPlayerPrefs";

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(HashKey(key));
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(HashKey(key));
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        string value = GetValue(key);
        int result;
        return value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public static void SetInt(string key, int value)
    {
        SetValue(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        string value = GetValue(key);
        float result;
        return value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public static void SetFloat(string key, float value)
    {
        SetValue(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    private static string GetValue(string key)
    {
        string hashedKey = HashKey(key);
        if (!PlayerPrefs.HasKey(hashedKey))
        {
            return null;
        }

        try
        {
            byte[] data = Convert.FromBase64String(PlayerPrefs.GetString(hashedKey, string.Empty));
            return Encoding.UTF8.GetString(Scramble(data, hashedKey));
        }
        catch (FormatException)
        {
            return null;
        }
    }

    private static void SetValue(string key, string value)
    {
        string hashedKey = HashKey(key);
        byte[] data = Scramble(Encoding.UTF8.GetBytes(value), hashedKey);
        PlayerPrefs.SetString(hashedKey, Convert.ToBase64String(data));
    }

    private static string HashKey(string key)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(SALT + key));
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }

    private static byte[] Scramble(byte[] data, string hashedKey)
    {
        byte[] keyBytes = Encoding.ASCII.GetBytes(hashedKey);
        byte[] result = new byte[data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            result[i] = (byte)(data[i] ^ keyBytes[i % keyBytes.Length]);
        }
        return result;
    }
}
