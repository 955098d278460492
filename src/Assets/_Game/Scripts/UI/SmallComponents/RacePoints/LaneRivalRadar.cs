/*
 * Lane radar that points at the nearest rival still in the race. Each UpdateState picks, among
 * rivals whose race info is not failed, the one with the smallest absolute along-track distance to
 * the player. It then lets the base class compute and show the offset. The rival's lane position
 * is its pos2dX divided by the half road width cached in SetActive.
 */
using UI.SmallComponents.RacePoints;
using UnityEngine;

namespace UI.SmallComponents.RacePoints
{
    public class LaneRivalRadar : LaneRadarBase
    {
        protected CarsManager m_carsManager;
        protected TrackBuilder m_trackBuilder;
        protected RivalCar m_rivalCar;
        protected RaceManager m_raceManager;
        protected BaseCar m_playerBaseCar;

        protected float m_halfRoadWidth;

        protected override void Awake()
        {
            base.Awake();
            m_carsManager = RaceGameCtx.instance.carsManager;
            m_trackBuilder = RaceGameCtx.instance.trackBuilder;
            m_raceManager = DI.DependencyInjector.Resolve<RaceManager>();
        }

        public override void SetActive(bool value)
        {
            base.SetActive(value);

            if (m_active)
            {
                m_carPositionOnTrack = GetPlayerBaseCar().positionOnTrack;
                float roadWidth = m_carPositionOnTrack.trackItem.instance.GetRoadWidth();
                // Half the width turns the rival's pos2dX into half-road units, like those the
                // base class uses for the player.
                m_halfRoadWidth = roadWidth / 2f;
            }
        }

        protected override void UpdateState()
        {
            if (m_active)
            {
                // Falls back to the race context if Awake found no cars manager.
                m_carsManager = m_carsManager ?? RaceGameCtx.instance.carsManager;

                float playerDistanceFromStart = GetPlayerBaseCar().positionOnTrack.distanceFromStart;

                RivalCar rivalCar = null;
                // -1 marks that no candidate has been found yet; distances are absolute, so a real
                // distance is never negative.
                float minDistance = -1;
                m_carsManager.ForRivalCars((targetCar)=>
                {
                    var info = m_raceManager.GetRaceInfo(targetCar.racerCar);
                    if (!info.failed)
                    {
                        float distance = Mathf.Abs(targetCar.baseCar.positionOnTrack.distanceFromStart - playerDistanceFromStart);
                        if (minDistance == -1 || distance < minDistance)
                        {
                            rivalCar = targetCar;
                            minDistance = distance;
                        }
                    }
                });
                // Stays null when every rival has failed or there are none; CalcDistance then
                // returns a zero vector.
                m_rivalCar = rivalCar;
            }

            base.UpdateState();
        }

        protected override Vector2 CalcDistance()
        {
            Vector2 distance = Vector2.zero;
            if (m_rivalCar != null)
            {
                var rivalPosition = m_rivalCar.baseCar.positionOnTrack;
                float distanceFromStart = rivalPosition.distanceFromStart;
                float lanePosition = rivalPosition.pos2dX / m_halfRoadWidth;

                distance = GetDistanceFrom(m_carPositionOnTrack, lanePosition, distanceFromStart);
            }

            return distance;
        }
    }
}
