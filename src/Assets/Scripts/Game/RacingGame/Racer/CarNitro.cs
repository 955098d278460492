/*
 * Tracks a car's nitro pool, refilling it while the boost is off and burning it while it is on,
 * and turns the active boost into engine perk multipliers and a forward push. OnSpawn loads the
 * global nitro parameters, seeds the Nitro perk values, forces the boost off and fills the
 * starting amount. After that, the base car's post-update event drives refill or burn each frame,
 * and its post-fixed-update event applies the push. Every path that flips activation goes through
 * SetActivatedState, which also toggles the Nitro perk on the car's CarPerks.
 */
using System.Collections.Generic;
using DB.Meta;
using UnityEngine;

[AddComponentMenu("Scripts/Car/CarNitro")]
[RequireComponent(typeof(RacerCar))]
public sealed class CarNitro : MonoBehaviour
{
	public event System.Action<CarNitro> NitroToggleChangedEvent = null;
	public event System.Action<CarNitro> NitroValueChangedEvent = null;
	public event System.Action<float> NitroBurnedEvent = null;

	public float spendSpeed { get { return m_spendSpeed; } }
	public float recoverySpeed { get { return m_recoverySpeed; } set { m_recoverySpeed = value; } }
	/// <summary>
	/// Writes through this setter are clamped to [0, nitroMax], so an overfill or overspend stops
	/// at the bounds.
	/// </summary>
	public float nitroCurrent
	{
		get { return m_nitroCurrent; }
		set { m_nitroCurrent = Mathf.Clamp(value, 0.0f, m_nitroMax); }
	}
	public float nitroMax { get { return m_nitroMax; } }
	/// <summary>
	/// Uses the cached inverse instead of dividing; with max 100 and current 25 this gives 0.25.
	/// </summary>
	public float nitroRatio { get { return m_nitroCurrent * m_nitroMaxInv; } }

	public float activationMinRatio { get { return m_activationMinRatio; } }

	public bool activated
	{
		get { return m_activated; }
		set { SetActivatedState(value); }
	}
	public float recoveryFillRate { get { return m_recoveryfillRate; } set { m_recoveryfillRate = value; } }
	public float booster { get { return m_booster; } set { m_booster = value; } }

	RacerCar m_racerCar;
	DB.Globals.GlobalParams.NitroParams m_nitroParams;
	bool m_activated;

	List<DB.Meta.NitroSetupMeta> m_nitroSetups;
	DB.Meta.NitroSetupMeta m_curNitroSetup;
	float m_nitroCurrent;
	float m_nitroMax;
	float m_nitroMaxInv;
	float m_recoveryfillRate = 1.0f;

	float m_booster = 1.0f;

	float m_prevNitroRatio = 0.0f;
	float m_spendSpeed;
	float m_spendSpeedInv;
	float m_recoverySpeed;
	float m_activationMinRatio;
	float m_accelPerSec;

	/// <summary>
	/// Activation needs the boost to be off and the pool to hold at least activationMinRatio of its
	/// maximum.
	/// </summary>
	public bool IsReadyToActivate()
	{
		return !m_activated && nitroRatio >= m_activationMinRatio;
	}

	/// <summary>
	/// Loads the setup list once on first call, then picks a setup through GetMaxSetupForRatio
	/// again only when the ratio has moved since the last pick.
	/// </summary>
	public DB.Meta.NitroSetupMeta GetCurNitroSetup()
	{
		if (m_nitroSetups == null)
		{
			var dab = DI.DependencyInjector.Resolve<DB.BaseModel>();
			m_nitroSetups = dab.QueryAll<DB.Meta.NitroSetupMeta>();
		}
		var curRatio = nitroRatio;
		if (m_curNitroSetup == null || !Mathf.Approximately(m_prevNitroRatio, curRatio))
		{
			m_curNitroSetup = m_nitroSetups.GetMaxSetupForRatio(curRatio);
			m_prevNitroRatio = curRatio;
		}
		return m_curNitroSetup;
	}

