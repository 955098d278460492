/*
 * Stage wrapper for a mono race in a hardcoded car's campaign. It reports MonoRace. On select it
 * replaces the mono race chain screen with a race preview linked to that car's mono campaign id,
 * with a rating comparison against the stage's required rating.
 */
namespace UI.Helpers.Wrappers
{
    public class MonoCampaignStageMetaWrapper : HardcodedCarCampaignMetaWrapper
    {
        public MonoCampaignStageMetaWrapper(DB.Meta.StageMetaMivatro meta, int carId) : base(meta, carId)
        {
        }

        public override DB.Meta.RaceType raceType
        {
            get { return DB.Meta.RaceType.MonoRace; }
        }

        protected override void OnSelect(ContextOwner owner)
        {
            var context = owner.SubstitutePush<UIMonoRaceChainContext, UIRacePreviewPanelContext>();
            context.Link(this, CampaignsIds.MONO_ID(hardcodedCarId), hardcodedCarId);
            context.EnableRatingComparision(hardcodedCarId, m_meta.requiredRating);
        }
    }
}
