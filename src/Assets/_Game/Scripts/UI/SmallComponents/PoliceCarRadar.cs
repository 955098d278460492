/*
 * Radar for a cop car that remembers which cop it is linked to, so callers can test IsSameCop;
 * Unlink clears only that reference.
 */
using UnityEngine;

namespace UI.SmallComponents
{
    public class PoliceCarRadar : BaseRadar
    {
        private CopCar m_cop;

        public void Link(RectTransform parent, CopCar cop, PlayerCar playerCar)
        {
            ResetCachedDistance();
            m_cop = cop;
            Link(parent, cop.racerCar, cop.baseCar, playerCar);
        }
        
        public void Unlink()
        {
            m_cop = null;
        }

        public bool IsSameCop(CopCar cop)
        {
            return m_cop != null && m_cop.Equals(cop);
        }
    }
}
