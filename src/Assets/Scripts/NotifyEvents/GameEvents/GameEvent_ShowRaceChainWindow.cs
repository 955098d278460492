/*
 * Opens the campaign race chain window from the map. Only one such event is kept in the queue.
 * StartShow declines when the campaign map is already on top; otherwise it asks the map context to
 * open the chain for the completed stage and campaign. The event counts as done once that chain
 * context is inactive or has stopped animating. A stage id of -1 means no stage was completed.
 */
using System.Collections.Generic;
using DB.Meta;

public class GameEvent_ShowRaceChainWindow : GameNotifyEvent
{
    BaseChainContext m_raceChainContext;

    int m_campaignId = -1;
    int m_completedStageId = -1;

    public GameEvent_ShowRaceChainWindow()
    { }

    public bool IsStageCompleted()
    {
        return m_completedStageId >= 0;
    }

    /// <summary>
    /// By default no stage is completed and the campaign id is 5000. InnerInit runs first, and any
    /// previously opened chain context is forgotten.
    /// </summary>
    public void Init(int completedStageId = -1, int campaignId = 5000)
    {
        InnerInit();
        m_raceChainContext = null;
        m_campaignId = campaignId;
        m_completedStageId = completedStageId;
    }

    public override bool IsNeedAddToQueue(System.Collections.ObjectModel.ReadOnlyCollection<GameNotifyEvent> currentQueue, 
                                          out List<GameNotifyEvent> listToRemove)
    {
        // Keeps only this instance, and returns in listToRemove the queued events of the same type
        // that the base helper selects.
        return NeedOnlyMe<GameEvent_ShowRaceChainWindow>(currentQueue, out listToRemove);
    }

    public override SaveData.GameEventSaveData GetSaveData()
    {
        SaveData.GameEventSaveData baseData = base.GetSaveData();
        baseData.intData1 = m_completedStageId;
        baseData.intData2 = m_campaignId;
        return baseData;
    }

    public override bool RestoreFromData(SaveData.GameEventSaveData dataBlock)
    {
        // Unlike the other events, the saved ids are applied only when the base restore succeeds.
        if (base.RestoreFromData(dataBlock))
        {
            Init(dataBlock.intData1, dataBlock.intData2);
            return true;
        }
        return false;
    }

    public override bool IsCanShowNow(GameNotifyEvent.State curState, BaseContext topContext)
    {
        return curState == GameNotifyEvent.State.WorldMap || topContext as UICampaignMapContext != null;
    }

    public override int GetPriority()
    {
        // The largest value among the events in these files.
        return 10000;
    }

    public override bool StartShow()
    {
        ContextOwner owner = CurrentContextOwner();
		if (owner != null)
		{
		    var topCtx = owner.GetTopContextItem(false) as UICampaignMapContext;
            if(topCtx != null)
            {
                // With the campaign map already on top, the window is not opened and the event
                // reports nothing shown.
                return false;
            }

		    var ctxMap = owner.Get<UIMapContext>();
		    if (ctxMap != null)
		    {

		    	m_raceChainContext = ctxMap.OpenCampaignRaceChain(m_completedStageId, m_campaignId);
		        return m_raceChainContext != null;
		    }
		}
        return false;
    }

    public override bool IsShowDone()
    {
        if (m_raceChainContext == null)
        {
            // If no chain was opened, the event is finished at once.
            return true;
        }

        // Either condition ends the event: the window was hidden, or its animation has finished.
        return !m_raceChainContext.gameObject.activeInHierarchy || !m_raceChainContext.IsAnimating();
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_ShowRaceChainWindow] completed stageId: {0} campaign: {1}", m_completedStageId, m_campaignId);
    }
}
