/*
 * Shows a special-offer banner for one store item while the world or campaign map is visible.
 * IsCanShowNow starts a timer the first time a map state is seen and reports ready after
 * APPEAR_DELAY_SECONDS; any other state resets the timer. A second event for the same store item
 * is not queued. When a banner was shown, Release asks the offers manager to restart that item's
 * banner timer. Nothing is saved.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using UnityEngine;

public class GameEvent_SpecialOffer : GameNotifyEvent
{
    const long APPEAR_DELAY_SECONDS = 1;

    /// <summary>
    /// Set only when a banner was actually pushed, so Release restarts the timer only in that case.
    /// </summary>
    bool m_needResetTimer;

    StoreItemMetaMivatro m_storeItem;

    DateTime m_timer;
    bool m_isTimerOn;

    public GameEvent_SpecialOffer()
    {

    }

    public override int GetPriority()
    {
        return 7000;
    }

    public void Init(StoreItemMetaMivatro storeItem)
    {
        m_storeItem = storeItem;
        
        InnerInit();
    }

    public override bool IsCanShowNow(GameNotifyEvent.State curState, BaseContext topContext)
    {
        if (curState == GameNotifyEvent.State.WorldMap || topContext as UICampaignMapContext != null)
        {
            DateTime curTime = DateTime.Now;
             
            if (!m_isTimerOn)
            {
                m_isTimerOn = true;
                m_timer = curTime;
            }

            if((curTime - m_timer).Seconds >= APPEAR_DELAY_SECONDS)
            {
                // The timer is switched off once ready, so the next check starts a new delay.
                m_isTimerOn = false;
                return true;
            }
        }
        else
        {
            // Leaving the map states cancels the wait; coming back starts the delay from zero.
            m_isTimerOn = false;
        }

        return false;
    }

    public override SaveData.GameEventSaveData GetSaveData()
    {
        return null;
    }

    public override bool StartShow()
    {
        // Availability is checked again at show time; an unavailable offer shows nothing and
        // leaves the timer flag unset.
        if (!IsSpecialOfferActual())
        {
            return false;
        }

        var bannerContext = CurrentContextOwner().Push<UISpecialOfferBannerContext>();
        bannerContext.Link(m_storeItem);
        SetDoneShowTargetGameObject(bannerContext.gameObject);

        m_needResetTimer = true;
        return true;
    }

    public override bool IsNeedAddToQueue(System.Collections.ObjectModel.ReadOnlyCollection<GameNotifyEvent> currentQueue,
                                             out List<GameNotifyEvent> listToRemove)
    {
        listToRemove = null;

        // The event is rejected when any queued special offer refers to the same store item.
        GameEvent_SpecialOffer existing = FindFirstInQueue<GameEvent_SpecialOffer>
        (
            currentQueue, 
            (GameEvent_SpecialOffer item) => { return item.m_storeItem == this.m_storeItem; }
        );

        return existing == null;
    }

    bool IsSpecialOfferActual()
    {
        return SpecialOffersManager.instance.IsOfferAvailable(m_storeItem);
    }

    public override void Release()
    {
        base.Release();

        if (m_needResetTimer)
        {
            SpecialOffersManager.instance.SafeRestartBannerTimer(m_storeItem);
        }
    }

    public override string ToString()
    {
        return string.Format("GameEvent_SpecialOffer: {0}", m_storeItem != null ? m_storeItem.name : "null");
    }
}
