/*
 * Applies GameStoryReward payouts. Execute grants money, gold, experience and VIP score, but only
 * for rewards that IsEssential accepts. IsAlredyHaveCar tells whether the reward's hidden car is
 * already purchased. ExecuteHiddenCar delivers that car, or marks it purchased in save data when
 * no CarDelivery model is available, and then applies a named upgrade preset if one is set. A
 * hiddenUnlockCarId of zero or less means there is no hidden car.
 */
using DB.Meta.SmallSerializables;
using UnityEngine;
using DI;
using Payment;
using DynamicModels;
using DB;
using SaveData;
using FTRuntime;

namespace Command
{
    public class GrantGameStoryCommand
    {
        /// <summary>
        /// Grant user essential rewards.
        /// </summary>
        public static void Execute(GameStoryReward reward)
        {
            if (reward == null || !reward.IsEssential())
            {
                return;
            }

            //выдает денег и очки опыта.
            if (reward.soft > 0 || reward.hard > 0)
            {
                // Both amounts are passed whenever either one is positive. For example, soft 100
                // with hard 0 also calls AddGold(0).
                MoneyManager.instance.AddMoney(reward.soft);
                MoneyManager.instance.AddGold(reward.hard);
            }

            // exp
            if (reward.experience > 0)
            {
                PlayerManager playerManager = DependencyInjector.Resolve<PlayerManager>();
                playerManager.AddExperience(reward.experience);
            }

            // VIP
            if (reward.vip > 0)
            {
                VIPService vipService = DependencyInjector.Resolve<VIPService>();
                // VIP points are added straight onto the service's score property.
                vipService.vipScore += reward.vip;
            }
            //выдает vip очки.

        }

        /// <summary>
        /// Проверяем что скрытую награду даже если она и есть нельзя получить так как машины уже куплена.
        /// </summary>
        public static bool IsAlredyHaveCar(GameStoryReward reward)
        {
            if (reward == null || reward.hiddenUnlockCarId <= 0)
            {
                return false;
            }

            SaveDataProxy saveProxy = DependencyInjector.Resolve<SaveDataProxy>();
            PlayerCarsSaveData saveData = saveProxy.Get<PlayerCarsSaveData>();
            return saveData.IsCarPurchased(reward.hiddenUnlockCarId);
        }

        public static void ExecuteHiddenCar(GameStoryReward reward)
        {
            if (reward == null)
            {
                return;
            }

            int carId = reward.hiddenUnlockCarId;
            if (carId > 0)
            {
                var carDelivery = DynamicModelManager.Get<CarDelivery>();
                if (carDelivery != null)
                {
                    // Fast delivery is used when the model exists, and save data is written
                    // directly only as the fallback.
                    carDelivery.FastDeliveryCar(carId);
                }
                else
                {
                    SaveDataProxy saveProxy = DependencyInjector.Resolve<SaveDataProxy>();
                    PlayerCarsSaveData saveData = saveProxy.Get<PlayerCarsSaveData>();
                    saveData.SetCarPurchased(carId, true);
                }

                // The preset is applied only when a name is given, after the car has become owned.
                if (reward.carPresetName.IsNullOrEmtpy() == false)
                {
                    UpgradeService.instance.SetupPreset(carId, reward.carPresetName, false);
                }
            }
        }
    }
}
