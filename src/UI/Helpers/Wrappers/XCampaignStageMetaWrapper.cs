/*
 * Stage wrapper for X races. Attempts, the lock timer and the initial lock all come from the
 * shared XRace object. The stage is locked when XRace marks it locked from the start or, through
 * the base, when attempts reach zero or availability locks it. Select shows a race preview in
 * place of the X race chain screen.
 */
using UnityEngine;

namespace UI.Helpers.Wrappers
{
    public class XCampaignStageMetaWrapper : HardcodedCarCampaignMetaWrapper
    {
        private XRace m_xRace;

        public XCampaignStageMetaWrapper(DB.Meta.StageMetaMivatro meta, int carId, XRace xRace) : base(meta, carId)
        {
            m_xRace = xRace;
        }

        public override DB.Meta.RaceType raceType
        {
            get { return DB.Meta.RaceType.XRace; }
        }

        public override int attemptsLeft
        {
            get { return m_xRace.GetAttemptsLeftForStage(m_meta); }
        }

        public override float timeLeft
        {
            get
            {
                // Returns 0 when the stage has no lock timer; otherwise returns the XRace timer's
                // seconds left, a query that takes no stage id.
                if (!m_xRace.DoesLockTimerExist(m_meta.id))
                    return 0;
                else
                    return m_xRace.GetLockTimerSecondsLeft();
            }
        }

        public override bool IsLocked()
        {
            if (m_xRace.IsStageInitiallyLocked(m_meta.id))
                return true;
            else
                return base.IsLocked();
        }

        protected override void OnSelect(ContextOwner owner)
        {
            var context = owner.SubstitutePush<UIXRaceChainContext, UIRacePreviewPanelContext>();
            // Uses the meta's hardcodedCarId, not the car id passed to the constructor.
            context.Link(this, CampaignsIds.X_ID(m_meta.hardcodedCarId), m_meta.hardcodedCarId);
        }
    }
}
