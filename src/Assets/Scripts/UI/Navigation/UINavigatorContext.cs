/*
 * Shows where an inventory item can be obtained: its card, name and description, then one pooled
 * source card per stage drop and per container, or a not-found panel when both lists are empty.
 * When the linked info is CarPartsNavigationInfo, it also shows a parts panel with the owned and
 * required counts, a buy button once progress is more than half, and the price. While the object
 * is enabled it listens for collected upgrades and rebuilds itself when the car id and upgrade
 * type match. m_onUpdateAction runs on disable and after a successful purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleUI;
using UnityEngine.UI;
using TMPro;
using DB.Meta;
using UI.Context;

public class UINavigatorContext : BaseContext {
    /// <summary>
    /// Filled by MakeDependenciesInjected in Awake, which Unity runs before OnEnable subscribes to
    /// this service.
    /// </summary>
    [DI.Dependency]
    private UpgradeService m_carUpgradeService;

    [SerializeField]
    InventoryItemCard inventoryItemCard;

    [SerializeField]
    private TextBadge m_captionBadge;
    [SerializeField]
    private TextBadge m_descriptionBadge;
    [SerializeField]
    private TextBadge m_countBadge;

    [Header("Missing Parts")]
    [SerializeField]
    private GameObject m_buyPartsPanel;
    [SerializeField]
    private GameObject m_buyPartsButton;
    [SerializeField]
    private TextMeshProUGUI m_buyPartsPriceText;

    [Header("Sources")]
    public GameObject notFoundPanel;

    public ScrollRect scrollRect;
    public Transform sourceContainer;
    public NavigationSourceCardTemplate sourceCardTemplate;

    /// <summary>
    /// Pooled source cards, indexed with stages first and containers after them.
    /// </summary>
    private List<NavigationSourceCardTemplate> m_items = new List<NavigationSourceCardTemplate>();

    private NavigationInfo m_navigationInfo;
    private CarPartsNavigationInfo m_carPartsNavigationInfo;

    /// <summary>
    /// A value of 0 means the current info is not about car parts, and the parts panel is hidden.
    /// </summary>
    private int m_carId;
    private UpgradeName m_upgradeType;
    private int m_upgradeLevel;
    private InventoryItemCarPart m_carPart;

    private Action m_onUpdateAction;

    public override ContextPreferredOrder preferredDisplayOrder { get { return ContextPreferredOrder.Default; } }
    public override BackButtonDisplayMode backButtonDisplayMode { get { return BackButtonDisplayMode.Show; } }
    public override bool shouldPauseMainRender { get { return true; } }

    void Awake () {
        DI.DependencyInjector.MakeDependenciesInjected (this);
    }

    private void OnEnable()
    {
        m_carUpgradeService.UpgradeCollectedEvent += OnUpgradeStateChanged;

        // Rebuilds on re-enable only if Link has already supplied navigation info.
        if (m_navigationInfo != null)
        {
            UpdateState();
        }
    }

    private void OnDisable()
    {
        m_carUpgradeService.UpgradeCollectedEvent -= OnUpgradeStateChanged;
        // Notifies the caller on every disable, for example when this screen closes after a
        // purchase.
        m_onUpdateAction.Call();
    }

    private void OnUpgradeStateChanged(int carId, UpgradeName upgradeType, int upgradeLevel)
    {
        // Events for other cars or other upgrade types are ignored. The upgrade level is not
        // compared.
        if (m_carId != carId || m_upgradeType != upgradeType)
        {
            return;
        }

        UpdateState();
    }

    public void LinkWithBuyParts(NavigationInfo navigationInfo, Action onUpdateAction)
    {
        // Link clears m_onUpdateAction, so the callback must be assigned after it.
        Link(navigationInfo);
        m_onUpdateAction = onUpdateAction;
    }

    public void Link (NavigationInfo navigationInfo) {
        m_onUpdateAction = null;
        m_navigationInfo = navigationInfo;

        // A vertical normalized position of 1 is the top of the scroll view, so each new link
        // starts scrolled to the top.
        scrollRect.verticalNormalizedPosition = 1.0f;

        UpdateState();
    }

    private void UpdateState()
    {
        if (m_navigationInfo == null)
        {
            Debug.LogWarning("UINavigator -> UpdateState: navigationInfo is null!");
            return;
        }

        inventoryItemCard.Set(m_navigationInfo.inventoryItem);
        UIUtils.SetText(m_captionBadge, m_navigationInfo.inventoryItem.GetName(), false);
        UIUtils.SetText(m_descriptionBadge, m_navigationInfo.inventoryItem.GetDescription(), false);

        List<StageDropMetaMivatro> stagesNavigation = m_navigationInfo.GetStages();
        List<ContainerMetaMivatro> containersNavigation = m_navigationInfo.GetContainers();

        int stagesCount = stagesNavigation.Count;
        int containersCount = containersNavigation.Count;

        int totalSourcesCount = stagesCount + containersCount;
        GOPool.Allocate(gameObject, ref m_items, totalSourcesCount, null, (NavigationSourceCardTemplate item) =>
        {
            item.gameObject.SetActive(false);
        });

        // Stages fill indices 0 to stagesCount-1 and containers follow them. For example, 2 stages
        // and 3 containers use cards 0-1 for stages and 2-4 for containers.
        for (int i = 0; i < stagesCount; i++)
        {
            StageDropMetaMivatro stageDropMeta = stagesNavigation[i];
            NavigationSourceCardTemplate sourceCardTemplate = m_items[i];
			sourceCardTemplate.Link(stageDropMeta, owner);
		}
		for (int i = 0; i < containersCount; i++)
		{
			ContainerMetaMivatro containerMeta = containersNavigation[i];
			NavigationSourceCardTemplate sourceCardTemplate = m_items[i + stagesCount];
			sourceCardTemplate.Link(m_navigationInfo.inventoryItem.stringId, containerMeta, owner);
		}

		bool isEmtpy = stagesNavigation.IsNullOrEmtpy() && containersNavigation.IsNullOrEmtpy();
        notFoundPanel.SetActive(isEmtpy);

        // For any other kind of info, the car id and part are reset, which hides the parts panel.
        // The upgrade type and level keep their previous values.
        m_carPartsNavigationInfo = m_navigationInfo as CarPartsNavigationInfo;
        if (m_carPartsNavigationInfo != null)
        {
            m_carId = m_carPartsNavigationInfo.carId;
            m_upgradeType = m_carPartsNavigationInfo.upgradeType;
            m_upgradeLevel = m_carPartsNavigationInfo.upgradeLevel;
            m_carPart = m_carPartsNavigationInfo.carPartInventoryItem;
        }
        else
        {
            m_carId = 0;
            m_carPart = null;
        }

        UpdateCarPartsPanel();
    }

    private void UpdateCarPartsPanel()
    {
        bool isValid = m_carId > 0;
        UIUtils.SetActive(m_buyPartsPanel, isValid);

        if (isValid)
        {
            UIUtils.SetActive(m_buyPartsButton, false);

            if (m_carPart != null)
            {
                // Shown as owned/required, for example "3/5".
                int carPartsCount = m_carPart != null ? m_carPart.count : 0;
                int carPartsRequiredCount = CarDrawingsAndPartsUtils.GetCarPartsRequiredCount(m_carId, m_upgradeType, m_upgradeLevel);

                m_countBadge.Set(string.Format("{0}/{1}", carPartsCount, carPartsRequiredCount), true);

                CarPartsProgressType carPartsProgressType = CarDrawingsAndPartsUtils.GetCarPartsProgressType(m_carId, m_upgradeType, m_upgradeLevel);

                // The buy button appears only for the MoreThanHalf progress type. It was hidden
                // just above.
                if(carPartsProgressType == CarPartsProgressType.MoreThanHalf)
                {
                    UIUtils.SetActive(m_buyPartsButton, true);
                }

                // The price label is optional on the prefab.
                if(m_buyPartsPriceText != null)
                {
                    int price = CarDrawingsAndPartsUtils.GetBuyMissingCarPartsPrice(m_carId, m_upgradeType, m_upgradeLevel);
                    m_buyPartsPriceText.text = price.FormatCash();
                }
            }
        }
    }

    public void OnClose()
    {
        Back();
    }

    public void OnBuyPartsClick()
    {
        // Uses the car and upgrade stored by the last UpdateState. On success the parts panel is
        // refreshed and the caller is notified.
        CarDrawingsAndPartsUtils.TryBuyMissingCarParts(owner, m_carId, m_upgradeType, m_upgradeLevel, OnBuySuccessAction);
    }

    private void OnBuySuccessAction()
    {
        UpdateCarPartsPanel();
        m_onUpdateAction.Call();
    }
}
