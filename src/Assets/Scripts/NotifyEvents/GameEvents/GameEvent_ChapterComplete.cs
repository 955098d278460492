/*
 * Notice shown on the world map or campaign map after a chapter is finished. StartShow pushes a
 * reward window for the chapter's reward. It then claims the chapter through the chapter manager
 * and grants the coins, gold, experience and items directly, and calls the VIP service hook. The
 * chapter and stage ids are kept in the save data's two int slots. The priority flag is not saved,
 * so a restored event uses the normal priority.
 */
using Custom;
using DI;
using DB;
using UI.Context;

public class GameEvent_ChapterComplete : GameNotifyEvent
{
    int m_stageId;
    int m_chapterId;
    bool m_higherstPriority;

    public GameEvent_ChapterComplete()
    { }

    public int chapterId { get { return m_chapterId; } }

    /// <summary>
    /// Must be called before the event is used; InnerInit runs after the fields are set.
    /// </summary>
    public void Init(int chapterId, int stageId, bool higherstPriority)
    {
        m_higherstPriority = false;
        m_stageId = stageId;
        m_chapterId = chapterId;
        m_higherstPriority = higherstPriority;
        InnerInit();
    }

    public override bool IsCanShowNow(GameNotifyEvent.State curState, BaseContext topContext)
    {
        return (curState == GameNotifyEvent.State.WorldMap || topContext as UICampaignMapContext != null);
    }

    public override int GetPriority()
    {
        // 0 when the flag was passed to Init, 4000 otherwise.
        return m_higherstPriority ? 0 : 4000;
    }

    public override SaveData.GameEventSaveData GetSaveData()
    {
        SaveData.GameEventSaveData baseData = base.GetSaveData();
        baseData.intData1 = m_chapterId;
        baseData.intData2 = m_stageId;
        return baseData;
    }

    public override bool RestoreFromData(SaveData.GameEventSaveData dataBlock)
    {
        // Restored events always get the normal priority.
        Init(dataBlock.intData1, dataBlock.intData2, false);
        return base.RestoreFromData(dataBlock);
    }

    public override bool StartShow()
    {
        // With no owner, no reward or no pushed window, this returns false and grants nothing.
        ContextOwner owner = CurrentContextOwner();
        if (owner != null)
        {
            DB.Meta.ChapterRewardMeta reward = RewardManager.GetChapterReward(m_chapterId);
            if (reward != null)
            {
                var rewardContext = owner.Push<UIRewardContext>();
                if (rewardContext != null)
                {
                    // The car shown in the window is chosen from the stage id.
                    var playerCarMeta = CarServiceManager.GetFirstAvailableCar(m_stageId);
                    SetDoneShowTargetGameObject(rewardContext.gameObject);
                    rewardContext.LinkChapterReward(reward, playerCarMeta);

                    // Claim this reward directly
                    int campaignId = CampaignsIds.ChapterIdToCampaignId(m_chapterId);
                    Custom.ChapterManager chapManager = DependencyInjector.Resolve<Custom.ChapterManager>();
                    chapManager.ClaimRewardForChapterAndClose(campaignId, m_chapterId);

                    // and grant it, as a level's reward is granted
                    var money = DependencyInjector.Resolve<MoneyManager>();
                    money.AddMoney(reward.dropReward.actualCoins);
                    money.AddGold(reward.dropReward.actualGold);
                    DependencyInjector.Resolve<PlayerManager>().AddExperience(reward.dropReward.actualExperience);
                    // Items are added to the inventory only when the list is non-empty.
                    var items = reward.dropReward.GetInventoryItems(false);
                    if (items != null && items.Count > 0)
                    {
                        Inventory.instance.AddItems(items);
                    }
                    DependencyInjector.Resolve<VIPService>().OnChapterComplete(m_chapterId);

                    return true;
                }
            }
        }
        return false;
    }

    public override string ToString()
    {
        return string.Format("[GameEvent_ChapterComplete: chapterId={0}]", chapterId);
    }
}
