/*
 * Exposes the app version as a string, as a single sortable integer, and prefixed with a platform
 * name. The integer packs the parts as major*10000 + minor*100 + patch, and ConvertLinearToString
 * reverses this: 10203 gives 1.2.3.
 */
using UnityEngine;

public static class GameVersion
{
    private const int MAJOR_MULTIPLIER = 10000;
    private const int MINOR_MULTIPLIER = 100;

    public static string versionAsString
    {
        get { return Application.version; }
    }

    public static int versionAsLinearNumber
    {
        get { return ConvertStringToLinear(Application.version); }
    }

    public static string platformAndVersionAsString
    {
        get { return GetPlatformName() + "_" + versionAsString; }
    }

    public static string ConvertLinearToString(int linearVersion)
    {
        int major = linearVersion / MAJOR_MULTIPLIER;
        int minor = linearVersion % MAJOR_MULTIPLIER / MINOR_MULTIPLIER;
        int patch = linearVersion % MINOR_MULTIPLIER;
        return string.Format("{0}.{1}.{2}", major, minor, patch);
    }

    private static int ConvertStringToLinear(string version)
    {
        int[] parts = new int[3];
        if (!string.IsNullOrEmpty(version))
        {
            string[] split = version.Split('.');
            for (int i = 0; i < split.Length && i < parts.Length; i++)
            {
                // TryParse leaves a non-numeric part as 0. Parts past the third are ignored and
                // missing ones count as 0, so 2.5 gives 20500.
                int.TryParse(split[i], out parts[i]);
            }
        }
        return parts[0] * MAJOR_MULTIPLIER + parts[1] * MINOR_MULTIPLIER + parts[2];
    }

    private static string GetPlatformName()
    {
        // Any platform other than Android or iOS, the editor included, reports standalone.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return "android";
            case RuntimePlatform.IPhonePlayer:
                return "ios";
            default:
                return "standalone";
        }
    }
}
