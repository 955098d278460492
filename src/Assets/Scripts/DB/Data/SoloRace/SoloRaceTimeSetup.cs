/*
 * Holds a configured gold time plus an extra time that is reachable only through the methods
 * below; GetTime returns their sum.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public struct SoloRaceTimeSetup
    {
        public int goldTime;

        private int m_extraTime;

        /// <summary>
        /// Example: goldTime 60 with an extra time of 15 gives 75.
        /// </summary>
        public int goldTimeWithExtraTime => goldTime + m_extraTime;

        public int GetTime()
        {
            return goldTimeWithExtraTime;
        }

        public void SetExtraTime(int value)
        {
            m_extraTime = value;
        }

        public int GetExtraTime()
        {
            return m_extraTime;
        }
    }
}
