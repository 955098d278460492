/*
 * Serializable stage type paired with an id that defaults to 10000001.
 */
using System;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [ZalviRel.CustomType]
    public class SpecialRaceStageInfo
    {
        public StageType type;

        public int id = 10000001;
    }
}
