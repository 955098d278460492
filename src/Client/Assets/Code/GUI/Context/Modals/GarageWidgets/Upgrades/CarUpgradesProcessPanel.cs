/*
 * Shows a status badge for the car set by Link, or for one upgrade kind when a name other than
 * None is passed. The badge has a countdown for the nearest upgrade still in process and a count
 * of processed upgrades. UpgradeService events and language changes all lead into UpdateState,
 * which queries the service again and toggles the two containers. The timer handler is subscribed
 * inside UpdateState only while an upgrade is in process, and it is removed on each call and in
 * OnDisable. A click opens the last processed upgrade's install screen, or the service screen if
 * there is none.
 */
using DB.Meta;
using Services;
using TMPro;
using UnityEngine;

public class CarUpgradesProcessPanel : MonoBehaviour, IGarageNotifier
{
    public bool usePriority = false;

    [Header("In Process")]
    public TextMeshProUGUI timerText;
    public GameObject inProcessContainer;
    public string inProcessPrefixTag = "#ui_upgrades_process";

    [Header("Processed")]
    public TextMeshProUGUI countText;
    public GameObject processedContainer;
    public string processedPrefixTag = "#ui_upgrades_processed";

    private UpgradeService m_upgradeService;
    private CarServiceUpgradeInfo m_upgradeInfo;

    private string m_inProcessPrefixTag;
    private string m_processedPrefixTag;

    /// <summary>
    /// Stays -1 until Link is called; UpdateState passes it to the service unchanged.
    /// </summary>
    private int m_carId = -1;
    private UpgradeName m_upgradeName = UpgradeName.None;

    private void Awake()
    {
        m_upgradeService = DI.DependencyInjector.Resolve<UpgradeService>();
    }

    private void Start()
    {
        UpdateState();
    }

    private void OnEnable()
    {
        m_upgradeService.UpgradeStartedEvent += OnUpgradeStateChanged;
        m_upgradeService.UpgradeProcessedEvent += OnUpgradeStateChanged;
        m_upgradeService.UpgradeInstalledEvent += OnUpgradeStateChanged;

        LocDB.Instance().OnLanguageChanged += OnLanguageChanged;

        // Prefixes are rebuilt before UpdateState because both the timer text and the count text
        // are composed with them.
        UpdatePrefix();
        UpdateState();
    }

    private void OnDisable()
    {
        m_upgradeService.UpgradeStartedEvent -= OnUpgradeStateChanged;
        m_upgradeService.UpgradeProcessedEvent -= OnUpgradeStateChanged;
        m_upgradeService.UpgradeInstalledEvent -= OnUpgradeStateChanged;
        m_upgradeService.UpgradeTimerChangeEvent -= OnUpgradeTimerChanged;

        LocDB.Instance().OnLanguageChanged -= OnLanguageChanged;
    }

    public void SetUpdateStateMode(GarageNotifierUpdateStateMode mode)
    {
    }

    public void Hide()
    {
        UIUtils.SetActive(inProcessContainer, false);
        UIUtils.SetActive(processedContainer, false);
    }

    public void Link(int carId, UpgradeName upgradeName = UpgradeName.None)
    {
        m_carId = carId;
        m_upgradeName = upgradeName;

        UpdateState();
    }

    public void OnClick()
    {
        CarServiceUpgradeInfo completeUpgrade = m_upgradeService.GetLastTimedUpgrade(CarUpgradeState.Processed, m_carId);

        if (completeUpgrade != null)
        {
            States.State<GarageGUIState>().GoToUpgradeImmediately(m_carId, completeUpgrade.upgradeName);
        }
        else
        {
            States.State<GarageGUIState>().GoToServiceImmediately();
        }
    }

    private void UpdatePrefix()
    {
        m_inProcessPrefixTag = GetPrefix(inProcessPrefixTag);
        m_processedPrefixTag = GetPrefix(processedPrefixTag);
    }

    private void OnLanguageChanged()
    {
        UpdatePrefix();
        UpdateState();
    }

    public bool UpdateState()
    {
        // UpdateState is public, so it may run before Awake has resolved the service, for example
        // on an object that is still inactive.
        m_upgradeService = m_upgradeService ?? DI.DependencyInjector.Resolve<UpgradeService>();

        m_upgradeInfo = m_upgradeService.GetNearestUpgradeInProcess(m_carId, m_upgradeName);

        bool isInProcess = m_upgradeInfo != null;
        SetActive(inProcessContainer, isInProcess);
        if (timerText != null)
        {
            // Removed first on every call so that repeated updates never add the handler twice.
            m_upgradeService.UpgradeTimerChangeEvent -= OnUpgradeTimerChanged;
            if (isInProcess)
            {
                if (timerText != null)
                {
                    m_upgradeService.UpgradeTimerChangeEvent += OnUpgradeTimerChanged;
                    // Called once right away so the countdown appears without waiting for the next
                    // timer event.
                    OnUpgradeTimerChanged(0);
                }
            }
            else
            {
                SetTimerText(string.Empty);
            }
        }
        
        bool hasCountPanel = countText != null || processedContainer != null;
        if (hasCountPanel)
        {
            int processedUpgradesCount = m_upgradeService.GetCarUpgradesCount(CarUpgradeState.Processed, m_carId, m_upgradeName);
            bool hasWork = processedUpgradesCount > 0;
            // Zero processed upgrades clears the text instead of showing "0".
            SetCountText(hasWork ? UIUtils.IntToStringAvoidAlloc(processedUpgradesCount) : string.Empty);

            SetActive(processedContainer, hasWork);
            // With usePriority set, processed work hides the in-process container so that only one
            // badge shows. The return value then tells whether anything is visible.
            if (usePriority)
            {
                if (hasWork)
                {
                    SetActive(inProcessContainer, false);
                }
                else
                {
                    return isInProcess;
                }
            }

            return hasWork;
        }
        
        // Without a count panel, only the in-process state decides the result.
        SetActive(processedContainer, false);
       
        return isInProcess;
    }

    private void OnUpgradeStateChanged(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        UpdateState();
    }

    private void OnUpgradeTimerChanged(float deltaTime = 0)
    {
        if (m_upgradeInfo != null)
        {
            SetTimerText(UpgradeService.GetEstimateTime(m_upgradeInfo));
        }
    }

    private void SetTimerText(float timeSeconds)
    {
        UIUtils.SetTimerText(timerText, timeSeconds, true, m_inProcessPrefixTag);
    }

    private void SetTimerText(string value)
    {
        UIUtils.SetText(timerText, value);
    }

    private void SetCountText(string value)
    {
        // The prefix is added only to non-empty text, so a cleared count stays blank.
        value = value.IsNullOrEmtpy() ? value : m_processedPrefixTag + value;
        UIUtils.SetText(countText, value);
    }

    private static void SetActive(GameObject target, bool value)
    {
        UIUtils.SetActive(target, value);
    }

    private static string GetPrefix(string prefixTag)
    {
        // A tag whose localized text is "Ready" gives "Ready: ", and an empty tag gives no prefix.
        return prefixTag.IsNullOrEmtpy() ? string.Empty : string.Format("{0}: ", LocDB.Get(prefixTag));
    }
}
