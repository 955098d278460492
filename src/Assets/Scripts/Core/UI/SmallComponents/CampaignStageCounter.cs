/*
 * Drives a campaign badge. It shows how many stages in the campaign's last unlocked chapter are
 * new, or "!" when none are new but the last completed chapter's reward is unclaimed, and
 * otherwise deactivates the badge's GameObject.
 */
using System.Collections.Generic;
using Custom;
using DB.Meta;
using DI;
using TMPro;
using UI.Helpers;
using UnityEngine;

namespace UI.SmallComponents
{
    public class CampaignStageCounter : MonoBehaviour
    {
        public TextMeshProUGUI campaignNewStageCounterValue;

        private ChapterManager m_chapterManager;

        private void Awake()
        {
            m_chapterManager = DependencyInjector.Resolve<ChapterManager>();
        }

        /// <summary>
        /// Relies on m_chapterManager from Awake, which Unity runs only once the GameObject has
        /// been active. Example: two new stages show "2", and zero new stages with an unclaimed
        /// reward show "!".
        /// </summary>
        public void UpdateCounter(int campaignId)
        {
            List<StageMetaMivatro> chapterStages =
                m_chapterManager.GetStages(campaignId, m_chapterManager.GetLastUnlockedChapterId(campaignId));

            int newStagesCount = 0;
            foreach (var stage in chapterStages)
            {
                if (StagesAvailability.IsNew(stage))
                {
                    newStagesCount++;
                }
            }

            bool isActive = false;
            
            if (newStagesCount > 0)
            {
                isActive = true;
                campaignNewStageCounterValue.text = UIUtils.IntToStringAvoidAlloc(newStagesCount);
            }
            else if (m_chapterManager.IsLastCompletedChapterRewardNotClaimed(campaignId))
            {
                isActive = true;
                campaignNewStageCounterValue.text = "!";
            }
            
            gameObject.SetActive(isActive);
        }
    }
}
