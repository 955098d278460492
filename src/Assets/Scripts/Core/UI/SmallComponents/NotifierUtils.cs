/*
 * Static helpers that answer notifier questions about cars and upgrades from the game model, save
 * data and UpgradeService. Each public method first calls UpdateVariables, which fills any static
 * reference that is still null. Dependencies are therefore looked up on first use and then kept
 * for the rest of the process.
 */
using DB;
using DB.Meta;
using DI;
using DynamicModels.Details;
using SaveData;
using UnityEngine;

namespace UI.SmallComponents
{
    public static class NotifierUtils
    {
        private static AvailableCarList m_availableCars = new AvailableCarList(false);

        private static BaseModel s_model;
        private static SaveDataProxy s_saveDataManager;
        private static PlayerCarsSaveData s_carsSaveData;
        private static CarSelectionSaveData s_carSelectionSaveData;
        private static UpgradeService s_upgradeService;

        /// <summary>
        /// The ?? keeps each reference once it is found. s_carsSaveData and s_carSelectionSaveData
        /// need s_saveDataManager, which is resolved just above them.
        /// </summary>
        private static void UpdateVariables()
        {
            s_model = s_model ?? DependencyInjector.Resolve<BaseModel>();
            s_saveDataManager = s_saveDataManager ?? SaveDataProxy.instance;
            s_upgradeService = s_upgradeService ?? UpgradeService.instance;
            s_carsSaveData = s_carsSaveData ?? s_saveDataManager.Get<PlayerCarsSaveData>();
            s_carSelectionSaveData = s_carSelectionSaveData ?? s_saveDataManager.Get<CarSelectionSaveData>();
        }

        /// <summary>
        /// Returns true at the first car in the available-car list whose meta exists, is available
        /// at playerLevel and is not marked seen. Cars without meta are skipped, and an empty list
        /// gives false.
        /// </summary>
        public static bool HasNewNotSeenCars(int playerLevel)
        {
            UpdateVariables();

            foreach (var carId in m_availableCars.carsIds)
            {
                var model = s_model.GetById<PlayerCarMetaMivatro>(carId);

                if (model == null)
                {
                    continue;
                }

                if (model.IsAvailable(playerLevel, s_model) && !s_carsSaveData.IsCarSeen(carId))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsCarNewNotSeen(int carId)
        {
            UpdateVariables();
            return !s_carsSaveData.IsCarSeen(carId);
        }

        public static bool HasAvailableUpgrades(int carId)
        {
            UpdateVariables();

            // Cars the player has not purchased never report upgrades.
            if (!s_carsSaveData.IsCarPurchased(carId))
            {
                return false;
            }
            
            return UpgradeUtils.HasNewUpgrades(carId);
        }

        public static bool HasAnyUpgradesProcessed(int carId)
        {
            UpdateVariables();
            return s_upgradeService.HasAnyUpgradesProcessed(carId);
        }

        public static bool HasAnyUpgradesInProcess(int carId)
        {
            UpdateVariables();
            return s_upgradeService.HasAnyUpgradesInProcess(carId);
        }
    }
}
