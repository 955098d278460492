/*
 * Answers questions about car drawings and car parts in the inventory, and turns them into cars,
 * upgrades or cash. Drawing counts are read live from the inventory item named "car_drawing_" plus
 * the car id. Each car's required drawing count is read from the car meta once and kept in static
 * dictionaries for the life of the process. TryGetCar checks ownership and collection, asks for
 * confirmation through a modal outside the garage, and then GetCar spends the drawings, delivers
 * the car and shows the getting screen. Part helpers compare held parts with per-level
 * requirements, and a rounded-up half threshold gates both the progress display and buying the
 * missing parts for gold.
 */
using System.Collections.Generic;
using DB;
using DB.Meta;
using DG.Tweening;
using DynamicModels;
using DynamicModels.MetaModels;
using UnityEngine;

public static class CarDrawingsAndPartsUtils
{
    /// <summary>
    /// One shared info object per car id; GetDrawingsInfo hands out this same instance on every
    /// call, so a caller holding it sees its current change on later calls.
    /// </summary>
    private static readonly Dictionary<int, CarDrawingsInfo> m_carDrawings = new Dictionary<int, CarDrawingsInfo>();
    /// <summary>
    /// Cached max per car id; -1 is stored when the car meta is not found, so a missing car is
    /// looked up only once.
    /// </summary>
    private static readonly Dictionary<int, int> m_carDrawingsMax = new Dictionary<int, int>();

    public static int GetOwnedCarDrawingCompensation()
    {
        return DB.Globals.GlobalParams.instance.general.ownedCarDrawingCompensation;
    }

    /// <summary>
    /// Returns null for car id -1. Otherwise max is cached, but current is re-read from the
    /// inventory on every call, so counts stay fresh after spending or gaining drawings.
    /// </summary>
    public static CarDrawingsInfo GetDrawingsInfo(int carId)
    {
        if (carId == -1)
        {
            return null;
        }

        if (m_carDrawings.ContainsKey(carId))
        {
            m_carDrawings[carId].current = GetDrawingsCount(carId);
            return m_carDrawings[carId];
        }
        CarDrawingsInfo result = new CarDrawingsInfo()
        {
            current = GetDrawingsCount(carId),
            max = GetDrawingsMaxCount(carId)
        };
        m_carDrawings[carId] = result;
        return result;
    }

    public static int GetDrawingsCount(int carId)
    {
        InventoryItemCarDrawing item = GetDrawingItem(carId);

        return item != null ? item.count : 0;
    }

    public static InventoryItemCarDrawing GetDrawingItem(int carId)
    {
        string itemStringId = "car_drawing_" + carId;

        return Inventory.instance.GetItem(itemStringId) as InventoryItemCarDrawing;
    }

    /// <summary>
    /// A car with no meta caches -1, so IsForDrawings reports false for it.
    /// </summary>
    public static int GetDrawingsMaxCount(int carId)
    {
        if (!m_carDrawingsMax.ContainsKey(carId))
        {
            PlayerCarMetaMivatro carMetaMivatro = GetCarMetaMivatro(carId);
            m_carDrawingsMax[carId] = carMetaMivatro != null ? carMetaMivatro.drawingsCount : -1;
        }

        return m_carDrawingsMax[carId];
    }

    /// <summary>
    /// Collected means the current count is at least max, for example 10 of 10, or 12 of 10.
    /// </summary>
    public static bool IsCollected(int carId)
    {
        return GetDrawingsInfo(carId).IsCollected();
    }

    public static bool IsForDrawings(int carId)
    {
        return GetDrawingsMaxCount(carId) > 0;
    }

    public static int RemainedDrawingsCount(int carId)
    {
        return GetDrawingsInfo(carId).RemainedCount();
    }

