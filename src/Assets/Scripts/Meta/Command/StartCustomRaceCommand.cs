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
        }
    }
}
