/*
 * Shows the time until the next fuel unit is restored and the VIP fuel bonus text, and hides the
 * timer body when the tank is full. Services are resolved in Awake. OnEnable subscribes to fuel
 * and VIP events and draws the current state at once, and OnDisable unsubscribes. Each fuel update
 * also redraws the VIP bonus, because that text depends on the tank not being full.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DynamicModels;
using DI;
using DB.Meta;

public class FuelTimer : MonoBehaviour
{
	public TextMeshProUGUI timerText;
    public TextMeshProUGUI vipBonusText;
    public GameObject body;

    public bool hideIsFullTank = true;

	FuelService m_fuelService;
    VIPService m_vipService;
    
    void Awake()
    {
		m_fuelService = DependencyInjector.Resolve<FuelService>();
        m_vipService = DependencyInjector.Resolve<VIPService>();
    }

	void OnEnable()
	{
		// Fuel events are used only when the fuel service was resolved; the direct call draws the
		// current state without waiting for an event.
		if (m_fuelService != null)
		{
			m_fuelService.FuelStateUpdatedEvent += OnFuelStateUpdated;
			m_fuelService.RemainingTimeToRestoreNextFuelEvent += OnRemainingTimeToRestoreNextFuel;
			OnFuelStateUpdated(m_fuelService.currentFuel, m_fuelService.maxFuel);
		}

        m_vipService.VIPLevelChangedEvent += OnVIPChanged;
        ForceUpdateVIPBonus();
    }

    private void ForceUpdateVIPBonus()
    {
        var vip = VIPService.GetCurrentVIPLevelFromDB();
        // Passes the current level as both the new and the previous level, since the handler reads
        // only the current one.
        OnVIPChanged(vip, vip);
    }

    void OnDisable()
	{
		if (m_fuelService != null)
		{
            m_fuelService.FuelStateUpdatedEvent -= OnFuelStateUpdated;
            m_fuelService.RemainingTimeToRestoreNextFuelEvent -= OnRemainingTimeToRestoreNextFuel;
		}

        m_vipService.VIPLevelChangedEvent -= OnVIPChanged;
    }

    void OnFuelStateUpdated(int current, int max)
	{
        // The timer is refreshed only while fuel is refilling; when the tank is full the body is
        // hidden below instead.
        if (!m_fuelService.isFuelFull)
        {
            OnRemainingTimeToRestoreNextFuel(m_fuelService.remainingTimeToRestoreNextFuel);
        }

        SetVisible(!m_fuelService.isFuelFull);

        ForceUpdateVIPBonus();
    }

    private  void OnVIPChanged(VIPLevelsMetaMivatro curLevel, VIPLevelsMetaMivatro prevLevel)
    {
        // The bonus text shows only when there is a VIP level and the tank is not full; the
        // level's boost value is formatted into the localized "#vipBonusFuelInPlace" string.
        if (curLevel != null && !m_fuelService.isFuelFull)
        {
            UIUtils.SetActive(vipBonusText, true);
            UIUtils.SetText(vipBonusText, string.Format(LocDB.Get("#vipBonusFuelInPlace"), curLevel.fuelRestoreBoost), true);
        }
        else
        {
            UIUtils.SetActive(vipBonusText, false);
        }
    }

	void SetVisible(bool value)
    {
        UIUtils.SetActive(body, value);
    }

	void OnRemainingTimeToRestoreNextFuel(long seconds)
	{
        UIUtils.SetTimerText(timerText, seconds, false, string.Empty);
    }
}
