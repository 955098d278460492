/*
 * Loads the current stage's XML level data, preferring CDN bytes and falling back to a Resources
 * asset, and seeds a level-specific Unity random sequence. That sequence is kept in a static state
 * which the LevelStableRandom helpers swap in for each draw, so draws depend only on the level and
 * on how many draws came before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DB.Meta;
using DI;
using JetBrains.Annotations;
using SaveData;
using UnityEngine;
using Random = UnityEngine.Random;

namespace DynamicModels
{
    public class CurrentLevelData : DynamicModel
    {
        // Рандом
        private static Random.State m_randomState;

        public StageMetaMivatro stageMeta { get; private set; }

        public LevelData currentLevelData { get; private set; }

        public override void OnDestroy()
        {
        }

        public bool LoadLevel(string xmlLevelName, StageMetaMivatro meta)
        {
            stageMeta = meta;

            // Seeding happens before loading, so the random state is reset even when the load then
            // fails.
            InitRandomGenerator(xmlLevelName, meta);

            byte[] bytesData = CDNManagerStages.GetStageAsBytesByResourcePath(xmlLevelName);
            // An empty CDN result falls back to the bundled text asset.
            if (bytesData.Length == 0)
            {
                TextAsset assetText = Resources.Load<TextAsset>(xmlLevelName);
                if (assetText == null)
                {
                    return false;
                }
                bytesData = assetText.bytes;               
            }

            try
            {
                currentLevelData = XMLHelpers.LoadXMLData<LevelData>(new MemoryStream(bytesData));
                return true;
            }
            catch (Exception e)
            {
                Trace.LogError("Error pasing XML asset: " + xmlLevelName + ": " + e);
            }

            // Reached only after a parse error, which leaves currentLevelData at its previous
            // value.
            return false;
        }

        private void InitRandomGenerator(string xmlLevelName, StageMetaMivatro meta)
        {
            int seed = xmlLevelName.GetHashCode() ^ meta.name.GetHashCode();
            // Any bossId other than -1 replaces the name-based seed with one from bossId alone, so
            // stages sharing a bossId share their sequence.
            if (meta.bossId != -1)
            {
                seed = 247 * meta.bossId;
            }
            Random.InitState(seed);
            m_randomState = Random.state;
        }

        public static void RestoreStableRandom()
        {
            Random.state = m_randomState;
        }

        public static void SaveStableRandom()
        {
            m_randomState = Random.state;
        }

        public static int LevelStableRandom(int min, int max)
        {
            // Unity's global generator is left at the saved level state after the call; the
            // integer max is exclusive.
            RestoreStableRandom();
            int r = Random.Range(min, max);
            SaveStableRandom();
            return r;
        }

        /// <summary>
        /// Requires a non-empty list; the index ranges from 0 to Count-1.
        /// </summary>
        public static T LevelStableRandom<T>([NotNull] List<T> list)
        {
            return list[LevelStableRandom(0, list.Count)];
        }

        public static T LevelStableRandom<T>([NotNull] T[] array)
        {
            return array[LevelStableRandom(0, array.Length)];
        }
    }
}
