using DB.Meta;

namespace Custom
{
    public class RandomCampaignModel : CampaignModel
    {
        public RandomCampaignModel() : base(CampaignsIds.RANDOM_ID)
        {
        }

        protected override bool IsStageLocked(StageMetaMivatro stage)
        {
            return false;
        }

        public override bool IsChapterUnlocked(int chapterId)
        {
            return true;
        }
    }
}
