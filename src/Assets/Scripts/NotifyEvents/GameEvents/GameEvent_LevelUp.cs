/*
 * Reward popup for reaching a player level. It can show on the world map, the campaign map, or the
 * detailed race results once their animation has finished. IsCanShowNow records which of these
 * applies, and the window hides its garage button when it opens over the results. The level reward
 * is granted through the reward command before the window is pushed. Only the level is saved.
 */
using System.Collections.Generic;
using DB.Meta;
using DI;
using DB;

public class GameEvent_LevelUp : GameNotifyEvent
{
    int m_level;
    /// <summary>
    /// Written by every IsCanShowNow call, so StartShow relies on that check having run just before
    /// it.
    /// </summary>
    bool isResultWindow;

    public GameEvent_LevelUp()
    {
    }

    public void Init(int level)
    {
        m_level = level;
        InnerInit();
    }

    public override bool IsCanShowNow(GameNotifyEvent.State curState, BaseContext topContext)
    {
        isResultWindow = false;
        if (curState == GameNotifyEvent.State.WorldMap || topContext as UICampaignMapContext != null)
        {
            return true;
        }

        UI.Context.UIRaceResultsDetailed resultsContext = topContext as UI.Context.UIRaceResultsDetailed; 
        if(resultsContext != null)
        {
            isResultWindow = true;
            return resultsContext.isAnimationFinished;
        }
        return false;
    }

    public override int GetPriority()
    {
        // For example, level 12 gives 3012.
        return 3000 + m_level;
    }

    public override SaveData.GameEventSaveData GetSaveData()
    {
        SaveData.GameEventSaveData baseData = base.GetSaveData();
        baseData.intData1 = m_level;
        return baseData;
    }

    public override bool RestoreFromData(SaveData.GameEventSaveData dataBlock)
    {
        Init(dataBlock.intData1);
        return base.RestoreFromData(dataBlock);
    }

    public override bool StartShow()
    {
        UIRewardContext rewardContext =  CreateRewardWindowAndAddReward(m_level);

        if (rewardContext != null)
        {
            SetDoneShowTargetGameObject(rewardContext.gameObject);
            return true;
        }

        return false;
    }

    public UIRewardContext CreateRewardWindowAndAddReward(int level)
    {
        List<InventoryItem> rewardItems = null;
        // The command runs before the owner check, so with no owner the command has already run
        // but no window is shown and null is returned.
        var levelReward = Command.PlayerUpRewardCommand.GrantLevelReward(level, out rewardItems);
        if (levelReward != null)
        {
            // The window is told that fuel is part of the reward only when the fuel is not full.
            bool fuelReward = !DependencyInjector.Resolve<FuelService>().isFuelFull;
            ContextOwner owner = CurrentContextOwner();
            if (owner != null)
            {
                var rewardWindow = owner.Push<UIRewardContext>();
                rewardWindow.LinkLevelUpReward(owner, level, levelReward, rewardItems, fuelReward);
                if (isResultWindow)
                {
                    rewardWindow.HideGarageButton();
                }

                return rewardWindow;
            }
        }
        return null;
    }

    public override string ToString()
    {
        return string.Format("GameEvent_LevelUp: to level {0}", m_level);
    }
}
