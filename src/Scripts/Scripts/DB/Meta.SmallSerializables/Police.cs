/*
 * Serializable police-mode settings: per-rival starting distance and health, collected in a list.
 */
using System;
using System.Collections.Generic;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class PoliceModeRivalData
    {
        public int startingDistance = 10;
        public int health = 100;

        /// <summary>
        /// A single shared mutable instance. Its health of 300 differs from the 100 a new instance
        /// gets.
        /// </summary>
        public static PoliceModeRivalData Default = new PoliceModeRivalData
        {
            health = 300,
            startingDistance = 10
        };
    }

    [Serializable]
    [CustomType]
    public class PoliceModeData
    {
        public List<PoliceModeRivalData> rivalData;
    }
}
