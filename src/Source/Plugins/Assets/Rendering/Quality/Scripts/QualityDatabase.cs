/*
 * Chooses a quality level from the GPU name and the screen size. Init loads GPU entries from the
 * local database. GetGflopsByGpuName keeps every entry whose name words all appear in the device
 * name. GetQualityLevel turns the matches into one gflops figure: it indexes among several
 * matches, takes a single match directly, or interpolates between level thresholds when nothing
 * matches. In the first and last cases a screen-size performance factor steers the result. The
 * figure is then compared with each level's gflops threshold in array order. QualityInfo bundles
 * the result for QualityManager and its log output.
 */
using System.Collections.Generic;
using System.Linq;
using DB;
using DB.Meta;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rendering
{
    [CreateAssetMenu(fileName = "QualityDatabase", menuName = "Rendering/Quality Database")]
    public class QualityDatabase : ScriptableObject
    {
        /// <summary>
        /// One row of the screen-size table that GetPerformanceFactorByPixels scans.
        /// </summary>
        [System.Serializable]
        private class PixelsFactorPair
        {
            public int pixels;
            public float performanceFactor;
        }

        /// <summary>
        /// One level's settings and the gflops threshold GetQualityLevel compares against.
        /// </summary>
        [System.Serializable]
        private class QualityLevel
        {
            public QualitySettings settings;
            public float gflops;
        }
        
        [SerializeField, FormerlySerializedAs("m_defaultConfig")]
        private QualitySettings m_defaultSettings;

        [SerializeField, FormerlySerializedAs("m_qualityGflopsPairs")]
        private QualityLevel[] m_qualityLevels;
        /// <summary>
        /// Stays null until Init runs, so name lookups require Init first.
        /// </summary>
        private List<QualityMetaMivatro> m_gpuInfos;

        [SerializeField] private PixelsFactorPair[] m_pixelsFactorPairs;

        public QualitySettings GetDefaultSettings() => m_defaultSettings;

        public void Init()
        {
            BaseModel localDB = DI.DependencyInjector.Resolve<BaseModel>();
            m_gpuInfos = localDB.QueryAll<QualityMetaMivatro>();
        }

        /// <summary>
        /// An entry matches when every space-separated word of its name is a substring of gpuName
        /// with hyphens turned into spaces; the entry "Alpha 500" matches the device "Vendor
        /// Alpha-500 X".
        /// </summary>
        private List<QualityMetaMivatro> GetGflopsByGpuName(string gpuName)
        {
            List<QualityMetaMivatro> result = new List<QualityMetaMivatro>();
            
            for (int i = 0; i < m_gpuInfos.Count; ++i)
            {
                string pattern = gpuName.Replace('-', ' ');
                string[] split = m_gpuInfos[i].name.Split(' ');

                bool valid = true;
                for (int j = 0; j < split.Length; ++j)
                {
                    // string.Contains is case-sensitive and matches substrings, so the word "50"
                    // also matches "500".
                    if (!pattern.Contains(split[j]))
                    {
                        valid = false;
                        break;
                    }
                }

                if (valid)
                {
                    result.Add(m_gpuInfos[i]);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Returns the factor of the first pair whose pixels is below the count, or else the last
        /// pair's factor. With pairs (2000000, 0.5), (1000000, 0.8), (0, 1.0), a 1920×1080 screen
        /// (2073600) gives 0.5 and 1280×720 (921600) gives 1.0.
        /// </summary>
        public float GetPerformanceFactorByPixels(int pixels)
        {
            for (int i = 0; i < m_pixelsFactorPairs.Length; ++i)
            {
                if (m_pixelsFactorPairs[i].pixels < pixels || i == m_pixelsFactorPairs.Length - 1)
                {
                    return m_pixelsFactorPairs[i].performanceFactor;
                }
            }

            // Reached only with an empty table.
            return 0f;
        }

        public QualityInfo GetQualityInfo(string gpuName, int width, int height)
        {
            List<QualityMetaMivatro> gpuInfos = GetGflopsByGpuName(gpuName);

            float gflops;
            int level = GetQualityLevel(gpuInfos, width, height, out gflops);
            return new QualityInfo()
            {
                gpuName = gpuName,
                detectedLevel = level,
                gpuInfos = gpuInfos,
                gflops = gflops,
            };
        }

        public int GetQualityLevel(List<QualityMetaMivatro> gpuInfos, int width, int height, out float gflops)
        {
            // With several matches the factor picks an index; for 3 matches and factor 0.5,
            // RoundToInt(2 × 0.5) gives index 1.
            if (gpuInfos.Count > 1)
            {
                float performanceFactor = GetPerformanceFactorByPixels(width * height);

                int index = Mathf.RoundToInt((gpuInfos.Count - 1) * performanceFactor);

                // Keeps factors above 1 from indexing past the last match.
                if (index >= gpuInfos.Count)
                {
                    index = gpuInfos.Count - 1;
                }

                gflops = gpuInfos[index].gflops;
            }
            else if (gpuInfos.Count == 0)
            {
                float performanceFactor = GetPerformanceFactorByPixels(width * height);

                // With no match the factor interpolates from the last level's gflops (factor 0) to
                // the first level's (factor 1); last 100 and first 1000 with factor 0.8 give 820.
                gflops = Mathf.Lerp(m_qualityLevels[m_qualityLevels.Length - 1].gflops, m_qualityLevels[0].gflops, performanceFactor);
            }
            else
            {
                gflops = gpuInfos[0].gflops;
            }
            // Returns the first level whose threshold is below gflops, or else the last level;
            // thresholds [800, 400, 0] give level 0 for 820, level 1 for 500 and level 2 for
            // exactly 400.
            for (int i = 0; i < m_qualityLevels.Length; i++)
            {
                if (m_qualityLevels[i].gflops < gflops || i == m_qualityLevels.Length - 1)
                {
                    return i;
                }
            }

            // Reached only when there are no levels.
            return 0;
        }

        public int GetLevelsCount() => m_qualityLevels.Length;

        public QualitySettings GetSettings(int level)
        {
            return m_qualityLevels[level].settings;
        }

        public bool IsValidLevel(int level)
        {
            return level >= 0 && level < GetLevelsCount();
        }
    }
}

/// <summary>
/// The database fills the detection fields, and QualityManager adds autoDetection and currentLevel
/// before logging.
/// </summary>
public class QualityInfo
{
    public string gpuName;
    public int detectedLevel;
    public List<QualityMetaMivatro> gpuInfos;
    public float gflops;
    public bool autoDetection;
    public int currentLevel;

    public string GetGflopsAsString()
    {
        // Every entry is followed by ", ", the last one included, giving for example "Entries[2]:
        // A (10gflops), B (20gflops), ".
        string gflops = gpuInfos.Aggregate(string.Empty, (current, info) => 
            current + $"{info.name} ({info.gflops}gflops)" + ", ");

        return $"Entries[{gpuInfos.Count}]: {gflops}";
        
    }

    public override string ToString()
    {
        return $"[QUALITY] GPU = '{gpuName}', {(autoDetection ? "Auto" : "Manual")} Detection, Levels = Current {currentLevel}/Detected {detectedLevel} ({gflops}gflops), {GetGflopsAsString()}";
    }
}
