/*
 * A DiscreteProgressBar that, every frame while enabled, clamps value between 0 and the number of
 * foreground bars, then calls UpdateValue. CheckPendingUpgrades clears its flag and returns false,
 * and UpdateValues returns that result.
 */
using DI;
using Garage.UI.Common.BottomGarageRow;

public class UpgradeProgressBar : DiscreteProgressBar
{
    bool m_isThisCarUpdateTicking;

    void Update()
    {
        value = value < 0 ? 0 : value;

        if(foregroundBars != null)
        {
            value = value > foregroundBars.Length ? foregroundBars.Length : value;
        }

        UpdateValue();
    }

    /// <summary>
    /// Injects dependencies into this component before its first UpdateValue.
    /// </summary>
    public void Initialize(UIBottomGarageRowContext bottomGarageRowContext)
    {
        DependencyInjector.MakeDependenciesInjected(this);
        UpdateValue();
    }

    public bool UpdateValues(int carId)
    {
        return CheckPendingUpgrades();
    }

    public bool CheckPendingUpgrades()
    {
        m_isThisCarUpdateTicking = false;
        return m_isThisCarUpdateTicking;
    }
}
