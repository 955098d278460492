/*
 * Gives the player a car at once. The car is fast-delivered through CarDelivery and stored as the
 * last selected car in save data. Unless forFree is set, its creditsCost from PlayerCarMetaMivatro
 * is then subtracted through MoneyManager.
 */
using DB;
using DI;
using DB.Enums;
using DynamicModels;
using SelectTuning;
using SaveData;
using FTRuntime;

namespace Command
{
    public static class BuyAndDeliverCarCheatCommand
    {
        public static void Execute(int carId, bool forFree)
        {
            CarDelivery carDelivery = DynamicModelManager.Get<CarDelivery>();
            carDelivery.FastDeliveryCar(carId);

            TrySetCarAsCurrent(carId);

            if (!forFree)
            {
                WithdrawCarCost(carId);
            }
        }

        private static void WithdrawCarCost(int carId)
        {
            BaseModel model = DependencyInjector.Resolve<BaseModel>();
            MoneyManager moneyManager = DependencyInjector.Resolve<MoneyManager>();

            DB.Meta.PlayerCarMetaMivatro car = model.GetById<DB.Meta.PlayerCarMetaMivatro>(carId);
            // An id with no car record charges nothing, although delivery and selection have
            // already run.
            if (car != null)
            {
                moneyManager.SubMoney(car.creditsCost);
            }
        }

        private static void TrySetCarAsCurrent(int carId)
        {
            SaveDataProxy saveProxy = DependencyInjector.Resolve<SaveDataProxy>();
            var carSelData = saveProxy.Get<CarSelectionSaveData>();
            carSelData.SetLastCarSelected(carId);
        }
    }
}
