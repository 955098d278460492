/*
 * Lists one campaign card per visible car, with purchased cars first. Services are resolved in
 * Awake and used in OnActivate. OnActivate sorts the cars, resets the card pool, and links each
 * card with the car, the cars save data and the chapter manager.
 */
using UnityEngine;
using Custom;
using DB.Meta;
using SaveData;
using Utils.UI;
using DI;

public class UIMonoCampaignsContext : UISpecialCampaignsContextBase 
{
	[Space(10)]
	public MonoCampaignCardTemplate campaignCardTemplate;

	private UpgradeService			m_upgrades;
	private SaveDataProxy			m_saveDataProxy;

	private TemplatePool<MonoCampaignCardTemplate> m_campaignCardTemplates;

	void Awake()
	{
		m_upgrades = DependencyInjector.Resolve<UpgradeService>();
		m_saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();
	}

	protected override void PrepareTemplatesPool()
	{
		m_campaignCardTemplates = m_campaignCardTemplates ?? new TemplatePool<MonoCampaignCardTemplate>(campaignCardTemplate);
		m_campaignCardTemplates.DisableAllAndMarkAsReusable();
	}

	public override void OnActivate()
	{
		base.OnActivate();

		ChapterManager chapterManager = DependencyInjector.Resolve<ChapterManager>();
		PlayerCarsSaveData carsSaveData = m_saveDataProxy.Get<PlayerCarsSaveData>();

		var visibleCars = CarServiceManager.allVisibleCars.ShallowCopy();

		// Purchased cars come first, by ascending overall upgraded rating; the rest follow by
		// ascending base rating. For two purchased cars rated 30 and 20 the comparer returns 10,
		// so the 20 car goes first.
		visibleCars.Sort((a, b) =>
		{
			bool aIsPurchased = carsSaveData.IsCarPurchased(a.id);
			bool bIsPurchased = carsSaveData.IsCarPurchased(b.id);
			if (aIsPurchased)
			{
				return bIsPurchased ?
					m_upgrades.GetOveralCarRating(a.id) - m_upgrades.GetOveralCarRating(b.id) : -1;
			}
			
			return bIsPurchased ? 1 : a.baseRating - b.baseRating;
		});
		
		PrepareTemplatesPool();
		
		foreach (var car in visibleCars)
		{
			MonoCampaignCardTemplate campaignCardTemplate = GetNextTemplate();
			campaignCardTemplate.Link(car, carsSaveData, chapterManager);
		}
	}

	private MonoCampaignCardTemplate GetNextTemplate()
	{
		MonoCampaignCardTemplate campaignCardTemplate = m_campaignCardTemplates.Get();
		campaignCardTemplate.transform.SetParent(scrollViewContent, false);
		campaignCardTemplate.gameObject.SetActive(true);
		return campaignCardTemplate;
	}
}
