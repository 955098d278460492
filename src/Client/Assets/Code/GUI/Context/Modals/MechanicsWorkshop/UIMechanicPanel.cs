/*
 * Shows one mechanic in the workshop and switches its panels according to state. LinkMeta binds
 * static data and the avatar from the parent workshop, and LinkSaveData binds saved data, hiding
 * the panel when there is none. UpdateState then derives a State from UpgradeService. Owned
 * mechanics become Free, Process or Done according to the upgrade they hold, and unowned ones
 * become VIP, Real or special-pack according to cost type. The state selects the panels, the
 * grayscale avatar, the buy-button tint, the price and the description, and Update refreshes the
 * countdown through timerUpdate while in Process. Each click handler acts only in its matching
 * state.
 */
using DB;
using DB.Meta;
using DB.Meta.NonStatic;
using TMPro;
using UI;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using Utils.Timers;

public class UIMechanicPanel : MonoBehaviour
{
    public enum State
    {
        Invalid,
        Free,
        Process,
        Done,
        NotOwnedVIP, //!< you can buy this mech for VIP
        NotOwnedReal, //!< you must buy this mech for money
        NotOwnedSP //!< this mech is special
    }

    [Header("Panels")]
    public GameObject freePanel;
    public GameObject vipAndSPPanel;
    public GameObject realPanel;
    public GameObject processDonePanel;

    [Header("Common")]
    public Image avatar;
    public TextMeshProUGUI description;
    public TextMeshProUGUI realPrice;
    public Color disabledBuyColor;
    public Image vipAndSPImage;
    public Material grayScaleMaterial;

    [Header("ProcessDone")]
    public GameObject processSubPanel;
    public GameObject doneSubPanel;
    public TextMeshProUGUI timerText;
    public TextMeshProUGUI vipBonusText;
    public CarHardcodedImage carImage;
    public UpgradeImage detailImage;
    public StarsBar detailStars;

    [Header("BuyReal")]
    public Image realButtonImage;
    public Image spButtonImage;

    private CarMechanicMetaMivatro m_metaMech;
    private CarMechanicData m_mechState;
    private UIMechanicsWorkshopContext m_parentWorkshop;

    private CarServiceUpgradeInfo m_ownedUpgrade;

    /// <summary>
    /// Reads the meta, so it must not be used before LinkMeta.
    /// </summary>
    public int mechanicId { get { return m_metaMech.id; } }
    public State state = State.Invalid;

    /// <summary>
    /// Set by UpdateSortingWeight from the meta's base or owned sort value.
    /// </summary>
    public int sortWeight
    {
        get ;
        set ;
    }

    [Header("Resources")]
    public Sprite[] vipSprites;
    public Sprite spSprite;

    public void LinkMeta(UIMechanicsWorkshopContext mechWorkshop, CarMechanicMetaMivatro carMechanicMetaMivatro)
    {
        m_parentWorkshop = mechWorkshop;
        m_metaMech = carMechanicMetaMivatro;

        Sprite avatarTmp = mechWorkshop.FindAvatar(carMechanicMetaMivatro.icon);

        if (avatarTmp != null)
        {
            avatar.sprite = avatarTmp;
        }

        name = string.Format("Mechanic_{0}_{1}", m_metaMech.nameLocId, m_metaMech.id);
    }

    public void LinkSaveData(CarMechanicData mechData)
    {
        m_mechState = mechData;
        UIUtils.SetActive(gameObject, m_mechState != null);
    }

