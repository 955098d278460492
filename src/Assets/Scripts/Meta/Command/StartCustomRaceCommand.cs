/*
 * Starts a race for a chosen stage and car. It finds the stage meta by chain id and order, records
 * the race context and then loads the race state.
 */
using DB.Meta;
using DB.Meta.SmallSerializables;
using UnityEngine;



namespace Command
{
    public static class StartCustomRaceCommand
    {
        public static void Execute(SaveData.CustomStageCheatSaveData data)
        {
            Execute(data.chainId, data.stageOrder, data.carId, data.levelResourcePath); 
        }

        public static void Execute(int chainId, int stageOrder, int carId, string levelResourcePath)
        {
            var model = DI.DependencyInjector.Resolve<DB.BaseModel>();
            var stage = model.Get<StageMetaMivatro>(s => s.raceChainId == chainId && s.order == stageOrder);
            // A non-empty path overrides levelResourcePath on the stage object returned by the
            // model, before the race is remembered.
            if (!string.IsNullOrEmpty(levelResourcePath))
                stage.levelResourcePath = levelResourcePath;

            DynamicModels.CarSelection.raceSelectedCarId = carId;
            // Free stages look up free-race info by stageOrder. Other stages are recorded with
            // their chain's campaign id.
            if (stage.stageType == StageType.Free)
                RaceContextData.RememberFreeRace(FreeRaceManager.GetFreeRaceInfo(stageOrder));
            else
                RaceContextData.RememberRace(stage, model.GetById<RaceChainMetaMivatro>(chainId).campaignId);
            States.State<LoadRaceState>().LoadRace();
        }
    }
}
