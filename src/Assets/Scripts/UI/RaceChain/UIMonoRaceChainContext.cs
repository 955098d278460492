/*
 * Fills the race chain with the stages of a car's single-car campaign, where the campaign id
 * derived from the car id also serves as the race-chain id. Reusable templates are released first,
 * and each stage is wrapped with the car id before linking. Afterwards the save data records that
 * this car's mono race has been seen.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleUI;
using DI;
using Gameplay.Race;
using Custom;
using SaveData;
using UI.Helpers.Wrappers;
using DB.Meta;

public class UIMonoRaceChainContext : BaseChainContext {
	public UI.SmallComponents.CarHardcodedImage carIcon;
	public void LinkToMonoCampaign(int carId) {
		m_raceChainTemplates.DisableAllAndMarkAsReusable();

		carIcon.Set(carId);
		var chapterManager = DependencyInjector.Resolve<Custom.ChapterManager>();
		int campaignId = CampaignsIds.MONO_ID(carId);
		int raceChainId = campaignId;
		var monoCampaignStageList = chapterManager.GetStages(campaignId, raceChainId);
		foreach(var stageMeta in monoCampaignStageList) {
			var monoRaceChainTemplate = GetNextTemplate();
			monoRaceChainTemplate.LinkToStageMeta(new MonoCampaignStageMetaWrapper(stageMeta, carId), false);
		}
        SpecialRacesSaveData specialRacesSaveData = DependencyInjector.Resolve<SaveDataProxy>().Get<SpecialRacesSaveData>();
        specialRacesSaveData.SetSeenMonoRace(carId, true);
    }
}
