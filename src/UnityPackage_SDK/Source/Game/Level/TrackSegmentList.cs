/*
 * Finds which season a segment prefab name belongs to and loads that season's SeasonSegmentList
 * from Resources. Seasons and their names are scanned in order, and the first match wins; if
 * nothing matches, an error is logged and null is returned.
 */
using StackDI;
using TrailDI;
using UnityEngine;

public class TrackSegmentList : MonoBehaviour, DI.ITransientDependency
{
    [System.Serializable]
    public class SeasonInfo
    {
        public string listPrefabName;
        public string[] segmentNames;
    }

    /// <summary>
    /// The full path under Assets; Resources.Load takes the shorter path relative to the Resources
    /// folder.
    /// </summary>
    public static readonly string g_prefabDirectoryFull = "Assets/Resources/Prefabs/TrackSegments/";
    public static readonly string g_prefabDirectory     = "Prefabs/TrackSegments/";

    public SeasonInfo[] seasons;

    public SeasonSegmentList LoadSeasonByPrefab(string prefabName)
    {
        for (int i = 0, n = seasons.Length; i < n; ++i)
        {
            var season = seasons[i];
            for (int j = 0, k = season.segmentNames.Length; j < k; ++j)
            {
                if (season.segmentNames[j] != null && season.segmentNames[j] == prefabName)
                {
                    var list = Resources.Load<SeasonSegmentList>(g_prefabDirectory + season.listPrefabName);
                    return list;
                }
            }
        }

        Trace.LogError("Cannot find season for prefab " + prefabName);
        return null;
    }
} 
