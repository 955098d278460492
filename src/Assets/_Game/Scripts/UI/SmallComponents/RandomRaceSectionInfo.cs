/*
 * Shows one random-race section's localized name, optional color, completed/current stage count
 * and time left. It keeps the timer live by handling SectionTimerChangedEvent for that section
 * only. When asked, and when a timer label exists, LinkToSection moves the subscription to the
 * given RandomRace and unsubscribes the previous one first. OnEnable and OnDisable add and remove
 * the handler, and m_subscribedToTimer keeps it from being added twice.
 */
using DB.Meta;
using DG.Tweening;
using TMPro;
using UI.SmallComponents;
using UnityEngine;

namespace UI.SmallComponents
{
    public class RandomRaceSectionInfo : MonoBehaviour
    {
        public TextMeshProUGUI sectionName;
        public TextMeshProUGUI progress;
        public TextMeshProUGUI timerValue;
        public bool colorizeText = true;

        public int sectionId { get; private set; }

        private RandomRace m_randomRacesSubscription;
        private bool m_subscribedToTimer;
        /// <summary>
        /// Starting at -1 ensures the first non-negative estimate is always written to the label.
        /// </summary>
        private long m_lastEstimate = -1;

        private void OnEnable()
        {
            if (m_randomRacesSubscription != null && !m_subscribedToTimer)
            {
                // Reached only when a source was linked earlier and OnDisable removed the handler.
                m_subscribedToTimer = true;
                m_randomRacesSubscription.SectionTimerChangedEvent += OnSectionTimerChanged;
            }
        }

        private void OnDisable()
        {
            if (m_randomRacesSubscription != null && m_subscribedToTimer)
            {
                m_subscribedToTimer = false;
                m_randomRacesSubscription.SectionTimerChangedEvent -= OnSectionTimerChanged;
            }
        }

        private void OnDestroy()
        {
            // No unsubscribe is needed here, because OnDisable runs before OnDestroy.
            m_subscribedToTimer = false;
            m_randomRacesSubscription = null;
        }

        private void OnSectionTimerChanged(int sectionId, long estimate)
        {
            // Events for other sections and negative estimates are ignored.
            if (sectionId == this.sectionId && estimate >= 0)
            {
                SetTimerValue(estimate);
            }
        }

        public void LinkToCurrentSection(bool subscribeToTimer = true)
        {
            var randomRaces = DI.DependencyInjector.Resolve<RandomRace>();
            LinkToSection(randomRaces.currentSectionId, randomRaces, subscribeToTimer);
        }

        public void LinkToSection(int sectionId, RandomRace randomRaces, bool subscribeToTimer = true)
        {
            this.sectionId = sectionId;

            if (subscribeToTimer && timerValue != null)
            {
                if (m_subscribedToTimer && m_randomRacesSubscription != null)
                {
                    // Removing the old handler first keeps a single subscription when relinking to
                    // a new source or section.
                    m_randomRacesSubscription.SectionTimerChangedEvent -= OnSectionTimerChanged;
                }
                m_subscribedToTimer = true;
                m_randomRacesSubscription = randomRaces;
                m_randomRacesSubscription.SectionTimerChangedEvent += OnSectionTimerChanged;
            }

            var model = DI.DependencyInjector.Resolve<DB.BaseModel>();
            sectionName.text = RandomRaceStaticData.GetSectionLocalizedName(sectionId, model);
            if (colorizeText)
            {
                sectionName.color = RandomRaceStaticData.GetSectionColor(sectionId, model);
            }

            // Example: 2 of 5 stages completed shows as 2/5.
            progress.text = string.Format("{0}/{1}", randomRaces.GetCompletedStagesCount(sectionId), randomRaces.GetCurrentStagesCount(sectionId));
            SetTimerValue(randomRaces.GetSecondsLeft(sectionId));
        }

        public void SetTimerValue(long estimate, bool force = false)
        {
            if (timerValue != null)
            {
                // Skips redrawing an unchanged value unless force is set.
                if (estimate != m_lastEstimate || force)
                {
                    m_lastEstimate = estimate;
                    timerValue.text = UIUtils.TimeToString(estimate, true);
                }
            }
        }
    }
}