    /// <summary>
    /// Parses the number after the prefix, so "car_drawing_42" gives 42; strings without the prefix
    /// give -1, the same sentinel the other methods treat as no car.
    /// </summary>
    public static int GetCarIdByStringId(string stringId)
    {
        if (stringId.Contains("car_drawing_"))
        {
            return int.Parse(stringId.Replace("car_drawing_", string.Empty));
        }

        return -1;
    }

    public static string GetCarName(int carId)
    {
        PlayerCarMetaMivatro car = GetCarMetaMivatro(carId);

        return car != null ? car.name : string.Empty;
    }

    public static PlayerCarMetaMivatro GetCarMetaMivatro(int carId)
    {
        if (carId != -1)
        {
            BaseModel baseModel = DI.DependencyInjector.Resolve<BaseModel>();

            return baseModel.GetById<PlayerCarMetaMivatro>(carId);
        }
        return null;
    }

    /// <summary>
    /// Spends exactly max drawings and then removes the item from the inventory. It returns false
    /// when the drawings are not collected, the item is missing or the spend fails.
    /// </summary>
    public static bool SpendDrawings(int carId)
    {
        CarDrawingsInfo drawings = GetDrawingsInfo(carId);

        if (drawings.IsCollected())
        {
            InventoryItemCarDrawing item = GetDrawingItem(carId);
            if (item != null)
            {
                Inventory inventory = Inventory.instance;
                // Removing the item is conditional on the spend succeeding, so a failed spend
                // leaves the inventory untouched.
                if (inventory.Spend(item.stringId, drawings.max))
                {
                    inventory.Remove(item);

                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Returns true only when the drawings are collected, which means the car was granted at once
    /// in the garage or a confirmation was offered. It returns false for a null owner, an already
    /// owned car or missing drawings.
    /// </summary>
    public static bool TryGetCar(ContextOwner owner, int carId)
    {
        if (owner == null)
        {
            return false;
        }

        if (CarServiceManager.IsCarOwned(carId))
        {
            return false;
        }

        if (IsCollected(carId))
        {
            // In the garage the car is granted with no confirmation; anywhere else, GetCar runs
            // only if the player confirms the modal.
            if (States.IsCurrent<GarageGUIState>())
            {
                GetCar(owner, carId);
            }
            else
            {
                UIModalWindowContext.Show(owner,
                "#ui_car_drawing_answer_get_car_caption",
                "#ui_car_drawing_answer_get_car_description",
                "#ui_yes", "#ui_cancel",
                () => GetCar(owner, carId));
            }

            return true;
        }
        else
        {
            // When the drawings are not collected, the dialog offers to open the containers menu,
            // which is where more drawings can be obtained.
            UIModalWindowContext.Show(owner,
            "#ui_car_drawing_not_collected_caption",
            "#ui_car_drawing_not_collected_description",
            "#ui_yes", "#ui_cancel",
            () => owner.Push<UIContainersMenuContext>());
        }
        return false;
    }

    /// <summary>
    /// The order matters: the inventory context is removed and the car is delivered before the
    /// getting screen is pushed, and none of it happens unless the drawings were spent.
    /// </summary>
    private static void GetCar(ContextOwner owner, int carId)
    {
        if (SpendDrawings(carId))
        {
            owner.UnsafeRemove<UIInventoryContext>();

            var carDelivery = DynamicModelManager.Get<CarDelivery>();
            carDelivery.FastDeliveryCar(carId);

            UICarGettingContext gettingContext = owner.Push<UICarGettingContext>();
            gettingContext.Link(owner, carId);
        }
    }

    /// <summary>
    /// A requirement of 0 is always buyable. Otherwise the full count must be held, or, with
    /// allowHalfPartsBuy, at least the rounded-up half: for 5 required, holding 3 passes.
    /// </summary>
    public static bool IsUpgradeAvaliableForBuying(InventoryItemCarPart carPart, int requiredPartsCount, bool allowHalfPartsBuy)
    {
        if(requiredPartsCount == 0)
        {
            return true;
        }

        if (carPart != null)
        {
            if (carPart.IsEnough(requiredPartsCount))
            {
                return true;
            }
            else if (allowHalfPartsBuy)
            {
                int halfCount = GetHalfPartsCount(requiredPartsCount);
                return carPart.IsEnough(halfCount);
            }
        }

        return false;
    }

    /// <summary>
    /// Levels 1 and 2 never need parts. For level L, entry L-1 of the car's list is used, so level
    /// 3 reads index 2; negative entries become 0, and a short or absent list gives 0.
    /// </summary>
    public static int GetCarPartsRequiredCount(int carId, UpgradeName upgradeType, int upgradelevel)
    {
        if (carId < 0 || upgradelevel <= 0)
        {
            return 0;
        }

        if (upgradelevel <= 2)
        {
            return 0;
        }

        var car = GetCarMetaMivatro(carId);
        if (car != null && car.carPartsRequiredCounts != null && car.carPartsRequiredCounts.Count >= upgradelevel)
        {
            int count = car.carPartsRequiredCounts[upgradelevel - 1];
            return Mathf.Max(0, count);
        }

        return 0;
    }

    /// <summary>
    /// Integer half rounded up: 5 gives 2 + 1 = 3, and 4 gives 2 + 0 = 2.
    /// </summary>
    public static int GetHalfPartsCount(int requiredPartsCount)
    {
        return (requiredPartsCount / 2) + (requiredPartsCount % 2);
    }

    /// <summary>
    /// Removes every car-part item of the given upgrade level, saves the inventory once after the
    /// loop, and credits count times softPrice. For example, 3 parts at a price of 50 give 150. It
    /// returns the number of units removed.
    /// </summary>
    public static int ConvertAllPartsToCash(int partLevel, int softPrice)
    {
        var inventory = Inventory.instance;

        List<InventoryItem> carParts = inventory.FindAll(item =>
        InventoryUtils.ItemPredicate<InventoryItemCarPart>(item, part => part.upgradeLevel == partLevel));

        int count = 0;
        for (int i = 0; i < carParts.Count; i++)
        {
            InventoryItem item = carParts[i];
            count += item.count;
            inventory.Remove(item, false, false);
        }
        inventory.Save();

        if (count > 0)
        {
            MoneyManager money = DI.DependencyInjector.Resolve<MoneyManager>();
            money.AddMoney(count * softPrice);
        }

        return count;
    }


    /// <summary>
    /// Same flow as ConvertAllPartsToCash, but for drawings of cars the player already owns, which
    /// can no longer be used.
    /// </summary>
    public static int ConvertAllOwnedDrawingsToCash(int softPrice)
    {
        var inventory = Inventory.instance;

        List<InventoryItem> drawingItems = inventory.FindAll(item =>
        InventoryUtils.ItemPredicate<InventoryItemCarDrawing>(item, drawing => CarServiceManager.IsCarOwned(drawing.carId)));

        int count = 0;
        for (int i = 0; i < drawingItems.Count; i++)
        {
            InventoryItem item = drawingItems[i];
            count += item.count;
            inventory.Remove(item, false, false);
        }

        inventory.Save();

        if (count > 0)
        {
            MoneyManager money = DI.DependencyInjector.Resolve<MoneyManager>();
            money.AddMoney(count * softPrice);
        }

        return count;
    }

    public static CarPartsProgressType GetCarPartsProgressType(int carId, UpgradeName upgradeType, int upgradeLevel)
    {
        var carPart = Inventory.instance.GetCarPart(upgradeType, upgradeLevel);
        int count = GetCarPartsRequiredCount(carId, upgradeType, upgradeLevel);

        return GetCarPartsProgressType(carPart, count);
    }

    /// <summary>
    /// With 6 required (half 3): holding 6 or more gives Full, 3 to 5 gives MoreThanHalf, and fewer
    /// than 3 or no item gives LessThanHalf. A requirement of 0 gives NotRequired whatever is held.
    /// </summary>
    public static CarPartsProgressType GetCarPartsProgressType(InventoryItemCarPart carPart, int requiredPartsCount)
    {
        int requiredPartsHalfCount = GetHalfPartsCount(requiredPartsCount);

        bool isPartsForProgress = requiredPartsCount > 0;

        if (isPartsForProgress)
        {
            if (carPart != null)
            {
                if (carPart.IsEnough(requiredPartsCount))
                {
                    return CarPartsProgressType.Full;
                }
                else if (carPart.IsEnough(requiredPartsHalfCount))
                {
                    return CarPartsProgressType.MoreThanHalf;
                }
            }

            return CarPartsProgressType.LessThanHalf;
        }

        return CarPartsProgressType.NotRequired;
    }

    /// <summary>
    /// Returns -1 unless the part item exists, at least half the requirement is held and the price
    /// is positive. For 6 required, 4 held and a price of 10, it returns 2 × 10 = 20.
    /// </summary>
    public static int GetBuyMissingCarPartsPrice(int carId, UpgradeName upgradeType, int upgradeLevel)
    {
        var carPart = Inventory.instance.GetCarPart(upgradeType, upgradeLevel);

        if (carPart != null)
        {
            int requiredPartsCount = GetCarPartsRequiredCount(carId, upgradeType, upgradeLevel);
            int requiredPartsHalfCount = GetHalfPartsCount(requiredPartsCount);

            if (carPart.IsEnough(requiredPartsHalfCount))
            {
                int price = InventoryUtils.GetPrice(carPart.stringId);
                if (price > 0)
                {
                    int missingCount = requiredPartsCount - carPart.count;
                    return missingCount * price;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns true as soon as the purchase dialog is shown, not when the purchase succeeds; the
    /// gold is spent only in the confirm callback. A non-positive price shows an error and returns
    /// false.
    /// </summary>
    public static bool TryBuyMissingCarParts(ContextOwner owner, int carId, UpgradeName upgradeType, int upgradeLevel, System.Action onBuySuccess = null)
    {
        var carPart = Inventory.instance.GetCarPart(upgradeType, upgradeLevel);

        if (carPart != null)
        {
            int requiredPartsCount = GetCarPartsRequiredCount(carId, upgradeType, upgradeLevel);
            int requiredPartsHalfCount = GetHalfPartsCount(requiredPartsCount);

            if (carPart.IsEnough(requiredPartsHalfCount))
            {
                int price = InventoryUtils.GetPrice(carPart.stringId);
                if (price <= 0)
                {
                    UIModalWindowContext.Show(
                        owner,
                        "#ui_wrong_price_title",
                        "#ui_wrong_price_message",
                        "#ui_ok");
                    return false;
                }

                int missingCount = requiredPartsCount - carPart.count;
                int cost = missingCount * price;

                string message = string.Format(LocDB.Get("#ui_car_parts_missing_message"), missingCount);
                UIModalBuyForCashContext.ShowHardWithMessage(cost, owner, "#ui_car_parts_missing_title", message, "#ui_ok", "#ui_cancel", () =>
                {
                    MoneyManager money = DI.DependencyInjector.Resolve<MoneyManager>();
                    // The gold total is captured before SubGold so the analytics event reports the
                    // balance as it was before the purchase.
                    var prevMoney = money.totalGold;
                    if (money.SubGold(cost))
                    {
                        carPart.Add(missingCount);
                        onBuySuccess.Call();

                        var anEvenityHandler = DI.DependencyInjector.Resolve<PelvaLixAnalyticsEventHandler>();
                        anEvenityHandler.SendDetailBuying(carId, upgradeLevel, upgradeType, prevMoney);
                    }
                    else
                    {
                        // Not enough gold sends the player to the hard-currency shop instead of
                        // granting the parts.
                        UIShopContext.Show(owner, StoreItemType.Hard, UIShopContext.ShopEnteredReasonType.UpgradeBuying);
                    }

                },
                null,
                true);

                return true;
            }
        }

        return false;
    }
}
