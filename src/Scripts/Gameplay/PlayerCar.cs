/*
 * Player-side control layer for a car. ApplyInputControl writes steer, throttle, brake and
 * handbrake to the physics car unless AI controls it. It can blend in a speed assistant that
 * compares the current speed with the maximum speed for the current track position. Steering is
 * smoothed by a SteeringSmoother advanced every frame. Awake subscribes to SetBaseDescEvent so
 * traction control is reapplied from saved input settings, OnDestroy unsubscribes, and OnSpawn
 * sets player control and applies a nitro recovery booster.
 */
using UnityEngine;
using DB;
using DB.Meta;
using DB.Enums;
using DB.Globals;
using DI;
using SaveData;

using DG.Tweening;

[RequireComponent(typeof(RacerCar))]
public sealed class PlayerCar : MonoBehaviour
{
    /* Public Fields */
    [System.NonSerialized]
    public BaseCar baseCar;
    [System.NonSerialized]
    public RacerCar racerCar;
    /* Private Fields */
    private DriftController m_driftController;
    private SteeringSmoother m_steeringSmoother;
    private float m_steerFactor = 1f;
    /* Public Properties */
    public DriftController driftController { get { return m_driftController; } }
    public PlayerCarMetaMivatro meta { get; set; }
    /* Public Methods */
    public float GetSmoothSteer()
    {
        // Example: a smoothed value of 0.8 with a steerFactor of 1.5 gives 1.2, which is clamped
        // to 1.
        return Mathf.Clamp(m_steeringSmoother.GetSmoothSteer() * m_steerFactor, -1f, 1f);
    }
    /* Unity callbaks */
    private void Update()
    {
        // Update Steering smoother
        m_steeringSmoother.UpdateValue(Time.deltaTime);
    }
    /* Public Methods */
    public void ApplyInputControl(float steer, float accel, float brake, float handbrake,
        bool useSteerAssist, bool activateNitro, float autoBrake)
    {
        // A disabled component ignores all input.
        if (!enabled)
            return;

        var car = baseCar.pelvaLix;
        if (!CarUtils.IsControlledByAI(baseCar))
        {
            // autoBrake serves as both the throttle and brake blend factor. At 0.01 or below, the
            // assistant is skipped.
            if (autoBrake > 0.01f)
                ApplyAccelAndBrakeAssistent(ref accel, ref brake, autoBrake, autoBrake);

            car.SetSteer(steer, useSteerAssist);
            // Throttle is halved while the gearbox is shifting.
            car.accelerate = accel * (car.isShifting ? 0.5f : 1f);
            car.brake = brake;
            car.handbrake = handbrake;
        }

        // Nitro sits outside the AI check, so it is applied for AI-controlled cars too.
        if (activateNitro)
        {
            racerCar.nitro.activated = true;
        }
    }

    public void ApplyAccelAndBrakeAssistent(ref float accel, ref float brake, float accelFactor, float brakeFactor)
    {
        float curVel;  // m/s
        float maxVel;  // m/s
        bool needBrake = NeedBrake(out curVel, out maxVel);

        float needAccel = 1f;
        float needBrakeBySpeedDiff = 0f;

        if (needBrake)
        {
            // Example: curVel 25 and maxVel 20 give a brake demand of 0.5 and zero throttle. Ten
            // m/s or more over the limit gives full brake. Below the limit, throttle demand is 0.3
            // per m/s of margin and reaches 1 at about 3.3 m/s.
            needBrakeBySpeedDiff = (curVel - maxVel) * 0.1f;
            if (needBrakeBySpeedDiff > 1f) needBrakeBySpeedDiff = 1f;
            if (needBrakeBySpeedDiff < 0) needBrakeBySpeedDiff = 0f;

            needAccel = 0;
        }
        else if (curVel < maxVel)
        {
            needAccel = (maxVel - curVel) * 0.3f;
            if (needAccel > 1f) needAccel = 1f;
            if (needAccel < 0f) needAccel = 0f;
        }

        // A factor of 1 takes the larger brake and the smaller throttle of assistant and player. A
        // factor of 0 keeps the player's input. Example: brakeFactor 0.5, player brake 0 and
        // assist 0.5 give 0.25.
        brake = Mathf.Max(needBrakeBySpeedDiff, brake) * brakeFactor + brake * (1f - brakeFactor);
        accel = Mathf.Min(needAccel, accel) * accelFactor + accel * (1f - accelFactor);
    }

