/*
 * Radar that measures the player's distance to the nearest race point and resets when the points
 * run out.
 */
using DI;
using UnityEngine;

namespace UI.SmallComponents.RacePoints
{
    public class LanePointRadar : LaneRadarBase
    {
        protected RacePointsManager m_racePointsManager;

        protected override void Awake()
        {
            base.Awake();
            m_racePointsManager = DependencyInjector.Resolve<RacePointsManager>();
        }

        public override void SetActive(bool value)
        {
            base.SetActive(value);
            
            // Removing the handler first means repeated SetActive calls leave at most one
            // subscription, and an inactive radar ends with none.
            m_racePointsManager.RacePointsCountChangeEvent -= OnRacePointsCountChange;
            
            if (m_active)
            {
                m_racePointsManager.RacePointsCountChangeEvent += OnRacePointsCountChange;
            }
        }

        protected virtual void OnRacePointsCountChange(int current, int total)
        {
            // A count of zero or less means no points remain, so the radar is reset.
            if (current <= 0)
            {
                Reset();
            }
        }

        protected override Vector2 CalcDistance()
        {
            var currentTrackItem = GetPlayerBaseCar().positionOnTrack;
            return m_racePointsManager.GetDistanceToNearestRacePoint(currentTrackItem);
        }
    }
}
