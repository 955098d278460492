/*
 * Shows a lock overlay on the current garage car when it is unavailable. The overlay names the
 * chapter or player level the car needs and, if a cost panel is set, shows the price coloured by
 * whether the player can afford it. Awake resolves the model, money and player managers.
 * OnActivate subscribes to player level and current-car changes and redraws, and OnDeactivate
 * unsubscribes. Both events lead to the same UpdatePanel.
 */
using UnityEngine;
using DB;
using DB.Meta;
using TMPro;

using DynamicModels;
using UnityEngine.Assertions;

public class UIGarageCarLockPanelContext : BaseContext
{
    /* Поля и методы */

    public GameObject lockView;
    public TextMeshProUGUI lockText;
    public UICost costPanel;

    private BaseModel m_baseModel;
    private CarSelection m_carSelection;
    private MoneyManager m_moneyManager;
    private PlayerManager m_playerManager;

    public override void OnActivate()
    {
        base.OnActivate();

        // Relies on Awake having already resolved m_playerManager.
        m_playerManager.PlayerLevelChangedEvent += OnPlayerLevelChanged;

        m_carSelection = DynamicModelManager.Get<CarSelection>();
        m_carSelection.CurrentCarChangedEvent += OnCurrentCarChanged;

        UpdatePanel();
    }

    public override void OnDeactivate()
    {
        // The null checks let this run even when OnActivate never assigned the selection.
        if (m_carSelection != null)
        {
            m_carSelection.CurrentCarChangedEvent -= OnCurrentCarChanged;
        }

        if (m_playerManager != null)
        {
            m_playerManager.PlayerLevelChangedEvent -= OnPlayerLevelChanged;
        }

        base.OnDeactivate();
    }

    private void Awake()
    {
        m_baseModel = DI.DependencyInjector.Resolve<BaseModel>();
        m_moneyManager = DI.DependencyInjector.Resolve<MoneyManager>();
        m_playerManager = DI.DependencyInjector.Resolve<PlayerManager>();
    }

    private void OnCurrentCarChanged(int? carId)
    {
        UpdatePanel();
    }

    private void OnPlayerLevelChanged(int level)
    {
        UpdatePanel();
    }

    private void UpdatePanel()
    {
        bool isAvailable = m_carSelection.IsCurrentCarAvailable();

        // The overlay follows availability; texts and cost are updated only when the car is
        // locked.
        lockView.SetActive(!isAvailable);

        // A lock with no current car shows the overlay but keeps the earlier text.
        if (!isAvailable && m_carSelection.hasCurrentCar)
        {
            PlayerCarMetaMivatro carMeta = m_carSelection.GetCurrentCarMeta();

            if (carMeta.IsStageRestricted())
            {
                StageMetaMivatro stageMeta = m_baseModel.GetById<StageMetaMivatro>(carMeta.stageId);
                // raceChainId counts from zero while the displayed chapter counts from one, so id
                // 2 is shown as chapter 3.
                int num = stageMeta.raceChainId + 1;

                lockText.text = string.Format(LocDB.Get("#ui_gChapterRequired"), num).ToUpperInvariant();
            }
            else
            {
                int level = carMeta.level;
                lockText.text = string.Format(LocDB.Get("#ui_gLevelRequired"), level).ToUpperInvariant();
            }

            if (costPanel != null)
            {
                bool isHardCashOnly = carMeta.IsHardCashOnly();
                int cost = carMeta.GetHardOrSoftCost();

                // Compared against the balance in the car's own currency. A 500-gold car with 300
                // gold owned shows the not-affordable colour.
                long current = isHardCashOnly ? m_moneyManager.totalGold : m_moneyManager.totalMoney;
                bool hasEnough = cost <= current;

                costPanel.Set(isHardCashOnly ? CostType.Hard : CostType.Soft, cost);
                costPanel.UseAvailabilityColors(hasEnough);
            }
        }
    }
}