    public void SetUpgradeDesc(CarUpgradeInfo.UpgradeDesc desc)
    {
        baseCar.SetBaseDesc(desc.baseDesc);
    }

    public bool NeedBrake(out float curVel, out float maxVel)
    {
        curVel = baseCar.state.speedMPS; // m/s
        maxVel = CarUtils.GetMaxSpeedAtCurrentPosition(baseCar, 1.0f);

        float resMaxVelFactor = 1f;
        float resMaxVelAdd = 0f;

        // curVelKPH holds the m/s value; curVelKPH2 is the km/h conversion.
        float curVelKPH = curVel;
        float curVelKPH2 = CarUtils.MPS2KPH(curVelKPH);  // km/h

        if (curVelKPH > 1f)
        {
            Vector3 f = baseCar.state.front;
            Vector3 v = baseCar.state.velocity;

            // Dividing by the speed turns velocity into a unit direction.
            v *= 1f / curVelKPH;

            float dot = Vector3.Dot(v, f);
            float sign = Vector3.Dot(Vector3.up, Vector3.Cross(f, v));

            // Signed angle in degrees between the car's facing and its direction of travel.
            float angle = Mathf.Atan2(sign, dot) * Mathf.Rad2Deg;

            float maxAngle2KPH = 20;
            // The allowed angle is 20° up to 30 km/h and falls linearly to 10° at 120 km/h. At 75
            // km/h, factor1 is 0.5, which gives 15°.
            float factor1 = Mathf.Clamp01((curVelKPH2 - 30f) / 90f);
            float maxAngle = maxAngle2KPH * (1f - factor1) + 10f * factor1;

            bool isCorner = false;
            // Sliding forward beyond the allowed angle, or near-full steer with near-full
            // throttle, counts as cornering. The limit then rises by 20% plus 3 m/s, for example
            // from 20 to 27.
            if (Mathf.Abs(angle) > maxAngle)
                if (dot > 0f) isCorner = true;

            if (Mathf.Abs(baseCar.pelvaLix.GetSteer()) > 0.9f && baseCar.pelvaLix.accelerate > 0.9f)
                isCorner = true;

            if (isCorner)
            {
                resMaxVelFactor = 1.2f;
                resMaxVelAdd = 3f;
            }
        }
        // factor
        maxVel = maxVel * resMaxVelFactor;
        // add
        maxVel = maxVel + resMaxVelAdd;

        return curVel > maxVel;
    }

    /* Unity Messages */
    void Awake()
    {
        baseCar = GetComponent<BaseCar>();
        racerCar = GetComponent<RacerCar>();
        m_driftController = gameObject.GetOrAddComponent<DriftController>();
        m_steeringSmoother = new SteeringSmoother(baseCar);

        // Traction control is reapplied from saved settings each time the base description is set.
        baseCar.SetBaseDescEvent += OnSetBaseDescEvent;

        // Falls back to 1 when no global parameters exist.
        m_steerFactor = GlobalParams.instance != null ? GlobalParams.instance.general.steerFactor : 1f;
    }

    void OnDestroy()
    {
        if (baseCar != null)
        {
            baseCar.SetBaseDescEvent -= OnSetBaseDescEvent;
        }

        m_steeringSmoother.Cleanup();
    }
    /* Event Handlers */
    private void OnSetBaseDescEvent(BaseCar self)
    {
        var saveData = DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>();
        UpdatePelvaLixSettings(saveData);
    }

    public void UpdatePelvaLixSettings(InputControlSaveData inputControl)
    {
        baseCar.pelvaLix.useTC = inputControl.tractionControl;
    }

    void OnSpawn()
    {
        CarUtils.SetControlAsPlayer(baseCar);

        var boostersManager = DependencyInjector.Resolve<BoostersManager>();
        if (boostersManager != null)
        {
            // NitroRecovery takes precedence over NitroRecovery2.
            var activeBooster = boostersManager.GetActiveBoosterIfAny(BoosterType.NitroRecovery) ??
                                boostersManager.GetActiveBoosterIfAny(BoosterType.NitroRecovery2);
            if (activeBooster != null)
                racerCar.nitro.booster = activeBooster.value;
        }
    }
}
