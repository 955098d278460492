/*
 * Tells the player that a VIP level has ended, on the garage, world map or campaign map. InnerInit
 * subscribes to VIP level changes and Release unsubscribes. If the player's VIP level returns to
 * the ended level or above before the notice is shown, the event removes itself quietly. Both the
 * priority and the save data come from the ended level.
 */
using DI;
using DB;
using DB.Meta;

public class GameEvent_VIPEnd : GameNotifyEvent
{
    int m_levelEnded;

    public GameEvent_VIPEnd()
    {
    }

    public void Init(int levelEnded)
    {
        m_levelEnded = levelEnded;
        InnerInit();
    }

    /// <summary>
    /// Init and RestoreFromData both reach this, so each subscription must be paired with a
    /// Release.
    /// </summary>
    protected override void InnerInit()
    {
        base.InnerInit();

        VIPService vipService = DependencyInjector.Resolve<VIPService>();
        vipService.VIPLevelChangedEvent += OnVIPChanged;
    }

    public override void Release ()
    {
        base.Release();

        VIPService vipService = DependencyInjector.Resolve<VIPService>();
        vipService.VIPLevelChangedEvent -= OnVIPChanged;
    }

    void OnVIPChanged(VIPLevelsMetaMivatro curVIP, VIPLevelsMetaMivatro prevVIP)
    {
        // For example, with ended level 2 and a new level of 3 the event is dropped; a null level
        // is ignored.
        if (curVIP != null && curVIP.id >= m_levelEnded)
        {
            DieQuietly();
        }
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
        // For example, level 2 gives 4998; any level below 300 keeps the value above
        // AutoSellCarParts' 4700.
        return 5000 - m_levelEnded;
    }

    public override SaveData.GameEventSaveData GetSaveData()
    {
        SaveData.GameEventSaveData baseData = base.GetSaveData();
        baseData.intData1 = m_levelEnded;
        return baseData;
    }

    public override bool RestoreFromData(SaveData.GameEventSaveData dataBlock)
    {
        Init(dataBlock.intData1);
        return base.RestoreFromData(dataBlock);
    }

    public override bool StartShow()
    {
        // The ended level is mapped to a localization id, and the localized name is inserted into
        // the message.
        string vipName = LocDB.Get(VIPService.GelLocIDForVIPLevel(m_levelEnded));
        string messageBody = string.Format(LocDB.Get("#vipEnded"), vipName);
        var modalWindowContext = UIModalWindowContext.ShowLocalized(
            CurrentContextOwner(), 
            LocDB.Get("#ui_warning"), 
            messageBody,
            LocDB.Get("#ui_ok"), null, null
            );

        SetDoneShowTargetGameObject(modalWindowContext.gameObject);
        return true;
    }

    public override string ToString()
    {
        return string.Format("GameEvent_VIPEnd:{0}", m_levelEnded);
    }
}
