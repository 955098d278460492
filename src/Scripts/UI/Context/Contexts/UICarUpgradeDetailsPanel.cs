/*
 * Horizontal list of level cards for one upgrade category of the current car, scrolled to the
 * level the player should look at next. LinkToUpgrade fills pooled cards, picks the target index
 * and tween-scrolls to it. Activation subscribes to install and spec events and links the last
 * category again; deactivation unsubscribes and releases all cards. Installs for the same car and
 * category move the target forward, and spec events are passed on to the info panel.
 */
using DB.Meta;
using DynamicModels;
using DynamicModels.Details;
using GlobalEventSystem;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;
using Utils.CustomEvents;
using Utils.UI;
using DG.Tweening;

public class UICarUpgradeDetailsPanel : BaseContext
{
    public float scrollSpeedOfOne = 0.2f;
    
    public Transform сardsScrollViewContent;
    public ScrollRect upgradeScrollRect;
    public UpgradeModuleCardTemplate itemUpgradeModuleCard;
    public LocalizedTextMeshPro categoryLocText;
	public CarInfoSetter carName;
    
    [Header("Specs panel")]
    public UpgradeInfoPanel upgradeInfoPanel;

    private Vector3 m_vecToPos;

    private TemplatePool<UpgradeModuleCardTemplate> m_itemsPool;

    private CarSelection m_carSelection;
    private UpgradeService m_upgradeService;
    
    /// <summary>
    /// Zero-based index of the card to scroll to.
    /// </summary>
    private int m_elementToID = -1;
    private int m_upgradesCount = -1;
    private UpgradeName m_currentUpgradeName;
    private Tweener m_scrollTweener;

    public override BackButtonDisplayMode backButtonDisplayMode { get { return BackButtonDisplayMode.Show; } }
    public override bool shouldPauseMainRender { get { return true; } }

    public override void Preload()
    {
        base.Preload();
        // Six cards are created ahead of time.
        m_itemsPool.Reserve(6);
    }

    private void Awake()
    {
        m_itemsPool = new TemplatePool<UpgradeModuleCardTemplate>(itemUpgradeModuleCard);
        m_upgradeService = DI.DependencyInjector.Resolve<UpgradeService>();
    }

    public void LinkToUpgrade(UpgradeName upgradeType)
    {
        m_itemsPool.DisableAllAndMarkAsReusable();

        // m_carSelection is assigned only in OnActivate, so this needs the panel to have been
        // activated before.
        int carId = m_carSelection.currentCarId.Value;

        m_upgradesCount = m_upgradeService.GetUpgradesCount(upgradeType);

        bool alreadySelected = false;

        bool wasInstalled = false;

        m_elementToID = 0;

        // Levels are 1-based and cards are added in level order; the target is the first level not
        // installed, e.g. levels 1 and 2 installed and 3 not gives index 2.
        for (int i = 1; i <= m_upgradesCount; i++)
        {
            UpgradeModuleCardTemplate item = m_itemsPool.Get();

            item.name = itemUpgradeModuleCard.name;

            item.transform.SetParent(сardsScrollViewContent, false);

            item.Init(carId, upgradeType, i, owner);

            wasInstalled = m_upgradeService.IsUpgradeInstalled(carId, upgradeType, i);

            if (!wasInstalled)
            {
                if (!alreadySelected)
                {
                    m_elementToID = i - 1;
                    alreadySelected = true;
                }
            }
        }

        // wasInstalled only holds the last level's state; when every level is installed the target
        // becomes the last installed level, e.g. five installed gives index 4. With zero levels no
        // card is made and the index stays 0.
        if (m_elementToID == 0 && wasInstalled)
        {
            m_elementToID = m_upgradeService.GetLastInstalledUpgrade<IUpgrade>(carId, upgradeType).upgradeLevelInterfaceGetter - 1;
        }

        m_currentUpgradeName = upgradeType;

        ScrollTo(m_elementToID, true);

        if (categoryLocText != null)
        {
            categoryLocText.SetTag(upgradeType.GetUpgradeNameTag());
        }

        carName.UpdateState();
    }

    public override void OnActivate()
    {
        base.OnActivate();
        m_upgradeService.UpgradeInstalledEvent += OnUpgradeInstalled;

        GlobalEventSystem<CarSpecsChangedEvent>.EventHappened += OnCarSpecsChanged;
        GlobalEventSystem<CarSpecsFullChangedEvent>.EventHappened += OnCarSpecsFullChanged;

        m_carSelection = m_carSelection ?? DynamicModelManager.Get<CarSelection>();

        // Links again only when a category was set earlier, so reopening rebuilds the same
        // category's cards.
        if (m_currentUpgradeName != UpgradeName.None)
            LinkToUpgrade(m_currentUpgradeName);
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();

        m_upgradeService.UpgradeInstalledEvent -= OnUpgradeInstalled;

        GlobalEventSystem<CarSpecsChangedEvent>.EventHappened -= OnCarSpecsChanged;
        GlobalEventSystem<CarSpecsFullChangedEvent>.EventHappened -= OnCarSpecsFullChanged;

        m_itemsPool.ReleaseAll();
    }

    private void OnUpgradeInstalled(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        if (carId != m_carSelection.currentCarId.Value || upgradeName != m_currentUpgradeName)
            return;

        int maxUpgradeLevel = m_upgradeService.GetMaxUpgradeLevel(carId, upgradeName);
        
        // After installing level L, index L points at the card for level L+1; at or above the
        // maximum it stays on the last card, e.g. max 5: install 3 gives 3, install 5 gives 4.
        m_elementToID = upgradeLevel >= maxUpgradeLevel ? maxUpgradeLevel - 1 : upgradeLevel;

        ScrollTo(m_elementToID);
    }

    private void ScrollTo(int index, bool reset = false)
    {
        // A reset jumps to the start first, and any running tween is killed so two scrolls never
        // run at once.
        if (reset)
            upgradeScrollRect.horizontalNormalizedPosition = 0;

        if(m_scrollTweener != null)
            m_scrollTweener.Kill();

        // Duration grows with the index: with 0.2 per step, index 3 takes 0.8 s; a reset to index
        // 0 is instant.
        float duration = reset && index == 0 ? 0 : scrollSpeedOfOne * (index + 1);
        
        m_scrollTweener = upgradeScrollRect.ScrollTo(index, duration, 1.1f);
    }

    void OnCarSpecsChanged(CarSpecsChangedEvent e)
    {
        if (upgradeInfoPanel != null)
            upgradeInfoPanel.Set(e.upgrade, e.specs, e.isMax);        
    }
    
    void OnCarSpecsFullChanged(CarSpecsFullChangedEvent e)
    {
        if (upgradeInfoPanel != null)
            upgradeInfoPanel.UpdateSpecs(e.specs);
    }    
}
