/*
 * Lists random-race sections as cards and keeps each card's countdown current. Preload or
 * OnActivate, whichever runs first, creates the card pool; every activation recycles all cards and
 * builds one per section id. While active it listens for section timer changes and stage
 * regeneration, and each activation records in save data that random races have been seen.
 */
using System.Collections.Generic;
using DB.Meta;
using DI;
using TMPro;
using UI.Templates;
using UnityEngine;
using UnityEngine.UI;
using Utils.UI;

public class UIRandomRaceSectionsContext : BaseContext
{
    [Space(10)]
    public ScrollRect scrollRect;
    public Transform scrollViewContent;

    [Space(10)]
    public RandomRaceSectionCardTemplate sectionTemplate;

    [Header("Race Info")]
    public TextMeshProUGUI raceName;
    public TextMeshProUGUI raceDescription;

    protected TemplatePool<RandomRaceSectionCardTemplate> m_sectionTemplates;
    private RandomRace m_randomRaces;
    private List<RandomRaceSectionCardTemplate> m_cards;

    public override bool shouldPauseMainRender
    {
        get { return true; }
    }

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    private void Awake()
    {
        m_randomRaces = DependencyInjector.Resolve<RandomRace>();
        m_cards = new List<RandomRaceSectionCardTemplate>();
    }

    /// <summary>
    /// OnPreload runs while the pool exists; any templates it takes are then disabled and marked
    /// reusable.
    /// </summary>
    public override void Preload()
    {
        base.Preload();

        m_sectionTemplates = m_sectionTemplates ??
                             new TemplatePool<RandomRaceSectionCardTemplate>(sectionTemplate);
        OnPreload();
        m_sectionTemplates.DisableAllAndMarkAsReusable();
    }

    protected virtual void OnPreload()
    {
    }

    /// <summary>
    /// Parents the pooled card under the scroll content without keeping its world position, and
    /// activates it.
    /// </summary>
    protected RandomRaceSectionCardTemplate GetNextTemplate()
    {
        var template = m_sectionTemplates.Get();
        template.transform.SetParent(scrollViewContent, false);
        template.gameObject.SetActive(true);

        return template;
    }

    /// <summary>
    /// Regenerated stages change a section's time left, so the card is refreshed with
    /// GetSecondsLeft.
    /// </summary>
    private void OnSectionStagesGenerated(int sectionId, List<StageMetaMivatro> stages)
    {
        OnSectionTimerChanged(sectionId, m_randomRaces.GetSecondsLeft(sectionId));
    }

    /// <summary>
    /// Only the first card with that section id is updated, and only while it is active.
    /// </summary>
    private void OnSectionTimerChanged(int sectionId, long estimate)
    {
        var card = m_cards.Find(c => c.sectionId == sectionId);
        if (card != null && card.gameObject.activeSelf)
        {
            card.SetTimerValue(estimate);
        }
    }

    public override void OnActivate()
    {
        base.OnActivate();

        m_sectionTemplates = m_sectionTemplates ??
                             new TemplatePool<RandomRaceSectionCardTemplate>(
                                 sectionTemplate);

        m_sectionTemplates.DisableAllAndMarkAsReusable();

        var sectionsIds = m_randomRaces.GetSectionsIds();
        // m_cards is replaced rather than cleared; the earlier cards stay in the pool.
        m_cards = new List<RandomRaceSectionCardTemplate>(sectionsIds.Length);
        foreach (var sectionId in sectionsIds)
        {
            var template = GetNextTemplate();
            template.Link(sectionId, m_randomRaces);
            m_cards.Add(template);
        }

        m_randomRaces.SectionStagesGeneratedEvent += OnSectionStagesGenerated;
        m_randomRaces.SectionTimerChangedEvent += OnSectionTimerChanged;
        var saveData = DependencyInjector.Resolve<SaveData.SaveDataProxy>().Get<SpecialRacesSaveData>();
        saveData.SetSeenRandomRace(true);
    }

    public override void OnDeactivate()
    {
        m_randomRaces.SectionStagesGeneratedEvent -= OnSectionStagesGenerated;
        m_randomRaces.SectionTimerChangedEvent -= OnSectionTimerChanged;

        base.OnDeactivate();
    }
}
