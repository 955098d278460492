/*
 * List of upgrade categories for the current car, rebuilt from pooled items on each activation.
 * Only categories that have at least one upgrade get an item; the first one is selected and a
 * showing event is raised. Choosing a category removes the navigator, pushes the details panel
 * linked to that category and raises a category-changed event. Deactivation detaches handlers,
 * releases the items and raises a hiding event, and stack changes send this panel back when it
 * ends up on top.
 */
using System.Collections.Generic;
using DB.Meta;
using DynamicModels;
using UnityEngine;
using UnityEngine.UI;
using Utils.CustomEvents;
using Utils.UI;
using GlobalEventSystem;

public class UICarUpgradeTypeListPanel : BaseContext
{
    public ToggleGroup upgradeTypeListToggle;
    public Transform typesScrollViewContent;
    public UpgradeTypeListItemTemplate itemUpgradeType;

    private Utils.UI.TemplatePool<UpgradeTypeListItemTemplate> m_itemsPool;
    private List<UpgradeTypeListItemTemplate> m_upgradeTypesInUse;
    private CarSelection m_carSelection;
    private UpgradeService m_upgradeService;
    UpgradeName m_upgradeType;
    
    public override BackButtonDisplayMode backButtonDisplayMode { get { return BackButtonDisplayMode.Show; } }
    
    void Awake()
    {
        m_itemsPool = new Utils.UI.TemplatePool<UpgradeTypeListItemTemplate>(itemUpgradeType);
        m_upgradeTypesInUse = new List<UpgradeTypeListItemTemplate>();
        m_carSelection = DynamicModelManager.Get<CarSelection>();
        m_upgradeService = DI.DependencyInjector.Resolve<UpgradeService>();
    }

    public override void Preload()
    {
        base.Preload();
        // Reserves one item per available category, the most a fill can use, since empty
        // categories are skipped.
        int count = UpgradeMetaMivatro.currentlyAvailableUpgrades.Length;
        m_itemsPool.Reserve(count);
    }

    public void Select(int index)
    {
        upgradeTypeListToggle.SetOn(index);
    }

    private void FillUpgradeTypeList()
    {
        m_itemsPool.DisableAllAndMarkAsReusable();
        m_upgradeTypesInUse.Clear();

        int carId = m_carSelection.currentCarId.Value;

        foreach (UpgradeName upgrade in UpgradeMetaMivatro.currentlyAvailableUpgrades)
        {
            // Categories without any upgrade get no item.
            if (m_upgradeService.GetUpgradesCount(upgrade) <= 0)
                continue;

            UpgradeTypeListItemTemplate item = m_itemsPool.Get();

            item.Release();
            item.gameObject.SetActive(true);

            item.LinkToUpgradeType(upgrade, m_upgradeService, carId);

            item.transform.SetParent(typesScrollViewContent, false);

            // Added on each fill and removed for every in-use item in OnDeactivate, so each item
            // has one handler per activation.
            item.SelectedEvent += OnUpgradeTypeSelectionChangeEvent;

            m_upgradeTypesInUse.Add(item);
        }

        // With switch-off disabled one toggle always stays on, starting with the first item.
        upgradeTypeListToggle.allowSwitchOff = false;
        Select(0);
        
        GlobalEventSystem<ShowingCarUpgradesEvent>.Raise(new ShowingCarUpgradesEvent() { carId = carId});
    }

    private void OnUpgradeTypeSelectionChangeEvent(UpgradeName type)
    {
        m_upgradeType = type;
        owner.UnsafeRemove<UINavigatorContext>();
        owner.Push<UICarUpgradeDetailsPanel>().LinkToUpgrade(type);
        GlobalEventSystem<UpgradeCategoryChangedEvent>.Raise(new UpgradeCategoryChangedEvent() { upgradeName = type});
    }

    public override void OnActivate()
    {
        base.OnActivate();
        owner.ShownStackChangedEvent += ShownStackChanged;           
        FillUpgradeTypeList();
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
        owner.ShownStackChangedEvent -= ShownStackChanged;
            
        for (int i = 0; i < m_upgradeTypesInUse.Count; i++)
        {
            m_upgradeTypesInUse[i].SelectedEvent -= OnUpgradeTypeSelectionChangeEvent;
            m_upgradeTypesInUse[i].Release();
        }

        m_upgradeTypesInUse.Clear();
        m_itemsPool.DisableAllAndMarkAsReusable();

        GlobalEventSystem<HidingCarUpgradesEvent>.Raise(new HidingCarUpgradesEvent());
    }
    
    public void UpdateSelectedUpgrade()
    {
        // Reopens the details for the last chosen category; before any choice m_upgradeType holds
        // its default value.
        OnUpgradeTypeSelectionChangeEvent(m_upgradeType);
    }
    
    void ShownStackChanged()
    {
        // Whenever the shown stack changes and this panel is on top, it goes back, so it is not
        // left showing without a details panel above it.
        if (owner.GetTopContextItem() is UICarUpgradeTypeListPanel)
            Back();
    }    

    public void OnBackToGarageButton()
    {
        Back();
        Back();
    }
}
