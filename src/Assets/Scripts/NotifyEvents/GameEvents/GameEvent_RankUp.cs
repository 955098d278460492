/*
 * Reward popup for reaching a survival rank, shown only while the race chain context is on top. It
 * follows the level-up flow: the rank reward is granted through the reward command, then a reward
 * window shows the localized rank name, the items and a fuel flag. Save data keeps only the rank
 * id, and RestoreFromData looks the meta up again by that id.
 */
using System.Collections.Generic;
using DB.Meta;
using DI;
using DB;

public class GameEvent_RankUp : GameNotifyEvent
{
    RankSurvivalMetaMivatro m_rankMeta;

    public GameEvent_RankUp()
    {}

    public void Init(RankSurvivalMetaMivatro rankMeta)
    {
        m_rankMeta = rankMeta;
        InnerInit();
    }

    public override bool IsCanShowNow(GameNotifyEvent.State curState, BaseContext topContext)
    {
        return topContext as UIRaceChainContext != null;
    }

    public override int GetPriority()
    {
        // For example, rank id 3 gives 4503; this requires Init to have stored a rank meta.
        return 4500 + m_rankMeta.id;
    }

    public override SaveData.GameEventSaveData GetSaveData()
    {
        SaveData.GameEventSaveData baseData = base.GetSaveData();
        // Only the id is stored, because the meta is re-resolved from the model on restore.
        baseData.intData1 = m_rankMeta.id;
        return baseData;
    }

    public override bool RestoreFromData(SaveData.GameEventSaveData dataBlock)
    {
        var model = DependencyInjector.Resolve<BaseModel>();
        RankSurvivalMetaMivatro rankMeta = model.GetById<RankSurvivalMetaMivatro>(dataBlock.intData1);
        Init(rankMeta);
        return base.RestoreFromData(dataBlock);
    }

    public override bool StartShow()
    {
        UIRewardContext rewardContext = CreateRewardWindowAndAddReward(m_rankMeta);
        if (rewardContext != null)
        {
            SetDoneShowTargetGameObject(rewardContext.gameObject);
            return true;
        }

        return false;
    }

    public UIRewardContext CreateRewardWindowAndAddReward(RankSurvivalMetaMivatro rankMeta)
    {
        List<InventoryItem> rewardItems = null;
        // As in GameEvent_LevelUp, the reward command runs before the owner check.
        var levelReward = Command.PlayerUpRewardCommand.GrantRankReward(rankMeta, out rewardItems);
        if (levelReward != null)
        {
            bool fuelReward = !DependencyInjector.Resolve<FuelService>().isFuelFull;
            ContextOwner owner = CurrentContextOwner();
            if (owner != null)
            {
                var rewardWindow = owner.Push<UIRewardContext>();
                rewardWindow.LinkRankUpReward(owner, LocDB.Get(rankMeta.name), levelReward, rewardItems, fuelReward);
                return rewardWindow;
            }
        }
        return null;
    }

    public override string ToString()
    {
        return string.Format("GameEvent_RankUp: to rank {0}", m_rankMeta);
    }
}
