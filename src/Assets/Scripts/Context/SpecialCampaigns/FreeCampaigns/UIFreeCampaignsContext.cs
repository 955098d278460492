/*
 * Lists free campaigns. On each activation the card pool is reset, and for every free race info
 * one card is taken, placed under the scroll content and linked.
 */
using UnityEngine;
using Utils.UI;

public class UIFreeCampaignsContext : UISpecialCampaignsContextBase 
{
	[Space(10)]
	public FreeCampaignCardTemplate campaignCardTemplate;

	private TemplatePool<FreeCampaignCardTemplate> m_campaignCardTemplates;

	protected override void PrepareTemplatesPool()
	{
		// The pool is built once and reused; disabling all its cards first lets cards from an
		// earlier activation be handed out again.
		m_campaignCardTemplates = m_campaignCardTemplates ?? new TemplatePool<FreeCampaignCardTemplate>(campaignCardTemplate);
		m_campaignCardTemplates.DisableAllAndMarkAsReusable();
	}

	public override void OnActivate()
	{
		base.OnActivate();

		PrepareTemplatesPool();

		var freeCampaigns = FreeRaceManager.GetFreeRaceInfos();
		foreach (var freeCampaign in freeCampaigns)
		{
			FreeCampaignCardTemplate freeCampaignCardTemplate = GetNextTemplate();
			freeCampaignCardTemplate.Link(owner, freeCampaign);
		}
	}

	FreeCampaignCardTemplate GetNextTemplate()
	{
		FreeCampaignCardTemplate campaignCardTemplate = m_campaignCardTemplates.Get();
		campaignCardTemplate.transform.SetParent(scrollViewContent, false);
		campaignCardTemplate.gameObject.SetActive(true);
		return campaignCardTemplate;
	}
}
