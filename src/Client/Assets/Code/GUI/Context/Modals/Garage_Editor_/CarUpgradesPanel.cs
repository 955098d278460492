/*
 * Lists a car's upgrades as pooled CarUpgradeItem rows, with processed ones ahead of those still
 * in process and each group under its own header. Link subscribes to UpgradeService events, hides
 * the headers and builds the rows. A processed event for a shown row refreshes that row and
 * re-sorts the list. Each timer tick is forwarded to the rows still in process and also refreshes
 * the VIP bonus label.
 */
using System.Collections.Generic;
using UnityEngine;
using Services;
using TMPro;
using DB.Meta;

public class CarUpgradesPanel : MonoBehaviour
{
    private ContextOwner m_contextOwner;
    private UpgradeService m_carUpgradeService;

    public Transform container;
    public TextMeshProUGUI vipBonusText;
    private List<CarUpgradeItem> m_items = new List<CarUpgradeItem>();

    [Header("Headers")]
    public GameObject inProcessHeader;
    public GameObject processedHeader;

    private void OnDisable()
    {
        if (m_carUpgradeService != null)
        {
            m_carUpgradeService.UpgradeProcessedEvent -= OnUpgradeStateChanged;
            m_carUpgradeService.UpgradeTimerChangeEvent -= OnUpgradeTimerChanged;
        }
    }

    /// <summary>
    /// The handlers added here are removed in OnDisable.
    /// </summary>
    public void Link(ContextOwner contextOwner, List<CarServiceUpgradeInfo> upgradesInfo)
    {
        m_carUpgradeService = m_carUpgradeService ?? DI.DependencyInjector.Resolve<UpgradeService>();
        m_carUpgradeService.UpgradeProcessedEvent += OnUpgradeStateChanged;
        m_carUpgradeService.UpgradeTimerChangeEvent += OnUpgradeTimerChanged;
        m_contextOwner = contextOwner;
        Init();
        Clear();
        CreateUpgradeItems(upgradesInfo);
    }

    private void Init()
    {
        container = container ?? transform;
    }

    private void Clear()
    {
        UIUtils.SetActive(processedHeader, false);
        UIUtils.SetActive(inProcessHeader, false);
    }

    private void CreateUpgradeItems(List<CarServiceUpgradeInfo> upgradesInfo)
    {
        if (upgradesInfo == null || upgradesInfo.Count == 0) { return; }

        List<CarServiceUpgradeInfo> processedUpgradesInfo = upgradesInfo.FindAll((target) =>
        {return target.upgradeState == CarUpgradeState.Processed; });

        List<CarServiceUpgradeInfo> inProcessUpgradesInfo = upgradesInfo.FindAll((target) =>
        {return target.upgradeState == CarUpgradeState.InProcess; });
        // Processed entries go first and in-process ones after them; entries in any other state
        // get no row.
        processedUpgradesInfo.AddRange(inProcessUpgradesInfo);
        AddUpgradeItems(processedUpgradesInfo);

        Sort();
    }

    private void Sort()
    {
        // Both headers are hidden first and shown again only if some row is in that state.
        bool isPocessedSortedPrepared = false;
        bool isInProcessSortedPrepared = false;
        UIUtils.SetActive(processedHeader, false);
        UIUtils.SetActive(inProcessHeader, false);
        foreach (var item in m_items)
        {
            if (!isPocessedSortedPrepared && item.state == CarUpgradeState.Processed)
            {
                isPocessedSortedPrepared = true;
                if (processedHeader != null)
                {
                    processedHeader.SetActive(true);
                    processedHeader.transform.SetAsFirstSibling();
                }
            }

            if (item.state == CarUpgradeState.InProcess)
            {
                if (!isInProcessSortedPrepared)
                {
                    isInProcessSortedPrepared = true;
                    if (inProcessHeader != null)
                    {
                        inProcessHeader.SetActive(true);
                        // The in-process header is moved to the end before the first in-process
                        // row, and each in-process row is then moved to the end after it. Rows P1,
                        // I1, P2, I2 therefore end up as processed header, P1, P2, in-process
                        // header, I1, I2 among their siblings.
                        inProcessHeader.transform.SetAsLastSibling();
                    }
                }
                item.transform.SetAsLastSibling();
            }
        }

        UpgradeButton.UpdateVIPBonusText(vipBonusText);
    }

    private void AddUpgradeItems(List<CarServiceUpgradeInfo> upgradesInfo)
    {
        if (upgradesInfo == null || upgradesInfo.Count == 0) { return; }

        // Rows are linked by index, so m_items must hold at least upgradesInfo.Count items after
        // this allocation.
        GOPool.Allocate(gameObject, ref m_items, upgradesInfo.Count, null, (item) => { item.gameObject.SetActive(false); });

        for (int i = 0; i < upgradesInfo.Count; i++)
        {
            var info = upgradesInfo[i];
            m_items[i].Link(m_contextOwner, info.carId, info.upgradeName, info.upgradeLevel);
        }
    }

    private void OnUpgradeStateChanged(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        // Only a row that matches car, upgrade name and level reacts; events for other upgrades
        // are ignored.
        CarUpgradeItem item = m_items.Find((target) => { return target.Compare(carId, upgradeName, upgradeLevel); });
        if (item != null)
        {
            item.UpdateState();
            Sort();
        }
    }

    private void OnUpgradeTimerChanged(float deltaTime = 0)
    {
        foreach (var item in m_items)
        {
            if (item != null && item.state == CarUpgradeState.InProcess)
            {
                item.OnUpgradeTimerChanged(deltaTime);
            }
        }

        UpgradeButton.UpdateVIPBonusText(vipBonusText);
    }
}