    public void UpdateState(bool forceUpdate)
    {
        // Both links are needed before a state can be computed; until then the call does nothing.
        if (m_mechState == null || m_metaMech == null) { return; }

        State calcState = CalcState();

        // forceUpdate redraws even when the computed state has not changed.
        if (state == calcState && !forceUpdate) { return; }

        state = calcState;

        // Invalid comes from an unrecognized cost type, and the panel is hidden instead of drawn.
        if (state == State.Invalid)
        {
            UIUtils.SetActive(gameObject, false);
            return;
        }

        {
            bool owned = IsOwned();
            // Unowned mechanics use the grayscale material; null restores the Image's default
            // material.
            avatar.material = owned ? null : grayScaleMaterial;
        }

        UIUtils.SetActive(freePanel, state == State.Free);
        UpdateProcessDoneState();

        UIUtils.SetActive(realPanel, state == State.NotOwnedReal);
        UIUtils.SetActive(vipAndSPPanel, state == State.NotOwnedVIP || state == State.NotOwnedSP);
        // activeSelf is checked right after the toggle above, so this block runs only for the VIP
        // and special-pack states.
        if (vipAndSPPanel.activeSelf)
        {
            if (state == State.NotOwnedVIP)
            {
                spButtonImage.color = Color.white;
                // Costs 1, 2 and 3 select sprites 0, 1 and 2. Anything below 1 clamps to 0 and
                // anything above 3 clamps to 2, so vipSprites needs at least three entries.
                int index = Mathf.Clamp(m_mechState.meta.costValue - 1, 0, 2);
                vipAndSPImage.sprite = vipSprites[index];
            }
            else
            {
                vipAndSPImage.sprite = spSprite;
            }
        }

        if (state == State.NotOwnedReal)
        {
            // When the store is not ready, the buy button is tinted disabledBuyColor but still
            // shown.
            realButtonImage.color = PurchaseService.instance.IsStoreOk() ? Color.white : disabledBuyColor;
            UpdatePriceText();
        }

        if (state == State.NotOwnedSP)
        {
            spButtonImage.color = PurchaseService.instance.IsStoreOk() ? Color.white : disabledBuyColor;
        }

        // Process and Done have no description, so the label is hidden for them.
        string newDescr = null;
        switch (state)
        {
            case State.Free:
                newDescr = "#mechanicFreeDescription";
                break;
            case State.NotOwnedVIP:
                newDescr = "#mechanicVipDescription";
                break;
            case State.NotOwnedReal:
                newDescr = "#mechanicInAppDescription";
                break;
            case State.NotOwnedSP:
                newDescr = "#mechanicSPDescription";
                break;
        }

        if (newDescr != null)
        {
            description.text = LocDB.Get(newDescr);
        }
        UIUtils.SetActive(description, newDescr != null);
    }

    public bool IsOwned()
    {
        // Owned means any state that CalcOwnedState can return.
        return (state == State.Done || state == State.Free || state == State.Process);
    }

    public bool IsWorkingOrDone()
    {
        return (state == State.Done || state == State.Process);
    }

    public void UpdateSortingWeight()
    {
        sortWeight = m_metaMech.baseSort;
        if (IsOwned())
        {
            sortWeight = m_metaMech.ownedSort;
        }
    }
    
    void UpdatePriceText()
    {
        // The price is hidden when the store item or its localized price is missing.
        string priceString = string.Empty;
        DB.Meta.StoreItemMetaMivatro storeItem = GetStoreItem();

        if(storeItem != null)
        {
            priceString = PurchaseService.instance.GetLocalizedPriceString( storeItem.storeItemId );
        }


        if(!string.IsNullOrEmpty(priceString))
        {
            realPrice.text = priceString;
            UIUtils.SetActive(realPrice, true);
        }
        else
        {
            UIUtils.SetActive(realPrice, false);
        }
    }

    public bool IsHaveUpgrade(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        // Compares only against the upgrade cached by the last CalcOwnedState and returns false
        // when none was found.
        if (m_ownedUpgrade != null)
        {
            return m_ownedUpgrade.carId == carId && m_ownedUpgrade.upgradeLevel == upgradeLevel && m_ownedUpgrade.upgradeName == upgradeName;
        }

        return false;
    }

    void UpdateProcessDoneState()
    {
        UIUtils.SetActive(processDonePanel, (state == State.Process || state == State.Done) );

        if(processDonePanel.activeSelf)
        {
            UIUtils.SetActive(processSubPanel, state == State.Process);
            UIUtils.SetActive(doneSubPanel, state == State.Done);

            // Looked up again here rather than read from m_ownedUpgrade. If it is missing, the
            // car, detail and stars keep their old values and an error is logged.
            CarServiceUpgradeInfo upInfo = UpgradeService.instance.FindMechanicUpgrade(m_mechState.id);
            
            if(upInfo != null)
            {
                carImage.Set(upInfo.carId);
                detailImage.Set(upInfo.upgradeName);
                detailStars.Set(upInfo.upgradeLevel);
            }
            else
            {
                Trace.LogError("[Mechanic] Not found upgrade for mechanic");
            }

            if (state == State.Process)
            {
                UpdateTimerText();
            }
        }
    }

