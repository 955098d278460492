/*
 * Drives one booster card in a pre-race booster panel. LinkToBooster fills the title, description
 * and image, then calls UpdateState. UpdateState picks one of five visual states from the boosters
 * manager, the parent's remaining VIP allowance and the inventory count for the booster's type.
 * The install handlers pay with gold or for free, first from the VIP allowance and then from
 * inventory, remember the payment route in m_BoosterType, and tell the parent through
 * SetBoosterSelected; Cancel later refunds along the same route. Awake must run before any state
 * change, since SetState uses the canvas groups it caches.
 */
using DB.Enums;
using DB.Meta;
using DI;
using UI.Helpers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.SmallComponents
{
    public class BoosterChoiceItem : MonoBehaviour
    {
        /// <summary>
        /// Installed means this exact booster meta is selected. The Inactive variants mean another
        /// meta of the same booster type is selected. The Free variants mean free copies are
        /// available instead of a gold price.
        /// </summary>
        private enum BoosterItemState
        {
            Active,
            Inactive,
            Installed,
            ActiveFree,
            InactiveFree,
        }

        /// <summary>
        /// Records how the currently installed booster was paid for, so Cancel can refund the gold,
        /// the inventory copy or the VIP slot; None means no payment route succeeded.
        /// </summary>
        private enum BoosterType
        {
            None,
            GoldCost,
            FreeInventory,
            FreeVIP,
        }

        [Header("Info")]
        public TextMeshProUGUI title;
        public TextMeshProUGUI description;
        public BoosterImage image;

        [Header("States")]
        public GameObject installedState;
        public GameObject notInstalledState;
        public GameObject notInstalledFreeState;

        [Header("Cost")]
        public TextMeshProUGUI сostText;

        [Header("Free")]
        public TextMeshProUGUI freeCountText;
        /// <summary>
        /// Alpha for the dimmed, non-interactable inactive states; active states use 1.
        /// </summary>
        public float inactiveAlpha = 0.3f;

        [Dependency]
        private MoneyManager m_moneyManager;
        [Dependency]
        private BoostersManager m_boostersManager;
        [Dependency]
        private Inventory m_inventory;

        private BoosterMetaMivatro m_linkedBooster;
        private IBoostersChoiceParentPanel m_parent;
        /// <summary>
        /// Last state passed to SetState; UpdateState reads it to decide whether the gold cost text
        /// is needed.
        /// </summary>
        private BoosterItemState m_state;
        private CanvasGroup m_activeCanvasGroup;
        private CanvasGroup m_freeCanvasGroup;
        /// <summary>
        /// Set by the install handlers and read by Cancel; only the most recent install on this
        /// card is remembered.
        /// </summary>
        private BoosterType m_BoosterType;

        /// <summary>
        /// Injection must happen here so UpdateState and the handlers find the managers; the two
        /// canvas groups cached here are later dimmed by SetState.
        /// </summary>
        private void Awake()
        {
            DependencyInjector.MakeDependenciesInjected(this);
            m_activeCanvasGroup = notInstalledState.GetComponent<CanvasGroup>();
            m_freeCanvasGroup = notInstalledFreeState.GetComponent<CanvasGroup>();
        }

        public void LinkToBooster(BoosterMetaMivatro boosterMeta, IBoostersChoiceParentPanel parent)
        {
            if (boosterMeta == null || parent == null)
            {
                Debug.LogError("Null booster!");
            }

            gameObject.SetActive(true);
            m_parent = parent;
            m_linkedBooster = boosterMeta;

            image.SetBoosterImage(m_linkedBooster.type);
            UIUtils.SetText(title, boosterMeta.GetName(), true);
            string desc = boosterMeta.GetDescription();
            UIUtils.SetText(description, desc, true);

            UpdateState();
        }

        /// <summary>
        /// Does nothing until LinkToBooster has set the parent and booster and injection has
        /// supplied the boosters manager. Example: the booster is not selected, no meta of its type
        /// is selected, the parent has 0 VIP boosters left and inventory holds 2, so the free count
        /// shows 2 and the state is ActiveFree.
        /// </summary>
        public void UpdateState()
        {
            if (m_parent == null || m_linkedBooster == null || m_boostersManager == null)
            {
                return;
            }

            if (m_boostersManager.IsBoosterPresentAsCurrent(m_linkedBooster))
            {
                SetState(BoosterItemState.Installed);
            }
            else
            {
                // Checked by type rather than by meta, so a different booster of the same type
                // being selected makes this card inactive.
                bool isInstalled = m_boostersManager.IsBoosterPresentAsCurrent(m_linkedBooster.type);
                int freeBoostersCount = GetFreeVIPBoostersCount() + GetFreeInventoryBoosters();

                if (freeBoostersCount > 0)
                {
                    UIUtils.SetText(freeCountText, freeBoostersCount.ToString(), true);
                    SetState(isInstalled ? BoosterItemState.InactiveFree : BoosterItemState.ActiveFree);
                }
                else
                {
                    SetState(isInstalled ? BoosterItemState.Inactive : BoosterItemState.Active);
                }
            }

            // Only the paid states show the price; free and installed states leave the cost text
            // untouched.
            if (m_state == BoosterItemState.Active || m_state == BoosterItemState.Inactive)
            {
                UIUtils.SetText(сostText, m_linkedBooster.goldCost.FormatCash(), true);
            }
        }

        private int GetFreeVIPBoostersCount()
        {
            return m_parent.GetFreeVIPBoosters();
        }

        private int GetFreeInventoryBoosters()
        {
            InventoryItemBooster booster = m_inventory.GetBooster(m_linkedBooster.type);
            return booster != null ? booster.count : 0;
        }

        /// <summary>
        /// Both not-installed roots are hidden first, so after the call at most one of the three
        /// state objects is shown. Inactive states keep their group visible but dimmed to
        /// inactiveAlpha and not interactable.
        /// </summary>
        private void SetState(BoosterItemState newState)
        {
            m_state = newState;

            notInstalledState.SetActive(false);
            notInstalledFreeState.SetActive(false);

            bool isBoosterInstalled = m_state == BoosterItemState.Installed;
            installedState.SetActive(isBoosterInstalled);

            if (!isBoosterInstalled)
            {
                bool isFreeState = m_state == BoosterItemState.ActiveFree || m_state == BoosterItemState.InactiveFree;
                notInstalledState.SetActive(!isFreeState);
                notInstalledFreeState.SetActive(isFreeState);

                if (isFreeState)
                {
                    bool isActive = m_state == BoosterItemState.ActiveFree;
                    m_freeCanvasGroup.alpha = isActive ? 1 : inactiveAlpha;
                    m_freeCanvasGroup.interactable = isActive;
                }
                else
                {
                    bool isActive = m_state == BoosterItemState.Active;
                    m_activeCanvasGroup.alpha = isActive ? 1 : inactiveAlpha;
                    m_activeCanvasGroup.interactable = isActive;
                }
            }
        }

        /// <summary>
        /// Acts only when this exact booster is selected. The refund follows m_BoosterType: one
        /// copy goes back to inventory, one VIP slot goes back to the parent, or the gold cost goes
        /// back to the money manager. The booster is then deselected through the parent, which
        /// refreshes every card.
        /// </summary>
        public void Cancel()
        {
            if (m_boostersManager.IsBoosterPresentAsCurrent(m_linkedBooster))
            {
                switch (m_BoosterType)
                {
                    case BoosterType.FreeInventory:
                        m_inventory.AddBooster(m_linkedBooster.type, 1);
                        break;
                    case BoosterType.FreeVIP:
                        m_parent.RemoveUsedVIPBooster(m_linkedBooster);
                        break;
                    case BoosterType.GoldCost:
                        m_moneyManager.AddGold(m_linkedBooster.goldCost);
                        break;
                    default:
                        Debug.LogError("Unhandled booster type: " + m_BoosterType);
                        break;
                }
                
                m_parent.SetBoosterSelected(m_linkedBooster, false);
            }
        }

        /// <summary>
        /// When SubGold succeeds, the booster is selected as a gold purchase. Otherwise a modal
        /// asks whether to open the shop. Its confirm action opens the hard-currency store with the
        /// booster-buying reason, using the parent's context owner.
        /// </summary>
        public void OnInstallBooster()
        {
            if (m_parent == null || m_linkedBooster == null || m_moneyManager == null)
            {
                Debug.LogError("Null install booster!");
                return;
            }

            if (m_moneyManager.SubGold(m_linkedBooster.goldCost))
            {
                m_BoosterType = BoosterType.GoldCost;
                m_parent.SetBoosterSelected(m_linkedBooster, true);
            }
            else
            {
                ContextOwner owner = m_parent.GetContextOwner();
                UIModalWindowContext.Show(owner,
                        string.Empty,
                        "#ui_ask_open_shop_for_gold",
                        "#ui_yes",
                        "#ui_no",
                        () => { UIShopContext.Show(owner, StoreItemType.Hard, UIShopContext.ShopEnteredReasonType.BoosterBuying);});
            }
        }

        /// <summary>
        /// The VIP allowance is tried before the inventory, so inventory copies are kept while VIP
        /// slots remain; if neither succeeds, nothing is selected.
        /// </summary>
        public void OnInstallBoosterForFree()
        {
            m_BoosterType = BoosterType.None;

            if (m_parent.TryUseVIPBooster(m_linkedBooster))
            {
                m_BoosterType = BoosterType.FreeVIP;
            }
            else if (m_inventory.SpendBooster(m_linkedBooster.type, 1))
            {
                m_BoosterType = BoosterType.FreeInventory;
            }

            if (m_BoosterType != BoosterType.None)
            {
                m_parent.SetBoosterSelected(m_linkedBooster, true);
            }
        }

        /// <summary>
        /// Uninstalling goes through the same refund and deselect path as Cancel.
        /// </summary>
        public void OnUninstallBooster()
        {
            Cancel();
        }
    }
}
