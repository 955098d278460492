using System;
using UnityEngine;
using Zenject;

namespace UI.Helpers.Wrappers
{
    /// <summary>
    /// Adapts a stage meta record to IRaceMetaWrapper for race lists. Most values come straight
    /// from the meta. Virtual members give defaults that subclasses override: unlimited attempts,
    /// no timer, the Race type and no hardcoded car. IsLocked combines attempts with
    /// StagesAvailability, and Select opens car selection in place of whichever screen it came
    /// from.
    /// </summary>
    public class StageMetaWrapper : IRaceMetaWrapper
    {
        protected DB.Meta.StageMetaMivatro m_meta;

        public StageMetaWrapper(DB.Meta.StageMetaMivatro meta)
        {
            m_meta = meta;
        }

        public int id { get { return m_meta.id; } }

        public event Action RefreshEvent;

        public DB.Meta.StageMetaMivatro GetMeta()
        {
            return m_meta;
        }

        public DB.Meta.StageMetaMivatro meta
        {
            get { return m_meta; }
        }

        public int raceChainId
        {
            get { return m_meta.raceChainId; }
        }

        public virtual int orderInView
        {
            get { return m_meta.order; }
        }

        public virtual int attemptsLeft
        {
            // Int32.MaxValue stands for unlimited, so the zero-attempts test in IsLocked never
            // passes for this class.
            get { return Int32.MaxValue; }
        }

        public virtual int requiredRating
        {
            // Depends on raceType, so a subclass that changes raceType also changes this rating.
            get { return DB.Meta.StageMetaExt.GetValidRequiredRating(m_meta, raceType); }
        }

        public virtual float timeLeft
        {
            get { return 0; }
        }

        public DB.Meta.StageType stageType
        {
            get { return m_meta.stageType; }
        }

        public virtual DB.Meta.RaceType raceType
        {
            get { return DB.Meta.RaceType.Race; }
        }

        public virtual int hardcodedCarId
        {
            get { return -1; }
        }

        public int GetPlayerCarID()
        {
            // Gives -1 unless the stage accepts only a hardcoded car; with this class's
            // hardcodedCarId that is still -1.
            return m_meta.carClassAcceptance == DB.Enums.CarClassAcceptance.HardcodedCar ? hardcodedCarId : -1;
        }

        public bool IsNew()
        {
            return StagesAvailability.IsNew(m_meta);
        }

        public virtual bool IsLocked()
        {
            // For example, a subclass that reports 0 attempts is locked even when availability
            // allows the stage.
            return attemptsLeft == 0 || StagesAvailability.IsLocked(m_meta);
        }

        public Boolean IsWon()
        {
            return false;
        }
        public bool HasFinishRank() { return true; }

        public virtual void Select()
        {
            var navigationManager = DI.DependencyInjector.Resolve<NavigationHistoryManager>();
            var topContextItem = navigationManager.contextOwner.GetTopContextItem();
            if (topContextItem is UICampaignMapContext)
            {
                navigationManager.AddAndExecuteStackActionToCurrentState((owner) =>
                {
                    // Checked again inside the action, so the campaign-map substitution is skipped
                    // if another screen is on top by the time the action runs.
                    if (navigationManager.contextOwner.GetTopContextItem() is UICampaignMapContext)
                    {
                        var context = owner.SubstitutePush<UICampaignMapContext, UIRaceCarSelectionPanelContext>();
                        // The campaign id is derived from the stage's race chain id.
                        context.LinkToStage(this, CampaignsIds.ChapterIdToCampaignId(raceChainId));
                    }
                });
            }
            else
            {
                navigationManager.AddAndExecuteStackActionToCurrentState((owner) =>
                {
                    // In every other case the race chain screen is replaced with car selection.
                    var context = owner.SubstitutePush<UIRaceChainContext, UIRaceCarSelectionPanelContext>();
                    context.LinkToStage(this, CampaignsIds.ChapterIdToCampaignId(raceChainId));
                });
            }
        }

        public void Cleanup()
        {
        }
    }
}
