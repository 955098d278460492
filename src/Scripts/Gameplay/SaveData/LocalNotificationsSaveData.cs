/*
 * Tracks which special race types were played in the current session and the previous one, and
 * notifies subscribers on each change. AddPlayedRaceType keeps the current list free of
 * duplicates, and NewSession rolls that list into the previous one.
 */
using System;
using System.Collections.Generic;
using DB.Meta;
using GeneralExtension;

namespace SaveData
{
    public class LocalNotificationsSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        public LocalNotificationsSaveData()
        {
        }

        /// <summary>
        /// Merges both sessions and drops duplicates: previous [XRace] and last [XRace, MonoRace]
        /// give {XRace, MonoRace}.
        /// </summary>
        public HashSet<RaceType> GetUniqueRacesPlayed()
        {
            var races = new List<RaceType>(6);
            races.AddRange(specialRacesPlayedPrevSession);
            races.AddRange(specialRacesPlayedLastSession);

            return new HashSet<RaceType>(races);
        }

        public void AddPlayedRaceType(RaceType raceType)
        {
            if (specialRacesPlayedLastSession.Contains(raceType))
                return;

            specialRacesPlayedLastSession.Add(raceType);
            Save();
        }

        public void NewSession()
        {
            // ShallowCopy is taken before Clear, so the previous-session list receives the entries
            // rather than an emptied list.
            specialRacesPlayedPrevSession = specialRacesPlayedLastSession.ShallowCopy();
            specialRacesPlayedLastSession.Clear();
            Save();
        }

        public List<RaceType> specialRacesPlayedLastSession = new List<RaceType>(3);
        public List<RaceType> specialRacesPlayedPrevSession = new List<RaceType>(3);

        private void Save()
        {
            DataInvalidatedEvent.Call(this);
        }
    }
}
