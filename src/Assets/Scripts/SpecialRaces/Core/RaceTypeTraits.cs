/*
 * Sorts race types with three fixed membership tests: special races (MonoRace, RandomRace, XRace),
 * races with a hardcoded car (MonoRace, XRace), and races bound to the linear campaign (Campaign,
 * XRace, MonoRace).
 */
using DB;
using DB.Meta;

namespace SpecialRaces
{
    public static class RaceTypeTraits
    {
        public static bool IsRaceSpecial(RaceType raceType)
        {
            return raceType == RaceType.MonoRace ||
                   raceType == RaceType.RandomRace ||
                   raceType == RaceType.XRace;
        }

        /// <summary>
        /// RandomRace is special but lets the car vary.
        /// </summary>
        public static bool IsRaceCarHardcoded(RaceType raceType)
        {
            return raceType == RaceType.MonoRace ||
                   raceType == RaceType.XRace;
        }

        public static bool IsRaceBoundToLinearCampaign(RaceType raceType)
        {
            return raceType == RaceType.Campaign ||
                   raceType == RaceType.XRace ||
                   raceType == RaceType.MonoRace;
        }
    }
}
