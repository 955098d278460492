/*
 * One-off compensation notice for saves upgraded from one specific version, FROM_VER, where the
 * player had completed free-race checkpoints. IsNeedCompensate gates queuing on that exact version
 * and on the free-race manager. StartShow checks the checkpoints again and sums the compensation
 * rewards. It grants the summed reward plus the extracted items and shows a modal with the
 * amounts. Saving and restoring defer entirely to the base class.
 */
using System.Collections.Generic;
using DB.Meta;
using DI;
using DB;
using DB.Meta.SmallSerializables;
using UnityEngine;

public class GameEvent_CompenasateFreeRaces : GameNotifyEvent
{
    public GameEvent_CompenasateFreeRaces()
    {
        InnerInit();
    }

    /// <summary>
    /// Matched exactly, so saves from any older or newer version get no compensation.
    /// </summary>
    const int FROM_VER = 1057001;

    public static bool IsNeedCompensate(int fromVersion)
    {
        if (fromVersion != FROM_VER)
        {
            return false;
        }
        FreeRaceManager manager = DependencyInjector.Resolve<FreeRaceManager>();
        if (manager.IsHaveCompletedChekpoints())
        {
            Debug.Log("Need compensation for free races...");
            return true;
        }
        return false;
    }

    public override bool IsCanShowNow(GameNotifyEvent.State curState, BaseContext topContext)
    {
        return curState == GameNotifyEvent.State.WorldMap;
    }

    public override int GetPriority()
    {
        // Compare GameEvent_AutoSellCarParts at 4700.
        return 4710;        //just below GameEvent_AutoSellCarParts
    }

    public override SaveData.GameEventSaveData GetSaveData()
    {
        return base.GetSaveData(); 
    }

    public override bool RestoreFromData(SaveData.GameEventSaveData dataBlock)
    {
        return base.RestoreFromData(dataBlock);
    }

    public override bool StartShow()
    {
        FreeRaceManager manager = DependencyInjector.Resolve<FreeRaceManager>();
        if (!manager.IsHaveCompletedChekpoints())
        {
            return false;
        }

        // A null or empty list makes StartShow return false without granting anything.
        List<DropReward> compensation = manager.GetCompensation1571Rewards();
        if (compensation != null && compensation.Count > 0)
        {
            DropReward totalReward = FreeRaceManager.GetSummOfDropReward(compensation);
            List<InventoryItem> rewardItems = InventoryUtils.ExtractInventoryItems(compensation);

            int itemsCount = 0;
            // Counts stacked units rather than entries, for example stacks of 2 and 3 give 5.
            rewardItems.ForEach(item => itemsCount += item.count);

            // The summed reward and the extracted items are granted through separate calls, both
            // built from the same compensation list.
            RewardManager.AddReward(totalReward);
            Inventory.instance.AddItems(rewardItems);

            string descr = string.Format(
                UIUtils.ConvertTagsToTextIcons(LocDB.Get("#ui_update_free_race1571_compensate")),
                totalReward.actualGold,
                totalReward.actualCoins,
                totalReward.actualExperience,
                itemsCount
                );


            UIModalWindowContext modalWindowContext = UIModalWindowContext.ShowLocalized(
                CurrentContextOwner(),
                LocDB.Get("#ui_warning"),
                descr, 
                LocDB.Get("#ui_ok")
                );

            SetDoneShowTargetGameObject(modalWindowContext.gameObject);
            return true;
        }

        return false;
    }
}
