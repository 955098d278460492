/*
 * Persists difficulty compensator coefficient states as an array indexed by a fixed
 * StageType-to-index table. SaveCoeffs rebuilds the array from a dictionary and raises
 * DataInvalidatedEvent. LoadCoeffs pushes each stored state back into a dictionary the caller has
 * already filled.
 */
using System;
using System.Collections.Generic;
using DB.Meta;

namespace SaveData
{
    [System.Serializable]
    public class DifficultyCompensatorSaveData : ISaveData
    {
        #region Events

        public event Action<ISaveData> DataInvalidatedEvent;

        #endregion

        #region Serialized fields

        /// <summary>
        /// Empty by default, so LoadCoeffs does nothing until the first SaveCoeffs.
        /// </summary>
        public DifficultyCompensatorCoeffState[] states = new DifficultyCompensatorCoeffState[0];
        
        #endregion

        #region Constructor

        public DifficultyCompensatorSaveData()
        {
        }

        #endregion

        #region Public API

        public void SaveCoeffs(Dictionary<StageType, DifficultyCompensatorCoeff> coeffs)
        {
            // The array length equals the dictionary count, so each key's mapped index must be
            // below it. SoloRace and Race give length 2, with their states at 0 and 1.
            states = new DifficultyCompensatorCoeffState[coeffs.Count];
            foreach(var pair in coeffs)
            {
                int index = StageTypeToIndex(pair.Key);
                states[index] = pair.Value.GetState();
            }

            DataInvalidatedEvent?.Invoke(this);
        }

        /// <summary>
        /// Seven stage types map to 0..6, and both lookups scan this table linearly.
        /// </summary>
        private static readonly KeyValuePair<StageType, int>[] StageTypeToIndexArray = new KeyValuePair<StageType, int>[]
        {
            new KeyValuePair<StageType, int>(StageType.SoloRace, 0),
            new KeyValuePair<StageType, int>(StageType.Race, 1),
            new KeyValuePair<StageType, int>(StageType.Knockout, 2),
            new KeyValuePair<StageType, int>(StageType.Duel, 3),
            new KeyValuePair<StageType, int>(StageType.CleanRide, 4),
            new KeyValuePair<StageType, int>(StageType.Points, 5),
            new KeyValuePair<StageType, int> (StageType.Police, 6),
        };

        static int StageTypeToIndex (StageType stageType)
        {
            for (int i = 0; i < StageTypeToIndexArray.Length; i++)
            {
                var p = StageTypeToIndexArray[i];
                if (p.Key == stageType)
                    return p.Value;
            }
            // available as invariant
            return 0;
        }
        static StageType IndexToStageType(int index)
        {
            for (int i = 0; i < StageTypeToIndexArray.Length; i++)
            {
                var p = StageTypeToIndexArray[i];
                if (p.Value == index)
                    return p.Key;
            }
            // StageType.None marks an index with no table entry.
            return StageType.None;
        }

        public void LoadCoeffs (Dictionary<StageType, DifficultyCompensatorCoeff> coeffs)
        {
            for (int i = 0; i < states.Length; i++)
            {
                var st = IndexToStageType(i);
                // Stops at the first unmapped index, which only happens past 6. Each mapped type
                // must be a key in coeffs, since the indexer throws KeyNotFoundException
                // otherwise.
                if (st != StageType.None)
                {
                    coeffs[st].SetState(states[i]);
                }
                else return;
            }
        }

        #endregion
    }
}
