/*
 * Holds a table of multipliers, one per perk for each engine or grip parameter, and writes each
 * parameter to the car as its base value times the product of all active perks' multipliers. Base
 * values are read from the car through getter delegates on Awake and whenever the base car reports
 * a new base description; Apply then pushes the results through setter delegates. A multiplier of
 * 1 is neutral.
 */
using System;

using UnityEngine;

[RequireComponent(typeof(RacerCar))]
public sealed class CarPerks : MonoBehaviour
{
	public enum Perk
	{
		Nitro = 0x0,
		CopPowerUp = 0x1,
		Booster = 0x2,
		RivalParamsCopyRatio = 0x3,
		Count = 0x4
	}

	public enum Param
	{
		Torque = 0x0,
		TorqueRPM = 0x1,
		RevLimiter = 0x2,
		MaxClutchTorque = 0x3,
		FrictionMultiplier = 0x4,
		GearShiftingDelay = 0x5,
		Count = 0x6
	}

	private RacerCar m_racerCar;
	/// <summary>
	/// The array sizes match Param.Count and Perk.Count.
	/// </summary>
	private float[] m_paramBase = new float[6];
	private float?[] m_paramStored = new float?[6];
	private float[][] m_perks;
	private bool[] m_perksActive = new bool[4];
	private Func<RacerCar, float>[] m_paramGetter = new Func<RacerCar, float>[6];
	private Action<RacerCar, float>[] m_paramSetter = new Action<RacerCar, float>[6];

	public const float DEFAULT_VALUE = 1.0f;

	public void SetPerkParamValue(Perk perk, Param param, float value)
	{
		m_perks[(int)perk][(int)param] = value;
	}

	public float GetPerkParamValue(Perk perk, Param param)
	{
		return m_perks[(int)perk][(int)param];
	}

	public void ResetPerkParamValue(Perk perk, Param param)
	{
		SetPerkParamValue(perk, param, DEFAULT_VALUE);
	}

	/// <summary>
	/// Besides setting every multiplier to neutral, this marks the perk active.
	/// </summary>
	public void ResetPerk(Perk perk)
	{
		for(int i = 0, iLen = (int)Param.Count; i < iLen; i++)
		{
			m_perks[(int)perk][i] = DEFAULT_VALUE;
			m_perksActive[(int)perk] = true;
		}
	}

	public void ResetAllPerks()
	{
		// The table is allocated on first reset, so Awake must reset before any perk value is read
		// or written.
		if (m_perks == null)
		{
			m_perks = new float[(int)Perk.Count][];
			for (int i = 0, iLen = (int)Perk.Count; i < iLen; i++)
				m_perks[i] = new float[(int)Param.Count];
		}

		for (int i = 0, iLen = (int)Perk.Count; i < iLen; i++)
			ResetPerk((Perk)i);
	}

	/// <summary>
	/// Copies any stored value back into its base slot and clears the stored slot.
	/// </summary>
	public void RestoreBaseValues()
	{
		for (int i = 0, iLen = (int)Param.Count; i < iLen; i++)
		{
			if (m_paramStored[i] != null)
			{
				m_paramBase[i] = m_paramStored[i].Value;
				m_paramStored[i] = null;
			}
		}
	}

	public void SetPerkActive(Perk perk, bool value)
	{
		m_perksActive[(int)perk] = value;
	}

	public bool GetPerkActive(Perk perk)
	{
		return m_perksActive[(int)perk];
	}

	/// <summary>
	/// Runs in enum order, so the TorqueRPM setter reads the torque written in the Torque step.
	/// With a base torque of 400 and active multipliers of 1.2 and 1.1, the car gets 528.
	/// </summary>
	public void Apply(bool setDirtyDynoParams = true)
	{
		for (int i = 0, iLen = (int)Param.Count; i < iLen; i++)
		{
			var param = (Param)i;
			var value = m_paramBase[i] * GetParamFinalValue(param);
			m_paramSetter[i](m_racerCar, value);
		}

		if (setDirtyDynoParams)
		{
			m_racerCar.baseCar.SetDirtyDynoParams();
		}
	}