	/// <summary>
	/// The deactivate request is honoured even for a finished car. The added amount is multiplied
	/// by m_booster and clamped by nitroCurrent, so a booster of 2 turns a reward of 5 into 10.
	/// </summary>
	public void AddNitro(float amount, bool deactivate = false)
	{
		if (deactivate)
		{
			SetActivatedState(false);
		}

		if (!RaceGameCtx.IsCarFinished(m_racerCar))
		{
			nitroCurrent += amount * m_booster;
			NitroValueChangedEvent?.Call(this);
		}
	}

	/// <summary>
	/// Remaining burn time in seconds: 50 units at a spend speed of 25 per second gives 2.
	/// </summary>
	public float GetTimeToSpentCurrentNitro()
	{
		return m_nitroCurrent * m_spendSpeedInv;
	}

	private void Awake()
	{
		m_racerCar = this.GetExistingComponent<RacerCar>();
	}

	private void OnEnable()
	{
		m_racerCar.baseCar.PostUpdateEvent += OnPostUpdate;
		m_racerCar.baseCar.PostFixedUpdateEvent += OnPostFixedUpdate;
	}

	private void OnDisable()
	{
		// Forced so it runs even when this component is already disabled or the state matches;
		// listeners are not told.
		SetActivatedState(false, force: true, fireEvents: false);

		if (m_racerCar != null && m_racerCar.baseCar != null)
		{
			m_racerCar.baseCar.PostUpdateEvent -= OnPostUpdate;
			m_racerCar.baseCar.PostFixedUpdateEvent -= OnPostFixedUpdate;
		}
	}

	/// <summary>
	/// The order matters: parameters must be loaded before the perk values and the max are used,
	/// and the boost is reset before the pool is filled.
	/// </summary>
	private void OnSpawn()
	{
		InitNitroParams();
		UpdatePerkParams();
		SetActivatedState(false, force: true, fireEvents: false);
		SetStartingNitro();
	}

	private void InitNitroParams()
	{
		m_nitroParams = DB.Globals.GlobalParams.instance.nitroParams;
		m_spendSpeed = m_nitroParams.spendSpeed;
		m_spendSpeedInv = 1.0f / m_spendSpeed;
		m_recoverySpeed = m_nitroParams.recoverySpeed;
		m_activationMinRatio = m_nitroParams.minimumRatioToActivate;
		m_accelPerSec = m_nitroParams.accelPerSec;
		// The max is set last, and the ratio and the starting fill both depend on it.
		SetNitroMax(m_nitroParams.nitroMax);
	}

	void OnPostUpdate()
	{
		// Nothing refills or burns before the race starts or after this car finishes.
		if (RaceGameCtx.IsCarFinished(m_racerCar) || !RaceGameCtx.isCarsStarted) return;

		float dt = Time.deltaTime;
		if (!m_activated)
		{
			if (recoverySpeed > 0.0f)
			{
				// Refill goes through AddNitro, so the booster multiplies it too: recovery 5, fill
				// rate 1, booster 2 and dt 0.1 add 1.0.
				float refillAmount = m_recoverySpeed * m_recoveryfillRate * dt;
				AddNitro(refillAmount);
			}

			// Perk strength is recomputed only while the boost is off, so the values in force at
			// activation hold for the whole burn.
			UpdatePerkParams();
		}
		else
		{
			float spentNitro = dt * m_spendSpeed;
			// The clamp keeps the pool at 0 rather than negative, which the check below relies on
			// to end the burn.
			nitroCurrent -= spentNitro;
			if (Mathf.Approximately(nitroCurrent, 0.0f))
			{
				SetActivatedState(false);
			}
			NitroBurnedEvent?.Call(spentNitro);
			NitroValueChangedEvent?.Call(this);
		}
	}

