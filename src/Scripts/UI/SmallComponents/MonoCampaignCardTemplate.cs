/*
 * Fills a single-car campaign card with the car's image, name, lock badge and chapter progress,
 * and handles its click. An owned car opens that car's race chain in place of the campaigns
 * screen, and a locked car offers to go to the garage with that car preferred.
 */
using Custom;
using TMPro;
using UI.SmallComponents;
using UnityEngine;

public class MonoCampaignCardTemplate : MonoBehaviour
{
	public TextMeshProUGUI carName;
	public CarHardcodedImage carHardcodedImage;
	public GameObject lockBadge;
	public CampaignProgress progress;
	[Header("Debug")]
	public TextMeshProUGUI debugInfo;

	private bool m_locked;
	private DB.Meta.PlayerCarMetaMivatro m_car;

	public void Link(DB.Meta.PlayerCarMetaMivatro car, SaveData.PlayerCarsSaveData saveData, ChapterManager chapterManager)
	{
		m_car = car;
		// The card counts as locked while the car has not been bought.
		m_locked = !saveData.IsCarPurchased(car.id);

		carHardcodedImage.Set(car.id);
		carName.text = car.name;
		lockBadge.SetActive(m_locked);

		int monoRacesCampaignId = CampaignsIds.MONO_ID(car.id);

		int chapterIndex;
		int raceIdsCount;
		int progressCampaignId = monoRacesCampaignId;

		// The same campaign id is passed both as the campaign and as the progress campaign.
		chapterManager.GetChapterProgress(monoRacesCampaignId, progressCampaignId, out chapterIndex, out raceIdsCount);

		progress.SetProgress(chapterIndex, raceIdsCount);
		debugInfo.text = string.Empty;
	}

	public void OnClick()
	{
		ContextOwner currentOwner = GameNotifyManager.instance.CurrentContextOwner();
		if (!m_locked)
		{
			// Replaces the mono campaigns context with the race chain context, then points that
			// context at this car.
			UIMonoRaceChainContext context = currentOwner.SubstitutePush<UIMonoCampaignsContext, UIMonoRaceChainContext>();
			context.LinkToMonoCampaign(m_car.id);
		}
		else if(m_car.id >= -1)
		{
            // The localized message is formatted with the car's name, and confirming the dialog
            // preselects the car before the state changes to the garage.
            UIModalWindowContext.ShowLocalized(currentOwner, string.Empty, string.Format(LocDB.Get("#ui_suggest_buying_car"), m_car.name), LocDB.Get("#ui_ok"), LocDB.Get("#ui_cancel"), () =>
            {
                DynamicModels.CarSelection.PreferStartWithCar(m_car.id);
                States.Change<GarageGUIState>();
            });
		}
	}
}