	public float GetParamFinalValue(Param param)
	{
		// Inactive perks are skipped, so their multipliers have no effect without being reset.
		float value = DEFAULT_VALUE;
		for (int i = 0, iLen = (int)Perk.Count; i < iLen; i++)
		{
			if (m_perksActive[i])
				value *= m_perks[i][(int)param];
		}

		return value;
	}

	void Awake()
	{
		m_racerCar = GetComponent<RacerCar>();
		// Delegates must exist before UpdateBaseValues calls the getters.
		InitParamGettersAndSetters();
		ResetAllPerks();
		UpdateBaseValues();
	}

	void OnEnable()
	{
		m_racerCar.baseCar.SetBaseDescEvent += OnSetBaseDescEvent;
	}

	void OnDisable()
	{
		m_racerCar.baseCar.SetBaseDescEvent -= OnSetBaseDescEvent;
	}

	void OnSetBaseDescEvent(BaseCar car)
	{
		UpdateBaseValues();
		Apply();
	}

	void InitParamGettersAndSetters()
	{
		// Torque and its RPM share a single engine call, so each setter passes the other value
		// back unchanged.
		m_paramSetter[(int)Param.Torque] = (RacerCar obj, float val) => { obj.baseCar.pelvaLix.SetEngineMaxTorque(val, obj.baseCar.pelvaLix.engineRPMAtMaxTorque); };
		m_paramSetter[(int)Param.TorqueRPM] = (RacerCar obj, float val) => { obj.baseCar.pelvaLix.SetEngineMaxTorque(obj.baseCar.pelvaLix.engineMaxTorque, val); };
		m_paramSetter[(int)Param.RevLimiter] = (RacerCar obj, float val) => { obj.baseCar.pelvaLix.engineRevLimiter = val;  };
		m_paramSetter[(int)Param.MaxClutchTorque] = (RacerCar obj, float val) => { obj.baseCar.pelvaLix.clutchMaxTorque = val; };
		m_paramSetter[(int)Param.GearShiftingDelay] = (RacerCar obj, float val) => { obj.baseCar.pelvaLix.gearShiftingDelay = val; };
		m_paramSetter[(int)Param.FrictionMultiplier] = (RacerCar obj, float val) => { obj.baseCar.wheelsFrictionMultiplier = val; };

		m_paramGetter[(int)Param.Torque] = (RacerCar obj) => { return obj.baseCar.pelvaLix.engineMaxTorque; };
		m_paramGetter[(int)Param.TorqueRPM] = (RacerCar obj) => { return obj.baseCar.pelvaLix.engineRPMAtMaxTorque; };
		m_paramGetter[(int)Param.RevLimiter] = (RacerCar obj) => { return obj.baseCar.pelvaLix.engineRevLimiter; };
		m_paramGetter[(int)Param.MaxClutchTorque] = (RacerCar obj) => { return obj.baseCar.pelvaLix.clutchMaxTorque; };
		m_paramGetter[(int)Param.GearShiftingDelay] = (RacerCar obj) => { return obj.baseCar.pelvaLix.gearShiftingDelay; };
		m_paramGetter[(int)Param.FrictionMultiplier] = (RacerCar obj) => { return obj.baseCar.wheelsFrictionMultiplier; };
	}

	/// <summary>
	/// Base values are whatever the car reports at this moment.
	/// </summary>
	void UpdateBaseValues()
	{
		for (int i = 0, iLen = (int)Param.Count; i < iLen; i++)
		{
			m_paramStored[i] = null;
		}

		for (int i = 0, iLen = (int)Param.Count; i < iLen; i++)
		{
			m_paramBase[i] = m_paramGetter[i](m_racerCar);
		}
	}
}