	void OnPostFixedUpdate()
	{
		if (RaceGameCtx.IsCarFinished(m_racerCar)) return;

		// Pushes only while boosted and when a positive acceleration is configured.
		if (m_activated && m_accelPerSec > 0.0f)
		{
			float accel = m_accelPerSec * Time.fixedDeltaTime;
			float speedMPS = m_racerCar.baseCar.state.speedMPS;
			float maxSpeedMPS = m_racerCar.baseCar.dynoParams.topSpeedMPS;
			if (speedMPS > maxSpeedMPS)
			{
				// Above top speed the push fades linearly over 36 m/s: with a top speed of 50 and
				// a speed of 59, 9/36 is 0.25, so 75% of the push remains, and at 86 or more none
				// does.
				float speedMod = 1.0f - Mathf.Min(1.0f, (speedMPS - maxSpeedMPS) / 36.0f);
				accel *= speedMod;
			}

			m_racerCar.baseCar.cachedRigidbody
				.AddRelativeForce(Vector3.forward * accel, ForceMode.Acceleration);
		}
	}

	/// <summary>
	/// Unless forced, this does nothing while the component is disabled or when the state would not
	/// change. Even forced, turning on still requires IsReadyToActivate.
	/// </summary>
	void SetActivatedState(bool activatedState, bool force = false, bool fireEvents = true)
	{
		if (!force && (!enabled || m_activated == activatedState))
			return;
		
		if (activatedState && !IsReadyToActivate())
			return;

		m_activated = activatedState;
		// The toggle goes straight into CarPerks and is applied there.
		SetPerkActive(activatedState);

		if (fireEvents)
		{
			NitroToggleChangedEvent?.Call(this);
		}
	}

	/// <summary>
	/// Scales each configured Nitro multiplier by the current setup's power before it reaches
	/// CarPerks.
	/// </summary>
	void UpdatePerkParams()
	{
		float nitroPower = GetCurNitroSetup().nitroPower;

		if (m_racerCar != null && m_racerCar.perks != null && m_nitroParams != null)
		{
			var perks = m_racerCar.perks;
			const CarPerks.Perk perk = CarPerks.Perk.Nitro;

			perks.SetPerkParamValue(perk, CarPerks.Param.Torque, GetModifiedPerkParamValue(m_nitroParams.maxTorque, nitroPower));
			perks.SetPerkParamValue(perk, CarPerks.Param.RevLimiter, GetModifiedPerkParamValue(m_nitroParams.revLimiter, nitroPower));
			perks.SetPerkParamValue(perk, CarPerks.Param.MaxClutchTorque, GetModifiedPerkParamValue(m_nitroParams.maxClutchTorque, nitroPower));
			perks.SetPerkParamValue(perk, CarPerks.Param.FrictionMultiplier, GetModifiedPerkParamValue(m_nitroParams.frictionMultiplier, nitroPower));
		}
	}

	float GetModifiedPerkParamValue(float perkParamValue, float nitroPower)
	{
		// Interpolates from neutral 1 toward the configured value: a torque multiplier of 1.5 at
		// power 0.4 becomes 1.2, and power 0 always gives 1.
		return 1.0f + (perkParamValue - 1.0f) * nitroPower;
	}

	void SetPerkActive(bool activeState)
	{
		if (m_racerCar != null && m_racerCar.perks != null)
		{
			m_racerCar.perks.SetPerkActive(CarPerks.Perk.Nitro, activeState);
			m_racerCar.perks.Apply(setDirtyDynoParams: false);
		}
	}

	void SetNitroMax(float value)
	{
		m_nitroMax = value;
		m_nitroMaxInv = 1.0f / value;
	}

	/// <summary>
	/// Starts full unless the last stage names its own starting amount, which the nitroCurrent
	/// setter clamps to the max.
	/// </summary>
	void SetStartingNitro()
	{
		float startingNitro = m_nitroMax;
		if (RaceContextData.lastStage != null)
		{
			startingNitro = RaceContextData.lastStage.startingNitro;
		}
		nitroCurrent = startingNitro;
	}
}
