/*
 * Holds the gold, silver and bronze drift score thresholds and maps a finish rank to one of them.
 */
using ZalviRel;
using DB.Globals;
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class DriftRaceScoresSetup
    {
        public int goldScore;
        public int silverScore;
        public int bronzeScore;

        public int GetScoreByRank(int rank)
        {
            // Rank 1 gives gold and rank 2 gives silver. Every other rank, including 0 and
            // negatives, falls to bronze.
            switch (rank)
            {
                case 1:
                    return goldScore;
                case 2:
                    return silverScore;
                default:
                    return bronzeScore;
            }
        }

        public int GetMaxScore()
        {
            // Uses the rank set as raceMaxSuccessPosition in global params; a value of 3 there
            // yields bronzeScore.
            return GetScoreByRank(GlobalParams.instance.general.raceMaxSuccessPosition);
        }
    }
}
