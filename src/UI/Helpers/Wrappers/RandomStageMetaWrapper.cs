/*
 * Stage wrapper for random races. It is never locked, sorts by the order given at creation rather
 * than the stage's own order, and reads the required rating straight from the meta instead of the
 * race-type-adjusted value. Select pushes car selection onto the current navigation state, linked
 * with campaign id 3000.
 */
using UnityEngine;
using Zenject;

namespace UI.Helpers.Wrappers
{
    public class RandomStageMetaWrapper : StageMetaWrapper
    {
        private int m_orderInView;

        public RandomStageMetaWrapper(DB.Meta.StageMetaMivatro meta, int orderInView) : base(meta)
        {
            m_orderInView = orderInView;
        }

        public override DB.Meta.RaceType raceType
        {
            get { return DB.Meta.RaceType.RandomRace; }
        }

        public override int requiredRating
        {
            get { return m_meta.requiredRating; }
        }

        public override int orderInView
        {
            get { return m_orderInView; }
        }

        public override bool IsLocked()
        {
            return false;
        }

        public override void Select()
        {
            var navigationManager = DI.DependencyInjector.Resolve<NavigationHistoryManager>();
            navigationManager.AddAndExecuteStackActionToCurrentState((owner) =>
            {
                var context = owner.Push<UIRaceCarSelectionPanelContext>();
                context.LinkToStage(this, 3000);
            });
        }
    }
}
