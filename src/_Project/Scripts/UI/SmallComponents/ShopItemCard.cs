/*
 * Displays one store entry as a shop card and starts its purchase. Init binds the entry and places
 * the card under a parent; Link, called later with the owner, fills price and info and decides
 * whether the card shows. Subclasses change behaviour through the virtual members and
 * m_needFillPrice, and a successful purchase marks bonuses as given and hides one-time offers.
 */
using DB;
using DB.Meta;
using ItemAction;
using SocialProtocol;
using TMPro;
using UI.ClientScreens;
using UI.ClientScreens.Shop;
using UnityEngine;
using UnityEngine.Networking;

namespace UI.SmallComponents
{
public class ShopItemCard : MonoBehaviour
{
    [Header("Name/Description")]
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI descriptionText;
    [Header("Icon")]
    public ShopItemSpriteArray itemSprite;
    [Header("Bonus")]
    public TextMeshProUGUI moneyText;
    public TextMeshProUGUI goldText;
    public ShopBonusSticker bonusSticker;
    public bool plusPrefix;
    public TextMeshProUGUI vipScoreBonus;
    [Header("Cost")]
    public TextMeshProUGUI realCostText;
    public TextMeshProUGUI goldCostText;
    public TextMeshProUGUI freeLabel;

    protected ContextOwner m_owner;

    protected StoreItemMetaMivatro m_storeItem;
    protected bool m_active;
    protected bool m_bonusesGiven;
    protected bool m_bonusSoft;
    protected bool m_bonusHard;

    /// <summary>
    /// Set in the inspector for cards placed by hand; an empty id marks a card created from the
    /// template.
    /// </summary>
    public string fixedItemId = string.Empty;
    public bool isFixed { get { return fixedItemId.Length > 0; } }

    /// <summary>
    /// Subclasses clear this before Link to keep their own price display.
    /// </summary>
    protected bool m_needFillPrice = true;
    /// <summary>
    /// When true, a cost type other than real money, gold or free shows the localized get label in
    /// the real-cost text.
    /// </summary>
    protected virtual bool useGetIfNoCost { get { return false; } }

    public virtual void OnBuy()
    {
        // Records the request with the reason the shop was last opened for, before the purchase
        // starts.
        Statistics.AddOneRequestedPurchase(m_storeItem, UIShopContext.lastReason);
        ShopManager.Buy(m_storeItem, OnBuySuccess, null);
    }

    protected virtual bool IsActive()
    {
        return m_storeItem != null;
    }

    public StoreItemMetaMivatro GetStoreItem()
    {
        return m_storeItem;
    }

    protected void SetIconFromStoreItem()
    {
        if (itemSprite != null)
        {
            // Without an entry, the icon for id 0 is requested.
            itemSprite.SetIcon(m_storeItem != null ? m_storeItem.id : 0);
        }
    }

    public virtual bool Init(StoreItemMetaMivatro storeItem, int cardIndex, Transform newParent = null)
    {
        // A null entry hides the card and reports failure so the caller can destroy it.
        if (storeItem == null)
        {
            gameObject.SetActive(false);
            return false;
        }

        m_storeItem = storeItem;

        // Scale and position are reset after reparenting so a clone sits at the parent's origin at
        // unit scale.
        transform.SetParent(newParent);
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;

        SetIconFromStoreItem();

        return true;
    }

    public virtual void Link(ContextOwner owner)
    {
        m_owner = owner;

        // The price is filled before the one-time check, so a one-time offer that was already
        // bought still gets its price set but stays hidden with its info unfilled.
        m_active = IsActive();
        if (m_active == true)
        {
            if (m_needFillPrice == true)
            {
                FillPrice();
            }

            if (m_storeItem.isOneTimerOffer == true)
            {
                m_active = !ShopManager.IsAlreadyBought(m_storeItem);
            }

            if (m_active == true)
            {
                FillInfo();
            }
        }

        SetActive(m_active);
    }

    protected virtual void SetActive(bool value)
    {
        gameObject.SetActive(value);
    }

