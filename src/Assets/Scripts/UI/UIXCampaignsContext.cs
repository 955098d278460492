/*
 * Lists X-race campaign cards, one for each X-race car in order, stopping after the first car
 * whose chapter is locked. Cards come from a template pool that is reset on each activation, so
 * reopening the screen reuses them. While active, the screen listens to XRace lock-timer events.
 * It maps each event's stage to a card through the position of the stage's race chain in XRace's
 * ordered chain list, then updates or hides that card's timer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Utils.UI;
using Utils.UI.Context;
using DB;
using DB.Meta;
using Custom;

public class UIXCampaignsContext : UISpecialCampaignsContextBase
{
    [Space(10)]
    public XCampaignCardTemplate campaignCardTemplate;

    private XRace m_xRace;
    private BaseModel m_model;

    private TemplatePool<XCampaignCardTemplate> m_campaignCardTemplates;
    /// <summary>
    /// Rebuilt on each activation, in car order; timer handlers look up cards by index.
    /// </summary>
    private List<XCampaignCardTemplate> m_xCampaigns = new List<XCampaignCardTemplate>();

    private void Awake()
    {
        m_xRace = DependencyInjector.Resolve<XRace>();
        m_model = DependencyInjector.Resolve<BaseModel>();
    }

    protected override void PrepareTemplatesPool()
    {
        // The pool is created once; each later call disables every card and marks it reusable so
        // it can be handed out again.
        m_campaignCardTemplates = m_campaignCardTemplates ?? new TemplatePool<XCampaignCardTemplate>(campaignCardTemplate);
        m_campaignCardTemplates.DisableAllAndMarkAsReusable();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        var chapterManager = DependencyInjector.Resolve<ChapterManager>();
        ReadOnlyCollection<PlayerCarMetaMivatro> xraceCars = m_xRace.GetXRaceCars();
        // Called again here so cards from an earlier activation return to the pool before the list
        // is rebuilt.
        PrepareTemplatesPool();
        
        m_xCampaigns = new List<XCampaignCardTemplate>();
        foreach (PlayerCarMetaMivatro playerCarMeta in xraceCars)
        {
            // The campaign id is derived from the car id and passed as both arguments of the
            // unlock check.
            int id = CampaignsIds.X_ID(playerCarMeta.id);

            var newCampaign = GetNextTemplate();
            newCampaign.Link(playerCarMeta, chapterManager);
            
            m_xCampaigns.Add(newCampaign);
            // The card is added before the check, so the first locked chapter is shown and nothing
            // after it is. For example, with cars A, B and C where B is locked, only A and B
            // appear.
            if (!chapterManager.IsChapterUnlocked(id, id)) break;
        }

        m_xRace.LockTimerRemovedEvent += OnLockTimerRemoved;
        m_xRace.LockTimerChangedEvent += OnLockTimerChanged;
        // Called after subscribing, so any timer events it raises reach the handlers.
        m_xRace.ForceUpdateTimers();
    }

    public override void OnDeactivate()
    {
        m_xRace.LockTimerRemovedEvent -= OnLockTimerRemoved;
        m_xRace.LockTimerChangedEvent -= OnLockTimerChanged;
        base.OnDeactivate();
    }

    private int GetStageCampaignIndex(int stageId)
    {
        StageMetaMivatro stage = m_model.GetById<StageMetaMivatro>(stageId);
        if (stage != null)
        {
            int xRaceChainId = stage.raceChainId;
            // Returns the chain's position in the ordered list, or -1 when the chain is absent; a
            // missing stage also gives -1.
            return m_xRace.GetOrderedChainIds().IndexOf(xRaceChainId);
        }
        return -1;
    }

    private void OnLockTimerRemoved(int stageId)
    {
        int campaignIndex = GetStageCampaignIndex(stageId);
        // Cards after the first locked chapter are never created, so an index outside the card
        // list is ignored.
        if (campaignIndex >= 0 && campaignIndex < m_xCampaigns.Count)
        {
            m_xCampaigns[campaignIndex].timer.SetActive(false);
        }
    }

    private void OnLockTimerChanged(int stageId, long estimate)
    {
        int campaignIndex = GetStageCampaignIndex(stageId);
        if (campaignIndex >= 0 && campaignIndex < m_xCampaigns.Count)
        {
            m_xCampaigns[campaignIndex].SetTimer(estimate);
        }
    }

    private XCampaignCardTemplate GetNextTemplate()
    {
        XCampaignCardTemplate template = m_campaignCardTemplates.Get();
        // Passing false keeps the card's local layout values when it moves under the scroll
        // content.
        template.transform.SetParent(scrollViewContent, false);
        template.gameObject.SetActive(true);
        return template;
    }
}
