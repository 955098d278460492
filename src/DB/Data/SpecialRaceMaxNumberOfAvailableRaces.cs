/*
 * Serializable special race limit: an amount (default 1) for a level range and race chain, with
 * per-stage info. By default the stage list holds one entry each for Race, CleanRide, Duel,
 * Knockout and SoloRace.
 */
using System;
using System.Collections.Generic;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [ZalviRel.CustomType]
    public class SpecialRaceMaxNumberOfAvailableRaces
    {
        public int amount = 1;

        public int minLevel;
        public int maxLevel;

        public int raceChainId;

        public List<SpecialRaceStageInfo> stagesInfo = new List<SpecialRaceStageInfo>
        {
            new SpecialRaceStageInfo
            {
                type = StageType.Race
            },
            new SpecialRaceStageInfo
            {
                type = StageType.CleanRide
            },
            new SpecialRaceStageInfo
            {
                type = StageType.Duel
            },
            new SpecialRaceStageInfo
            {
                type = StageType.Knockout
            },
            new SpecialRaceStageInfo
            {
                type = StageType.SoloRace
            },
        };
    }
}