    protected virtual void FillInfo()
    {
        if (m_storeItem != null)
        {
            FillTexts();

            StoreItemType type = m_storeItem.itemType;
            // Special and Reward entries show both bonuses; other types show only their own
            // currency, so a Soft entry with moneyBonus 500 and goldBonus 10 shows just the money
            // text.
            bool isSpecial = type == StoreItemType.Special || type == StoreItemType.Reward;
            m_bonusSoft = (type == StoreItemType.Soft || isSpecial) && m_storeItem.moneyBonus > 0;
            m_bonusHard = (type == StoreItemType.Hard || isSpecial) && m_storeItem.goldBonus > 0;

            UIUtils.SetActive(moneyText, m_bonusSoft);
            UIUtils.SetActive(goldText, m_bonusHard);
            UIUtils.SetActive(vipScoreBonus, m_storeItem.vipScore > 0);

            if (m_bonusSoft == true)
            {
                UIUtils.SetMoneyText(moneyText, m_storeItem.moneyBonus, plusPrefix);
            }

            if (m_bonusHard == true)
            {
                UIUtils.SetMoneyText(goldText, m_storeItem.goldBonus, plusPrefix);
            }

            if (m_storeItem.vipScore > 0)
            {
                UIUtils.SetText(vipScoreBonus, m_storeItem.vipScore.FormatVIPScores(), false);
            }

            if (bonusSticker != null)
            {
                bonusSticker.Setup(m_storeItem);
            }
        }
    }

    protected virtual void FillTexts()
    {
        UIUtils.SetTextLocTag(nameText, m_storeItem.name);
        UIUtils.SetTextLocTag(descriptionText, m_storeItem.description);
    }

    void FillPrice()
    {
        if (m_storeItem == null)
        {
            return;
        }

        // At most one cost label matches the cost type; any other type hides all three.
        UIUtils.SetActive(realCostText, m_storeItem.costType == CostType.RealMoney);
        UIUtils.SetActive(goldCostText, m_storeItem.costType == CostType.Gold);
        UIUtils.SetActive(freeLabel, m_storeItem.costType == CostType.Free);

        switch (m_storeItem.costType)
        {
            case CostType.RealMoney:
            {
                // Uses the store's localized price string, which is empty while the store is not
                // initialized.
                SetPriceText(PurchaseService.instance.GetLocalizedPriceString(m_storeItem.storeItemId));
                break;
            }
            case CostType.Gold:
            {
                goldCostText.text = UIUtils.IntToStringAvoidAlloc(m_storeItem.costValue);
                break;
            }
            case CostType.Free:
            {
                break;
            }
            default:
            {
                // Only subclasses that override useGetIfNoCost show a label for other cost types.
                if (useGetIfNoCost)
                {
                    SetPriceText(LocDB.Get("#ui_get"));
                    UIUtils.SetActive(realCostText, true);
                }
                break;
            }
        }
    }

    void SetPriceText(string value)
    {
        UIUtils.SetText(realCostText, value, true);
    }

    protected virtual void OnBuySuccess(StoreItemMetaMivatro storeItem)
    {
        if (m_storeItem != null)
        {
            RegisterBonusGiven();
            HideIsOneTimerOffer();
        }
    }

    protected void OnBuyForGoldFail(StoreItemMetaMivatro storeItem)
    {
        // Opens the Hard currency shop with the fuel-buying reason.
        UIShopContext.Show(m_owner, StoreItemType.Hard, UIShopContext.ShopEnteredReasonType.FuelBuying);
    }

    protected void RegisterBonusGiven()
    {
        if (m_storeItem.isOneTimerOffer == true && m_bonusesGiven == true)
        {
            return;
        }

        m_bonusesGiven = true;
    }

    protected virtual void HideIsOneTimerOffer()
    {
        if (m_storeItem.isOneTimerOffer == true)
        {
            // Hides the card once a one-time offer is bought, matching what Link does on later
            // calls.
            SetActive(false);
        }
    }
}
}
