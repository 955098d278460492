/*
 * Loads a free-race cover sprite from Resources: the icon type's value picks the folder, and the
 * string id is appended to it.
 */
using UnityEngine;

public static class FreeRaceUIUtils
{
    public static string[] paths = new string[2] { "UI/FreeRace/Covers/", "UI/FreeRace/SecondCovers/" };

    public static Sprite GetIcon(FreeRaceCoverIconType type, string stringId)
    {
        string path = paths[(int)type] + stringId;
        return Resources.Load<Sprite>(path);
    }
}