    private void UpdateTimerText()
    {
        if (m_ownedUpgrade != null)
        {
            // Shows the remaining setup time for the cached upgrade. The VIP label is refreshed
            // with it, so a level change shows on the next tick.
            float timer = UpgradeService.instance.GetSetupTimer(m_ownedUpgrade.carId, m_ownedUpgrade.upgradeName, m_ownedUpgrade.upgradeLevel);
            timerText.text = UIUtils.TimeToString(timer);
            UpgradeButton.UpdateVIPBonusText(vipBonusText);
        }
    }

    /// <summary>
    /// Fed Time.unscaledDeltaTime in Update, so the countdown's pace does not follow
    /// Time.timeScale.
    /// </summary>
    public RareUpdate timerUpdate = new RareUpdate(1f);

    private void Update()
    {
        if (state == State.Process)
        {
            if (timerUpdate.IsReady(Time.unscaledDeltaTime))
            {
                UpdateTimerText();
            }
        }
    }

    State CalcState()
    {
        // Ownership comes from UpgradeService. For unowned mechanics the cost type VIP or Real
        // chooses the state, and isSpecialPack splits Real into special and plain.
        if(UpgradeService.instance.IsOwnedMechanic(m_mechState))
        {
            return CalcOwnedState();
        }
        else
        {
            if(m_mechState.meta.costType == CostType.VIP)
            {
                return State.NotOwnedVIP;
            }
            else if(m_mechState.meta.costType == CostType.Real)
            {
                return m_mechState.meta.isSpecialPack ? State.NotOwnedSP : State.NotOwnedReal;
            }
            else
            {
                Debug.LogError("Not recognized State for mechanic id: " + m_mechState.id);
            }
        }

        return State.Invalid;
    }

    private State CalcOwnedState()
    {
        // Caches the mechanic's upgrade for the timer, the click handlers and IsHaveUpgrade. A
        // null result or any other upgrade state counts as Free.
        m_ownedUpgrade = UpgradeService.instance.FindMechanicUpgrade(m_mechState.id);
        if (m_ownedUpgrade == null)
        {
            return State.Free;
        }
        else
        {
            switch (m_ownedUpgrade.upgradeState)
            {
                case CarUpgradeState.InProcess:
                    return State.Process;
                case CarUpgradeState.Processed:
                    return State.Done;
            }
        }

        return State.Free;
    }

    public void OnClickSpeedupUpgrade()
    {
        // Needs a cached upgrade because the skip modal is linked to its car, name and level.
        if (state == State.Process && m_ownedUpgrade != null)
        {
            UIUpgradeSkipModal uiUpgradeSkipModal = m_parentWorkshop.owner.Push<UIUpgradeSkipModal>();
            uiUpgradeSkipModal.Link(m_ownedUpgrade.carId, m_ownedUpgrade.upgradeName, m_ownedUpgrade.upgradeLevel);
        }
    }

    public void OnClickGotoInstall()
    {
        if (state == State.Done && m_ownedUpgrade != null)
        {
            States.State<GarageGUIState>().GoToUpgradeImmediately(m_ownedUpgrade.carId, m_ownedUpgrade.upgradeName);
        }
    }

    public void OnClickGet()
    {
        if (state == State.NotOwnedVIP)
        {
            UIVIPSelectWindowContext.Show(m_parentWorkshop.owner, VIPService.GetVIPLevelFromDB(m_metaMech.costValue));
        }
        else if (state == State.NotOwnedReal)
        {
            // Buys only after CheckShopOrShowError passes; otherwise no purchase is attempted.
            if (UIShopContext.CheckShopOrShowError(m_parentWorkshop.owner))
            {
                StoreItemMetaMivatro storeItem = GetStoreItem();
                ShopManager.Buy(storeItem);
            }
        }
        else if (state == State.NotOwnedSP)
        {
            // Special packs open the special shop tab, then try to focus this mechanic's store
            // item if the shop opened.
            UIShopContext shopContext = UIShopContext.Show(m_parentWorkshop.owner, StoreItemType.Special, UIShopContext.ShopEnteredReasonType.MechanicSP, true);

            if(shopContext != null)
            {
                shopContext.TryFocusItem(GetStoreItem());
            }
        }
    }

    StoreItemMetaMivatro GetStoreItem()
    {
        // Looks up the store item by the meta's shop id among mechanic items.
        return PurchaseService.instance.FindStoreItem(m_metaMech.shopItemId, StoreItemType.Mechanics);
    }
}
