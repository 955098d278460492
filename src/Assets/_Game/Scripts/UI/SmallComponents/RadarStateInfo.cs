/*
 * Holds the per-radar result of a position update. RadarsArranger reads it to sort radars behind
 * the player and detect overlaps, and Reset clears it for reuse.
 */
using UnityEngine;

namespace UI.SmallComponents
{
    public class RadarStateInfo
    {
        public BaseRadar radar;
        public bool isBehidPlayer;
        public float distanceToPlayerCar;
        public float acrossDistanceToPlayerCar;

        public void Reset(BaseRadar radar = null)
        {
            this.radar = radar;
            isBehidPlayer = false;
            distanceToPlayerCar = 0f;
            acrossDistanceToPlayerCar = 0f;
        }
    }
}
