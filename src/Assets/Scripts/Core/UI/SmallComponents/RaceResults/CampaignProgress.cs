/*
 * Shows campaign progress as a row of child objects, one per completed stage, plus a completion
 * badge.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace UI.SmallComponents
{
    public class CampaignProgress : MonoBehaviour
    {
        public Image completeBadge = null;
        
        private void Awake()
        {
            // All children start hidden and the badge off, which matches zero progress.
            for (int i = 0; i < transform.childCount; ++i)
            {
                SetChildActive(i, false);
            }
            
            SetCompleted(false);
        }

        public void SetProgress(int completed, int total)
        {
            // The badge shows only when at least one stage is completed and completed reaches
            // total, so 0 of 0 stays off.
            SetCompleted(completed > 0 && completed >= total);

            int previousProgressBars = completed;

            // Clamped to the child count. Example: with 5 children, completed 3 shows children 0
            // to 2 and hides 3 and 4, and completed 7 shows all 5.
            if (transform.childCount < previousProgressBars)
            {
                previousProgressBars = transform.childCount;
            }
            
            for (int i = 0; i < previousProgressBars; ++i)
            {
                SetChildActive(i, true);
            }
            
            for (int i = previousProgressBars; i < transform.childCount; ++i)
            {
                SetChildActive(i, false);
            }
        }

        private void SetChildActive(int i, bool active)
        {
            transform.GetChild(i).gameObject.SetActive(active);
        }

        private void SetCompleted(bool isCompleted)
        {
            completeBadge.gameObject.SetActive(isCompleted);
        }
    }
}
