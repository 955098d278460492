/*
 * Records the service state of one upgrade level for one car: the upgrade name and level, its
 * state, the assigned mechanic, the setup time, the delivery time and a cached rating. SetState
 * moves the state and stamps deliveryDateTime with local time when the record enters Processed. It
 * updates the mechanic only for states other than Processed, so a processed upgrade keeps the
 * mechanic that worked on it. The mechanic queries report a mechanic only while the state is
 * InProcess. Clone copies every field, including the cached rating, into a new instance.
 */
using System;
using DB.Meta;

public class CarServiceUpgradeInfo
{
    /// <summary>
    /// Holds -1 until SetCachedRating is called, and GetCachedRating returns -1 unchanged, so -1
    /// reads as "no rating yet".
    /// </summary>
    private int m_cachedRating = -1;
	public CarUpgradeState upgradeState { get; private set; }
	public int carId { get; private set; }
	public UpgradeName upgradeName { get; private set; }
	public int upgradeLevel{ get; private set; }
	public float setupTime;
	public DateTime deliveryDateTime;
	/// <summary>
	/// -1 means no mechanic, and both GetUsedMechanic and IsNotMechanicState test for this value.
	/// </summary>
	public int mechanicId = -1;

	public CarServiceUpgradeInfo()
	{
        
	}

	public CarServiceUpgradeInfo(int carId, int mechanicId, UpgradeName upgradeName, int upgradeLevel, float setupTime = -1f)
	{
		this.carId = carId;
		this.mechanicId = mechanicId;
		this.upgradeName = upgradeName;
		this.upgradeLevel = upgradeLevel;
		this.setupTime = setupTime;
		// New records always start Locked whatever the arguments, and later states come through
		// SetState.
		upgradeState = CarUpgradeState.Locked;
	}

	public void SetState(CarUpgradeState newState, int mechanicId)
	{
		if(upgradeState != newState)
		{
			if (newState == CarUpgradeState.Processed)
			{
				// Stamped only on an actual transition into Processed, so calling
				// SetState(Processed) again keeps the first timestamp.
				deliveryDateTime = DateTime.Now;
			}
		}

		upgradeState = newState;
		// On Processed the earlier mechanic is kept: InProcess with mechanic 5, then Processed
		// with -1, leaves mechanicId at 5.
		if(newState != CarUpgradeState.Processed)
			this.mechanicId = mechanicId;
	}

    public int GetCachedRating()
    {
        return m_cachedRating;
    }

    public void SetCachedRating(int raiting)
    {
        m_cachedRating = raiting;
    }

	public override string ToString()
	{
		return string.Format("[UpgradeInfo: {0}:{1} - {2}, carId={3}, mech={4} cachedRating={5}]", upgradeName, upgradeLevel, upgradeState, carId, mechanicId, m_cachedRating);
	}

	public bool IsUseMechanic(int mechanicId)
	{
		// A mechanic counts as busy only while InProcess, so a Processed record that still holds
		// mechanic 5 returns false.
		if(upgradeState == CarUpgradeState.InProcess)
		{
			return this.mechanicId == mechanicId;
		}

		return false;
	}

	/// <summary>
	/// Получить Id Механика которого использует апгрейд, если апгрейд не имеет механика то вернет -1
	/// </summary>
	public int GetUsedMechanic()
	{
		if(upgradeState == CarUpgradeState.InProcess)
		{
			return this.mechanicId;
		}

		return -1;
	}

	/// <summary>
	/// Апгрейд НЕ в процессе и НЕ имеет механика
	/// </summary>
	public bool IsNotMechanicState()
	{
		return upgradeState != CarUpgradeState.InProcess && mechanicId == -1;
	}

	public CarServiceUpgradeInfo Clone()
	{
		var clone = new CarServiceUpgradeInfo();
		clone.upgradeState = this.upgradeState;
		clone.carId = this.carId;
		clone.upgradeName = this.upgradeName;
		clone.upgradeLevel = this.upgradeLevel;
		clone.setupTime = this.setupTime;
		clone.deliveryDateTime = this.deliveryDateTime;
		clone.mechanicId = this.mechanicId;
        clone.m_cachedRating = this.m_cachedRating;
		return clone;
	}
}
