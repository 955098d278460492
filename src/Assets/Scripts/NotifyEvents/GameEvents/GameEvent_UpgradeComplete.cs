/*
 * Opens the mechanics workshop when car upgrades need attention, from the garage, world map or
 * campaign map. A new instance is not queued while another one is the current event, and the queue
 * is limited to one instance. StartShow asks the upgrade service about upgrades in the Processed
 * or InProcess state, then pushes or reactivates the workshop context.
 */
using System.Collections.Generic;
using Custom;
using DI;

public class GameEvent_UpgradeComplete : GameNotifyEvent
{
    public GameEvent_UpgradeComplete()
    {
        InnerInit();
    }

    public override bool IsCanShowNow(GameNotifyEvent.State curState, BaseContext topContext)
    {
        return 
            curState == GameNotifyEvent.State.Garage ||
            curState == GameNotifyEvent.State.WorldMap ||
            topContext as UICampaignMapContext != null
        ;
    }

    public override int GetPriority()
    {
        return 6000;
    }

    public override SaveData.GameEventSaveData GetSaveData()
    {
        return null;
    }

    public override bool IsNeedAddToQueue(System.Collections.ObjectModel.ReadOnlyCollection<GameNotifyEvent> currentQueue, out List<GameNotifyEvent> listToRemove)
    {
        listToRemove = null;

        // Besides the queue, the event currently being shown also blocks a new one of the same
        // type.
        GameNotifyEvent e = GameNotifyManager.instance.currentEvent;
        if (e != null && GetType() == e.GetType())
        {
            return false;
        }

        return NeedOnlyOneInstance(currentQueue);
    }

    public override bool StartShow()
    {
        UpgradeService upgradeService = DependencyInjector.Resolve<UpgradeService>();
        bool anyUpgradesCompleted = upgradeService.HasAnyUpgradesInState(-1, CarUpgradeState.Processed, CarUpgradeState.InProcess);
        // Without any matching upgrade, the event ends without opening the workshop.
        if (!anyUpgradesCompleted)
        {
            return false;
        }

        ContextOwner c = CurrentContextOwner();
        // Both an owner and its canvas are required before the workshop is pushed.
        if (c != null && c.canvas != null)
        {
            UIMechanicsWorkshopContext context = c.PushOrActivatFromStack<UIMechanicsWorkshopContext>();
            SetDoneShowTargetGameObject(context.gameObject);
            return true;
        }

        return false;
    }
}
