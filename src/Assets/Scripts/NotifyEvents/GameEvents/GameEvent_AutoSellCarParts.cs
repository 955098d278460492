/*
 * A queued notice that converts low-level car parts, or otherwise owned car drawings, into cash
 * and reports the result in a modal window. Callers use IsNeedAutoSell to decide whether to queue
 * it. StartShow handles one category per show: parts at levels 1 and 2 take precedence, and
 * drawings are converted only when no such parts are found. The event saves no data and reports
 * failure when asked to restore.
 */
using DB.Meta;
using DI;
using DB;

public class GameEvent_AutoSellCarParts : GameNotifyEvent
{
    /// <summary>
    /// Cash paid for each converted part, by upgrade level.
    /// </summary>
    const int m_partLevel1Cashback = 200;
    const int m_partLevel2Cashback = 500;

    public GameEvent_AutoSellCarParts()
    {
        InnerInit();
    }

    public static bool IsNeedAutoSell(Inventory inventory)
    {
        return IsNeedAutoSellCarParts(inventory) || inventory.IsHaveOwnedCarDrawings();
    }

    static bool IsNeedAutoSellCarParts(Inventory inventory)
    {
        if (inventory.IsHavePartsWithLevel(1) ||
            inventory.IsHavePartsWithLevel(2))
        {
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
        // Compare GameEvent_VIPEnd, whose value is 5000 minus the ended level.
        return 4700;        //just below GameEvent_VIPEnd
    }

    public override SaveData.GameEventSaveData GetSaveData()
    {
        return null ;
    }

    public override bool RestoreFromData(SaveData.GameEventSaveData dataBlock)
    {
        return false;
    }

    public override bool StartShow()
    {
        if (IsNeedAutoSellCarParts(Inventory.instance))
        {
            int partLevel1Count = CarDrawingsAndPartsUtils.ConvertAllPartsToCash(1, m_partLevel1Cashback);
            int partLevel2Count = CarDrawingsAndPartsUtils.ConvertAllPartsToCash(2, m_partLevel2Cashback);

            // The functions return the number of parts converted, so the total is rebuilt here.
            // For example, 3 level-1 parts and 2 level-2 parts give 3*200 + 2*500 = 1600.
            int totalCashLevel12 = partLevel1Count * m_partLevel1Cashback + partLevel2Count * m_partLevel2Cashback;

            string sellPartsDesc = string.Format(
                UIUtils.ConvertTagsToTextIcons(LocDB.Get("#ui_upgrades_auto_sale_12_levels")),
                partLevel1Count,
                partLevel2Count,
                totalCashLevel12
            );

            UIModalWindowContext partsWindowContext = UIModalWindowContext.ShowLocalized(
               CurrentContextOwner(),
               LocDB.Get("#ui_warning"),
               sellPartsDesc,
               LocDB.Get("#ui_ok")
               );

            // Ties this event's completion to the modal window's object.
            SetDoneShowTargetGameObject(partsWindowContext.gameObject);
            return true;
        }

        if (Inventory.instance.IsHaveOwnedCarDrawings())
        {
            // The per-drawing compensation is read once and reused for the total, for example 4
            // drawings at 150 each give 600.
            int drawingCompensation = CarDrawingsAndPartsUtils.GetOwnedCarDrawingCompensation();
            int drawingsCount = CarDrawingsAndPartsUtils.ConvertAllOwnedDrawingsToCash(drawingCompensation);
            int totalDrawingsCash = drawingsCount * drawingCompensation;

            string sellDrawingsDesc = string.Format(
                UIUtils.ConvertTagsToTextIcons(LocDB.Get("#ui_upgrades_auto_sale_owned_drawings")),
                drawingsCount,
                totalDrawingsCash
            );

            UIModalWindowContext drawingsWindowContext = UIModalWindowContext.ShowLocalized(
               CurrentContextOwner(),
               LocDB.Get("#ui_warning"),
               sellDrawingsDesc,
               LocDB.Get("#ui_ok")
               );

            SetDoneShowTargetGameObject(drawingsWindowContext.gameObject);
            return true;
        }

        return false;
    }
}
