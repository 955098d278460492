/*
 * Card for a discounted car parts pack offer, with maximized and minimized states. LinkAndShow
 * fills in prices, caption, discount and level badge, then opens the card a second later. Opening
 * broadcasts preview specs for the car at the pack level, and minimizing restores the current
 * specs through the owner's upgrade list panel. The offer timer label refreshes once per second
 * while the timer exists. A successful purchase hides the card, broadcasts the real specs and asks
 * SalesService to check the offer again.
 */
using DB.Meta;
using DI;
using DynamicModels;
using DynamicModels.Details;
using TMPro;
using UI;
using UI.SmallComponents;
using UnityEngine;
using Utils;
using Utils.CustomEvents;
using Utils.Timers;

public class CarPartsPackCard : MonoBehaviour
{
    public GameObject maximized;
    public GameObject minimized;
    public CarHardcodedImage carImage;
    public TextMeshProUGUI captionText;
    public TextMeshProUGUI discountText;
    public TextMeshProUGUI oldPriceText;
    public TextMeshProUGUI newPriceText;
    public TextMeshProUGUI timerText;
    public UpgradeLevelBadge packLevelBadge;

    private CarPartsPackOffer m_offer;
    private ContextOwner m_owner;
    private CarSelection m_carSelection;
    private RareUpdate m_rareUpdate = new RareUpdate(1f);

    public void LinkAndShow(ContextOwner owner, CarPartsPackOffer offer)
    {
        m_owner = owner;
        m_offer = offer;

        UpdateState();

        // Cancelling a pending Show makes repeated calls restart the one-second delay instead of
        // queuing several opens.
        if (IsInvoking(nameof(Show)))
        {
            CancelInvoke(nameof(Show));
        }
        Invoke(nameof(Show), 1f);
    }

    private void ApplyFutureSpecs()
    {
        var specsToApply = UpgradeService.instance.GetCarSpecsFullForPreview(m_offer.carId, m_offer.packLevel);
        GlobalEventSystem.GlobalEventSystem<CarSpecsFullChangedEvent>.Raise(new CarSpecsFullChangedEvent() { specs = specsToApply, isPreview = true });
    }

    private void UpdateState()
    {
        carImage.Set(m_offer.carId);
        UIUtils.SetText(oldPriceText, m_offer.oldPriceString, true);
        UIUtils.SetText(newPriceText, m_offer.priceString, true);
        // The localized caption is a format string filled in with the pack level.
        string caption = string.Format(LocDB.Get("#ui_seller_car_parts_pack_caption"), m_offer.packLevel);
        UIUtils.SetText(captionText, caption, true);
        UIUtils.SetText(discountText, UIUtils.IntToStringNonAlloc(m_offer.discount), true);

        if (packLevelBadge != null)
        {
            packLevelBadge.Set(m_offer.packLevel);
        }

        UpdateTimer();
    }

    private void Update()
    {
        if (m_rareUpdate.IsReady(Time.deltaTime))
        {
            UpdateTimer();
        }
    }

    private void UpdateTimer()
    {
        // Update runs before any offer is linked, so the timer waits for LinkAndShow.
        if (m_offer == null)
        {
            return;
        }

        if (TimeTracker.instance.DoesTimerExist(m_offer.timerName))
        {
            var secLeft = TimeTracker.instance.GetTimeLeft(m_offer.timerName, true);
            timerText.text = UIUtils.TimeToString(secLeft, true);
        }
    }

    public void OnAccept()
    {
        // The car id is stored on SalesService before the purchase starts.
        SalesService.puchasingCarId = m_offer.carId;
        ShopManager.Buy(m_offer.storeItem, OnBuySuccess, null);
    }

    public void OnDecline()
    {
        Minimize();
    }

    public void Show()
    {
        minimized.SetActive(false);
        maximized.SetActive(true);
        gameObject.SetActive(true);
        ApplyFutureSpecs();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        // Cancelling the pending Show keeps a hidden card from reopening when the delay ends.
        if (IsInvoking(nameof(Show)))
        {
            CancelInvoke(nameof(Show));
        }
    }

    public void Minimize()
    {
        minimized.SetActive(true);
        maximized.SetActive(false);
        gameObject.SetActive(true);
        RestoreCarSpecs();
    }

    public void TryMinimize()
    {
        // Only a visible, maximized card is minimized, so specs are restored only after a preview
        // was shown.
        if (gameObject.activeSelf && maximized.activeSelf && !minimized.activeSelf)
        {
            Minimize();
        }
    }

    private void RestoreCarSpecs()
    {
        m_owner.Get<UICarUpgradeTypeListPanel>().UpdateSelectedUpgrade();
    }

    private void OnBuySuccess(StoreItemMetaMivatro storeItem)
    {
        Hide();
        m_carSelection = m_carSelection ?? DynamicModelManager.Get<CarSelection>();
        var currentSpecs = UpgradeService.instance.GetCarSpecs(m_carSelection.visibleCar, m_carSelection.currentCarId);
        // isPreview false marks these as the car's real specs after the purchase.
        GlobalEventSystem.GlobalEventSystem<CarSpecsFullChangedEvent>.Raise(new CarSpecsFullChangedEvent() { specs = currentSpecs, isPreview = false });
        RestoreCarSpecs();
        SalesService.instance.CheckCarPartsOffer(m_carSelection.currentCarId);
    }
}
