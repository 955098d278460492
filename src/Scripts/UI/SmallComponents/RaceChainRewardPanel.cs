/*
 * Fills a race chain's reward panel with coins, gold, experience, VIP score and dropped items, and
 * shows a notifier while the chapter is complete but its reward has not been claimed. Link must be
 * given the chain id, which is used both to look up the chapter reward and to find the campaign
 * for the completion check.
 */
using Custom;
using DB.Meta;
using TMPro;
using UI.SmallComponents;
using UnityEngine;
using Utils.CustomEvents;

namespace UI.Templates
{
    public class RaceChainRewardPanel : MonoBehaviour
    {
        [Header("Rewards")]
        public TextMeshProUGUI rewardCoins;
        public TextMeshProUGUI rewardExp;
        public TextMeshProUGUI rewardGold;
        public TextMeshProUGUI rewardVIPScore;

        [Header("Gacha")]
        public ItemsViewer itemsViewer;

        [Header("Notify")]
        public GameObject notifier;

        private int m_raceChainId;
        private ChapterManager m_chapterManager;

        public void Link(int raceChainId, ContextOwner contextOwner)
        {
            m_raceChainId = raceChainId;

            ChapterRewardMeta chapterReward = RewardManager.GetChapterReward(raceChainId);

            LinkRewardInfo(contextOwner, chapterReward);
            CheckCompletion();
        }

        private void LinkRewardInfo(ContextOwner contextOwner, ChapterRewardMeta reward)
        {
            // reset
            rewardCoins.SetActive(false);
            // Every reward line is hidden first, so a reused panel never keeps values from an
            // earlier link.
            rewardGold.SetActive(false);
            rewardExp.SetActive(false);
            rewardVIPScore.SetActive(false);

            // With no reward, all lines stay hidden and the items viewer is not relinked.
            if (reward == null) return;

            // rewards
            if (reward.money > 0)
            {
                rewardCoins.SetActive(true);
                rewardCoins.SetText(reward.money.FormatCash(), syncTextInputBox:true);
            }

            if (reward.gold > 0)
            {
                rewardGold.SetActive(true);
                rewardGold.SetText(reward.gold.FormatCash(), syncTextInputBox:true);
            }

            if (reward.experience > 0)
            {
                rewardExp.SetActive(true);
                // Experience uses its own formatter instead of the cash formatting used for coins
                // and gold.
                rewardExp.SetText(reward.experience.FormatExp(), syncTextInputBox:true);
            }

            // vip score
            int vipScore = VIPService.GetVIPScoreForChapterComplete(reward.chapterId);
            // The VIP score is shown with a plus sign, so a value of 5 is displayed as "+5".
            if (vipScore > 0)
            {
                rewardVIPScore.SetActive(true);
                rewardVIPScore.SetText(string.Format("+{0}", vipScore), syncTextInputBox:true);
            }

            // gacha
            itemsViewer.Link(contextOwner, reward.dropReward.GetInventoryItems());
        }

        private void CheckCompletion()
        {
            m_chapterManager = DI.DependencyInjector.Resolve<ChapterManager>();

            // The campaign id is derived from the chain id, because the completion check needs
            // both ids.
            int campaignId = CampaignsIds.ChapterIdToCampaignId(m_raceChainId);
            bool isChapterCompletedRewardNotClaimed = m_chapterManager.IsChapterCompletedAndRewardNotClaimed(campaignId, m_raceChainId);

            notifier.SetActive(isChapterCompletedRewardNotClaimed);
        }

        // ui events
        public void OnClick()
        {
            
        }
    }
}
