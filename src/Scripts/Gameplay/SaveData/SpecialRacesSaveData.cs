/*
 * Tracks which special races the player has seen: a flag for the random race and lists of car ids
 * for mono and X races. Setters add with AddOnce or remove by car id, and every setter notifies
 * subscribers even when nothing changed.
 */
using System;
using System.Collections.Generic;

public class SpecialRacesSaveData : SaveData.ISaveData
{
    public bool randomRaceSeen = false;
    public List<int> monoRaceSeen = new List<int>();
    public List<int> xRaceSeen = new List<int>();

    public event Action<SaveData.ISaveData> DataInvalidatedEvent;

    public bool HasNotSeenMonoRace(int carId)
    {
        // A car id missing from the list counts as not seen.
        return !monoRaceSeen.Contains(carId);
    }

    public void SetSeenMonoRace(int carId, bool isSeen)
    {
        // Marking as seen adds the id once, and marking as unseen removes it only when present.
        if (isSeen)
        {
            monoRaceSeen.AddOnce(carId);
        }
        else if (monoRaceSeen.Contains(carId))
        {
            monoRaceSeen.Remove(carId);
        }

        Save();
    }

    public bool HasNotSeenXRace(int carId)
    {
        return !xRaceSeen.Contains(carId);
    }

    public void SetSeenXRace(int carId, bool isSeen)
    {
        if (isSeen)
        {
            xRaceSeen.AddOnce(carId);
        }
        else if (xRaceSeen.Contains(carId))
        {
            xRaceSeen.Remove(carId);
        }
        Save();
    }

    public bool HasNotSeenRandomRace()
    {
        return !randomRaceSeen;
    }

    public void SetSeenRandomRace(bool isSeen)
    {
        randomRaceSeen = isSeen;
        Save();
    }

    private void Save()
    {
        DataInvalidatedEvent.Call(this);
    }
}
