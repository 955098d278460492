/*
 * Shows a random-race section card: it links the section info, sets the drop-reward stars, and
 * picks background and main sprites from the section's index. A click opens that section's race
 * chain in place of the sections screen, using the navigation history's owner.
 */
using Assets.Scripts.UI.Wrappers;
using Custom;
using TMPro;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using DI;
using DynamicModels;
using DB.Meta;
using Logic;
using Utils;

namespace UI.Templates
{
    public class RandomRaceSectionCardTemplate : MonoBehaviour 
    {
        /// <summary>
        /// Set by Link and read again on click to choose the section.
        /// </summary>
        public int sectionId { get; private  set; }

        public RandomRaceSectionInfo sectionInfo;
        public Image lockBadge;
        public StarsBar dropRewardStarsBar;
        
        private TextMeshProUGUI m_timerText;

        private RandomRace m_randomRaces;

        [Header("Section individual view")]
        public SpriteArrayComponent sectionBgrImage;
        public SpriteArrayComponent sectionMainImage;

        public void Link(int sectionId, RandomRace randomRaces)
        {
            this.sectionId = sectionId;
            m_randomRaces = randomRaces;
            
            sectionInfo.LinkToSection(sectionId, randomRaces, false);
            // The star count comes from the section's drop-reward level in the given RandomRace.
            dropRewardStarsBar.Set(randomRaces.GetDropRewardLevel(sectionId));
            
            // The section id is mapped to an index, and both sprite arrays use that same index.
            var idx = RandomRaceStaticData.SectionIdToIndex(sectionId);
            sectionBgrImage.UnsafeSetImageByIndex(idx);
            sectionMainImage.UnsafeSetImageByIndex(idx);
        }
        

        // ui events
        public void OnClick()
        {
            var owner = DependencyInjector.Resolve<NavigationHistoryManager>().contextOwner;
            // Does nothing when the navigation history has no current owner.
            if(owner != null)
            {
                m_randomRaces.currentSectionId = sectionId; // Сразу выставляем, чтобы понимать, какую секцию нажали
                // Replaces the sections context with the chain context, then points the new
                // context at this section.
                UIRandomRaceChainContext context = owner.SubstitutePush<UIRandomRaceSectionsContext, UIRandomRaceChainContext>();
                context.LinkToSection(sectionId);
            }
        }

        public void SetTimerValue(long estimate)
        {
            // The second argument is false here, as it is in LinkToSection above.
            sectionInfo.SetTimerValue(estimate, false);
        }
    }
}
