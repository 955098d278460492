/*
 * Radar for a rival car. It refreshes the rival's race position from the race manager on each
 * detailed update, so IsRivalAtPosition compares against the latest value.
 */
using UnityEngine;

namespace UI.SmallComponents
{
    public class RivalCarRadar : BaseRadar
    {
        private int m_position;

        public void Link(Transform parent, RivalCar rival, PlayerCar playerCar)
        {
            ResetCachedDistance();
            // The cast throws if parent is not a RectTransform.
            Link((RectTransform)parent, rival.racerCar, rival.baseCar, playerCar);
        }

        protected override void UpdateDetailedInfo(float distanceToPlayer)
        {
            m_position = m_raceManager.GetRaceInfo(m_racerCar).position;

            base.UpdateDetailedInfo(distanceToPlayer);
        }

        public override bool IsRivalAtPosition(int position)
        {
            return m_position == position;
        }
    }
}
