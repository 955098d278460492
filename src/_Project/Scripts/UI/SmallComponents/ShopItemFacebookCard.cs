/*
 * Card whose purchase opens a social page and grants the entry after a connection check passes,
 * instead of going through the store. A successful check locks the UI, waits two seconds of real
 * time, then unlocks it, reports the entry as bought, opens the page and queues a confirmation
 * modal.
 */
using System.Collections;
using ItemAction;
using SocialProtocol;
using UnityEngine;

namespace UI.SmallComponents
{
public class ShopItemFacebookCard : ShopItemCard
{
    public override void Link(ContextOwner owner)
    {
        // Set before base.Link so no price is filled.
        m_needFillPrice = false;
        base.Link(owner);
    }

    public override void OnBuy()
    {
        // Once the bonus has been given, further presses do nothing.
        if (m_bonusesGiven == false)
        {
            Protocol.GetProtocol().CheckConnection(OnConnectionSuccess, OnConnectionError);
        }
    }

    void OnConnectionSuccess(WWW www)
    {
        // The UI stays locked during the wait and is unlocked when the coroutine finishes.
        StartCoroutine(WaitAndShowWindow());
        GameUI.Lock(m_owner);
    }

    IEnumerator WaitAndShowWindow()
    {
        // Real-time wait, unaffected by the time scale.
        yield return new WaitForSecondsRealtime(2.0f);
        OpendFBAndGiveBonus();
    }

    void OpendFBAndGiveBonus()
    {
        GameUI.Unlock(m_owner);
        // Reports the entry as bought before marking the bonus given, opening the page and showing
        // the modal.
        ShopManager.OnBoughtItem(m_storeItem);
        RegisterBonusGiven();

        OpenURL();
        ShowModal();

        HideIsOneTimerOffer();
    }

    void OnConnectionError(System.Exception e)
    {
        UIModalWindowContext.Show(m_owner, "#something_went_wrong_title", "#no_internet_connection", "#ui_ok");
    }

    protected virtual void OpenURL()
    {
        Application.OpenURL("https://www.facebook.com/examplegame/");
    }

    protected virtual void ShowModal()
    {
        NavigationHistoryManager navigationHistoryManager = DI.DependencyInjector.Resolve<NavigationHistoryManager>();
        // The modal runs as an action added to the current navigation state.
        navigationHistoryManager.AddAndExecuteStackActionToCurrentState(
            (owner) =>
            {
                UIFacebookLikedModalPanel.Show(owner, m_storeItem.storeItemId);
            });
    }
}
}
