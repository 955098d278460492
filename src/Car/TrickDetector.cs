/*
 * Detects driving tricks around a racer car and reports them with their nitro rewards. Init builds
 * four trigger boxes around the car. Their enter and exit callbacks keep m_nearCars, one entry per
 * nearby car with its trigger sides OR-ed together. On each post-update of the car, OnPostUpdate
 * counts down the collision and combo timers and drops entries whose car is null. While tricks are
 * allowed it runs the slipstream and side-close checks, then ages running tricks. A timed-out
 * trick joins the combo chain, gets its reward summed over the chain and raises the combo and
 * completed events. Drift tricks start and stop on DriftController events, hooked only between
 * race start and race end.
 */
using System;
using System.Collections.Generic;
using static CarXAIApi;
using DB.Globals;
using GlobalEventSystem;
using UnityEngine;
using Utils.CustomEvents;

[AddComponentMenu("Car/TrickDetector")]
public sealed class TrickDetector : MonoBehaviour
{
    /// <summary>
    /// Set by Init; every handler reads it, so Init must run before any trigger, collision or race
    /// event arrives.
    /// </summary>
    private RacerCar m_racerCar;

    /// <summary>
    /// An entry stays while its carSide drops to NoSide; it is removed only on despawn or once its
    /// car reference is null.
    /// </summary>
    private FastList<TrafficCarInfo> m_nearCars = new FastList<TrafficCarInfo>(8);

    /// <summary>
    /// True from collision enter until collision exit; while set, OnPostUpdate runs no trick
    /// checks.
    /// </summary>
    private bool m_hasCollision;

    /// <summary>
    /// Seconds left in the no-tricks window after a collision ends; -1 means no window, which is
    /// why OnPostUpdate tests it with &lt; 0.
    /// </summary>
    private float m_collisionTimeout = -1f;

    /// <summary>
    /// Seconds before the combo chain is dropped; restarted to trickComboTime on each completed
    /// trick, -1 when no chain is running.
    /// </summary>
    private float m_trickComboTimer = -1f;

    /// <summary>
    /// Tricks begun and not yet completed or cancelled.
    /// </summary>
    private List<TrickInfo> m_currentTricks = new List<TrickInfo>(8);

    /// <summary>
    /// Completed tricks of the current chain in completion order; the reward loop walks it oldest
    /// first.
    /// </summary>
    private List<TrickInfo> m_comboTricks = new List<TrickInfo>(8);

    /// <summary>
    /// Next id handed out by BeginTrick; Init sets it back to 0.
    /// </summary>
    private int m_globalTrickId;

    /// <summary>
    /// Null when the car has no DriftController; then no drift trick starts and IsDrift returns
    /// false.
    /// </summary>
    private DriftController m_driftController;

    /// <summary>
    /// Raised just before TrickCompletedEvent with the same TrickInfo, its reward already filled
    /// in.
    /// </summary>
    public event Action<TrickInfo> TrickComboEvent;

    public event Action<TrickInfo> TrickCompletedEvent;

    /// <summary>
    /// Raised only from ResetMultipliers, and only while a collision is in progress.
    /// </summary>
    public event Action TrickFailedEvent;

    /// <summary>
    /// Raised on each drift progress update while a Drift trick is in m_currentTricks.
    /// </summary>
    public event Action<TrickInfo, DriftController.DriftData> DriftTrickEvent;

    /// <summary>
    /// Raised on each frame that adds slipstream nitro, with the amount added that frame.
    /// </summary>
    public event Action<TrickInfo, float> SlipStreamTrickEvent;

    /// <summary>
    /// Read inside OnPostUpdate, this count already includes the trick being completed.
    /// </summary>
    public int comboTrickCount
    {
        get
        {
            return this.m_comboTricks.Count;
        }
    }

    public float comboTimer
    {
        get
        {
            return this.m_trickComboTimer;
        }
    }

    /// <summary>
    /// Builds the sensors, hooks the car's collision and update events and leaves the object
    /// inactive until the race starts.
    /// </summary>
    public void Init(RacerCar racerCar)
    {
        this.m_racerCar = racerCar;
        this.m_driftController = this.m_racerCar.GetComponent<DriftController>();
        // Set before SetupTrigger, because every trigger child copies this layer.
        base.gameObject.layer = 18;
        this.m_globalTrickId = 0;
        GlobalParams.TrickParams tricks = GlobalParams.instance.tricks;
        Bounds bounds = this.m_racerCar.baseCar.bounds;
        // Turns the world-space bounds centre into an offset from the car's position, which the
        // child box colliders use as their centre.
        Vector3 center = bounds.center - this.m_racerCar.baseCar.cachedTransform.position;
        Vector3 size = bounds.size;
        // Each side box sits just outside the car's width: with size.x = 2 and sideSensorWidth = 1
        // the centre is offset by (2 + 1) / 2 = 1.5, so the box spans x = 1 to 2 and its inner
        // face meets the car's side.
        this.SetupTrigger("leftTrigger", TrafficTrigger.CarSide.AtLeftSide, center - new Vector3((size.x + tricks.sideSensorWidth) * 0.5f, 0f, 0f), new Vector3(tricks.sideSensorWidth, 1f, tricks.sideSensorLength));
        this.SetupTrigger("rightTrigger", TrafficTrigger.CarSide.AtRightSide, center + new Vector3((size.x + tricks.sideSensorWidth) * 0.5f, 0f, 0f), new Vector3(tricks.sideSensorWidth, 1f, tricks.sideSensorLength));
        // The front and back boxes use the same placement along z, pushed out by half the car
        // length plus half the sensor length.
        this.SetupTrigger("frontTrigger", TrafficTrigger.CarSide.AtFront, center + new Vector3(0f, 0f, (size.z + tricks.fwdSensorLength) * 0.5f), new Vector3(tricks.fwdSensorWidth, 1f, tricks.fwdSensorLength));
        this.SetupTrigger("backTrigger", TrafficTrigger.CarSide.AtRear, center - new Vector3(0f, 0f, (size.z + tricks.backSensorLength) * 0.5f), new Vector3(tricks.backSensorWidth, 1f, tricks.backSensorLength));
        this.m_racerCar.baseCar.CollisionEnterEvent += this.OnCollisionEnter;
        this.m_racerCar.baseCar.CollisionExitEvent += this.OnCollisionExit;
        this.m_racerCar.baseCar.PostUpdateEvent += this.OnPostUpdate;
        this.m_hasCollision = false;
        this.m_collisionTimeout = -1f;
        // m_hasCollision is cleared first, so this reset does not raise TrickFailedEvent.
        this.ResetMultipliers();
        base.gameObject.SetActive(false);
        // One-shot hook; OnRaceStarted removes it.
        GlobalEventSystem<RaceStartedEvent>.EventHappened += this.OnRaceStarted;
    }

    private void OnRaceStarted(RaceStartedEvent raceStartedEvent)
    {
        // Unsubscribing first means any later race-start event does nothing.
        GlobalEventSystem<RaceStartedEvent>.EventHappened -= this.OnRaceStarted;
        GlobalEventSystem<RaceEndedEvent>.EventHappened += this.OnRaceEnded;
        if (this.m_driftController != null)
        {
            this.m_driftController.DriftProgressEvent += this.OnDriftProgress;
            this.m_driftController.DriftStartedEvent += this.OnDriftStarted;
            this.m_driftController.DriftFailedEvent += this.OnDriftFailed;
            this.m_driftController.DriftCompletedEvent += this.OnDriftCompleted;
        }
        base.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only the drift hooks are removed; the object stays active and the collision and post-update
    /// hooks stay attached.
    /// </summary>
    private void OnRaceEnded(RaceEndedEvent obj)
    {
        GlobalEventSystem<RaceEndedEvent>.EventHappened -= this.OnRaceEnded;
        if (this.m_driftController != null)
        {
            this.m_driftController.DriftProgressEvent -= this.OnDriftProgress;
            this.m_driftController.DriftStartedEvent -= this.OnDriftStarted;
            this.m_driftController.DriftFailedEvent -= this.OnDriftFailed;
            this.m_driftController.DriftCompletedEvent -= this.OnDriftCompleted;
        }
    }

    private void OnDriftProgress(DriftController.DriftData driftData)
    {
        // Once a collision has cleared the Drift trick, progress goes unreported until the next
        // drift start.
        TrickInfo trickInfo = this.m_currentTricks.Find((TrickInfo trick) => trick.type == TrickType.Drift);
        if (trickInfo != null && this.DriftTrickEvent != null)
        {
            this.DriftTrickEvent(trickInfo, driftData);
        }
    }

    private void OnDriftStarted()
    {
        // Drift tricks have no cars; they never complete by timer and end only here, on failure or
        // completion, or in CancelAllTricks.
        this.BeginTrick(TrickType.Drift, null, null);
    }

    private void OnDriftFailed(DriftController.DriftFailCause driftFailCause)
    {
        // A null info matches the car-less Drift trick, since its car1 is null.
        this.CancelTrickFor(null, TrickType.Drift);
    }

    private void OnDriftCompleted(float arg1, float arg2)
    {
        this.CancelTrickFor(null, TrickType.Drift);
    }

    /// <summary>
    /// Cars' Completed states survive this reset, so a car that already completed a trick cannot
    /// start the same trick again while it stays in m_nearCars.
    /// </summary>
    private void CancelAllTricks()
    {
        for (int i = 0; i < this.m_nearCars.size; i++)
        {
            TrafficCarInfo element = this.m_nearCars[i];
            // The bound 6 equals TrickType.Count, covering every type from Overtaking to Drift.
            for (int j = 0; j < 6; j++)
            {
                TrickType type = (TrickType)j;
                if (element.GetTrickState(type) == TrickState.InProgress)
                {
                    element.SetTrickState(type, TrickState.None);
                }
            }
        }
        this.m_currentTricks.Clear();
        this.m_comboTricks.Clear();
    }

    private void OnCollisionEnter(Collision obj)
    {
        this.m_hasCollision = true;
        // The no-tricks countdown only starts at collision exit.
        this.m_collisionTimeout = -1f;
        // m_hasCollision is already true here, so this reset raises TrickFailedEvent.
        this.ResetMultipliers();
        this.CancelAllTricks();
    }

    private void OnCollisionExit(Collision obj)
    {
        this.m_hasCollision = false;
        // Tricks stay blocked for collisionNoTricksTime seconds after contact ends.
        this.m_collisionTimeout = GlobalParams.instance.timeParams.collisionNoTricksTime;
    }

    /// <summary>
    /// Creates a child trigger box; its TrafficTrigger reports cars entering or leaving with this
    /// side, and the handlers merge those sides per car.
    /// </summary>
    private void SetupTrigger(string triggerName, TrafficTrigger.CarSide side, Vector3 center, Vector3 size)
    {
        GameObject gameObject = new GameObject(triggerName);
        base.gameObject.AddChildResetPRS(gameObject);
        gameObject.layer = base.gameObject.layer;
        BoxCollider boxCollider = gameObject.GetOrAddComponent<BoxCollider>();
        boxCollider.center = center;
        boxCollider.size = size;
        boxCollider.isTrigger = true;
        TrafficTrigger trafficTrigger = gameObject.AddComponent<TrafficTrigger>();
        trafficTrigger.carSide = side;
        trafficTrigger.OnCarEnter += this.DoOnCarAdded;
        trafficTrigger.OnCarExit += this.DoOnCarRemoved;
    }

    private void OnPostUpdate()
    {
        // Nothing is updated for a car that has finished the race, not even the timers.
        if (RaceGameCtx.IsCarFinished(this.m_racerCar))
        {
            return;
        }
        float deltaTime = Time.deltaTime;
        if (this.m_collisionTimeout > 0f)
        {
            this.m_collisionTimeout -= deltaTime;
            // Snapping to -1 on reaching zero keeps the idle value negative, which the < 0 and > 0
            // tests rely on.
            if (this.m_collisionTimeout <= 0f)
            {
                this.m_collisionTimeout = -1f;
            }
        }
        if (this.m_trickComboTimer > 0f)
        {
            this.m_trickComboTimer -= deltaTime;
            if (this.m_trickComboTimer <= 0f)
            {
                this.m_trickComboTimer = -1f;
                // When the combo window runs out the chain is dropped, so the next completed trick
                // starts again at its base reward.
                this.m_comboTricks.Clear();
            }
        }
        GlobalParams instance = GlobalParams.instance;
        float curSpeedKPH = this.m_racerCar.baseCar.curSpeedKPH;
        // Tricks are allowed only with no collision and no post-collision window running.
        bool flag = !this.m_hasCollision && this.m_collisionTimeout < 0f;
        // Below minSpeedKPH every running trick is cancelled on each frame, but only when no
        // collision is blocking tricks.
        if (flag && curSpeedKPH < instance.tricks.minSpeedKPH)
        {
            flag = false;
            this.CancelAllTricks();
        }
        int num = 0;
        // The index advances only when nothing was removed, so the element that slides into the
        // removed slot is still checked.
        while (num < this.m_nearCars.size)
        {
            TrafficCarInfo info = this.m_nearCars[num];
            if (!this.ValidateCarInfo(info))
            {
                this.m_nearCars.RemoveAt(num);
            }
            else
            {
                num++;
            }
        }
        if (flag)
        {
            for (int i = 0; i < this.m_nearCars.size; i++)
            {
                TrafficCarInfo trafficCarInfo = this.m_nearCars[i];
                CarXAIApi.CarType carType = trafficCarInfo.car.carType;
                // Slipstream is checked against every car type but the player; side-close skips
                // police and dummy cars.
                if (carType != CarXAIApi.CarType.Player)
                {
                    this.CheckSlipStream(trafficCarInfo);
                }
                if (carType != CarXAIApi.CarType.PoliceAI && carType != CarXAIApi.CarType.DummyCar)
                {
                    this.CheckSideClose(trafficCarInfo);
                }
            }
        }
        int num2 = 0;
        while (num2 < this.m_currentTricks.Count)
        {
            TrickInfo trickInfo = this.m_currentTricks[num2];
            // Slipstream tricks are skipped here: SlipStreamBonusCalculation advances their timer
            // and they end only by cancellation.
            if (trickInfo.type == TrickType.SlipStream)
            {
                num2++;
            }
            else
            {
                trickInfo.timer -= deltaTime;
                // A trick completes once it has run minTrickTimeSec; Drift tricks count down here
                // but never complete this way.
                if (trickInfo.timer <= 0f && trickInfo.type != TrickType.Drift)
                {
                    this.m_currentTricks.RemoveAt(num2);
                    // Added to the chain before the reward loop, so the loop and comboCount
                    // include this trick.
                    this.m_comboTricks.Add(trickInfo);
                    this.m_trickComboTimer = instance.tricks.trickComboTime;
                    GlobalParams.TrickInfo info2 = instance.tricks.GetInfo(trickInfo.type);
                    GlobalParams.TrickInfo info3 = instance.tricks.GetInfo(TrickType.SideClose);
                    float oppositeTrickK = instance.tricks.oppositeTrickK;
                    float withDriftTrickK = instance.tricks.withDriftTrickK;
                    trickInfo.isDrift = this.IsDrift();
                    trickInfo.isOpposite = this.m_racerCar.baseCar.positionOnTrack.isInOppositeWay;
                    trickInfo.comboCount = this.comboTrickCount;
                    // num3 is the reward of the current step of the chain, starting from the base
                    // reward of the trick just completed.
                    float num3 = info2.baseRewardNitro;
                    // The booster value at completion time is stored, so finalNitro is fixed for
                    // this trick.
                    trickInfo.nitroBooster = this.m_racerCar.nitro.booster;
                    trickInfo.totalComboRewardNitro = 0f;
                    // Example: base 10, chain [SideClose opposite, SideClose], SideClose
                    // comboRewardMult 2, oppositeTrickK 1.5, no drift. Step one adds 10 × 1.5 = 15
                    // and num3 becomes 20; step two adds 20, for a total of 35.
                    int j = 0;
                    // num4 counts consecutive SideClose entries. Once a run passes comboStepsMax,
                    // the rest of that run neither adds reward nor grows num3; any other type
                    // resets the run.
                    int num4 = 0;
                    int count = this.m_comboTricks.Count;
                    while (j < count)
                    {
                        TrickInfo trickInfo2 = this.m_comboTricks[j];
                        if (trickInfo2.type == TrickType.SideClose)
                        {
                            num4++;
                        }
                        else
                        {
                            num4 = 0;
                        }
                        if (num4 <= info3.comboStepsMax)
                        {
                            trickInfo.totalComboRewardNitro += num3 * (trickInfo2.isOpposite ? oppositeTrickK : 1f) * (trickInfo2.isDrift ? withDriftTrickK : 1f);
                            GlobalParams.TrickInfo info4 = instance.tricks.GetInfo(trickInfo2.type);
                            num3 *= info4.comboRewardMult;
                        }
                        j++;
                    }
                    if (trickInfo.car1 != null)
                    {
                        // Completed keeps this car from starting the same trick again while it
                        // stays tracked.
                        trickInfo.car1.SetTrickState(trickInfo.type, TrickState.Completed);
                    }
                    if (trickInfo.car2 != null)
                    {
                        trickInfo.car2.SetTrickState(trickInfo.type, TrickState.Completed);
                    }
                    if (this.TrickComboEvent != null)
                    {
                        this.TrickComboEvent(trickInfo);
                    }
                    if (this.TrickCompletedEvent != null)
                    {
                        this.TrickCompletedEvent(trickInfo);
                    }
                }
                else
                {
                    num2++;
                }
            }
        }
    }

    private bool IsDrift()
    {
        return this.m_driftController != null && this.m_driftController.isDrift;
    }

    private bool ValidateCarInfo(TrafficCarInfo info)
    {
        return info.car != null;
    }

    private TrickInfo FindTrickFor(TrafficCarInfo info, TrickType type)
    {
        for (int i = 0; i < this.m_currentTricks.Count; i++)
        {
            TrickInfo trickInfo = this.m_currentTricks[i];
            if ((trickInfo.type == type && trickInfo.car1 == info) || trickInfo.car2 == info)
            {
                return trickInfo;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches the pair in either order.
    /// </summary>
    private TrickInfo FindTrickFor(TrafficCarInfo info1, TrafficCarInfo info2, TrickType type)
    {
        for (int i = 0; i < this.m_currentTricks.Count; i++)
        {
            TrickInfo trickInfo = this.m_currentTricks[i];
            if (trickInfo.type == type && ((trickInfo.car1 == info1 && trickInfo.car2 == info2) || (trickInfo.car1 == info2 && trickInfo.car2 == info1)))
            {
                return trickInfo;
            }
        }
        return null;
    }

    /// <summary>
    /// Removes only the first match and sets both cars back to None, so they can start this trick
    /// again.
    /// </summary>
    private void CancelTrickFor(TrafficCarInfo info, TrickType type)
    {
        for (int i = 0; i < this.m_currentTricks.Count; i++)
        {
            TrickInfo trickInfo = this.m_currentTricks[i];
            if (trickInfo.type == type && (trickInfo.car1 == info || trickInfo.car2 == info))
            {
                if (trickInfo.car1 != null)
                {
                    trickInfo.car1.SetTrickState(type, TrickState.None);
                }
                if (trickInfo.car2 != null)
                {
                    trickInfo.car2.SetTrickState(type, TrickState.None);
                }
                this.m_currentTricks.RemoveAt(i);
                break;
            }
        }
    }

    private void CancelTrickFor(TrafficCarInfo info1, TrafficCarInfo info2, TrickType type)
    {
        for (int i = 0; i < this.m_currentTricks.Count; i++)
        {
            TrickInfo trickInfo = this.m_currentTricks[i];
            if (trickInfo.type == type && ((trickInfo.car1 == info1 && trickInfo.car2 == info2) || (trickInfo.car1 == info2 && trickInfo.car2 == info1)))
            {
                if (trickInfo.car1 != null)
                {
                    trickInfo.car1.SetTrickState(type, TrickState.None);
                }
                if (trickInfo.car2 != null)
                {
                    trickInfo.car2.SetTrickState(type, TrickState.None);
                }
                this.m_currentTricks.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Ends the combo chain; TrickFailedEvent fires only while a collision is in progress.
    /// </summary>
    public void ResetMultipliers()
    {
        this.m_trickComboTimer = -1f;
        this.m_comboTricks.Clear();
        if (this.m_hasCollision && this.TrickFailedEvent != null)
        {
            this.TrickFailedEvent();
        }
    }

    private void BeginTrick(TrickType type, TrafficCarInfo info1, TrafficCarInfo info2)
    {
        GlobalParams.TrickInfo info3 = GlobalParams.instance.tricks.GetInfo(type);
        TrickInfo trickInfo = new TrickInfo();
        trickInfo.id = this.m_globalTrickId++;
        // The timer starts at the trick's minimum duration and counts down in OnPostUpdate.
        trickInfo.timer = info3.minTrickTimeSec;
        trickInfo.type = type;
        trickInfo.car1 = info1;
        trickInfo.car2 = info2;
        if (info1 != null)
        {
            // Marking cars InProgress makes the check methods take their running branch on the
            // next frame.
            info1.SetTrickState(type, TrickState.InProgress);
        }
        if (info2 != null)
        {
            info2.SetTrickState(type, TrickState.InProgress);
        }
        this.m_currentTricks.Add(trickInfo);
    }

    /// <summary>
    /// Starts when the car is in the front trigger; while it stays there, reward accrues each
    /// frame; once it leaves, the trick is cancelled and the car's state goes back to None.
    /// </summary>
    private void CheckSlipStream(TrafficCarInfo info)
    {
        TrickState trickState = info.GetTrickState(TrickType.SlipStream);
        if (trickState == TrickState.None)
        {
            TrickInfo trickInfo = this.FindTrickFor(info, TrickType.SlipStream);
            if (trickInfo == null)
            {
                if ((info.carSide & TrafficTrigger.CarSide.AtFront) == TrafficTrigger.CarSide.AtFront)
                {
                    this.BeginTrick(TrickType.SlipStream, info, null);
                }
            }
        }
        else if (trickState == TrickState.InProgress)
        {
            TrickInfo trickInfo2 = this.FindTrickFor(info, TrickType.SlipStream);
            if (trickInfo2 != null)
            {
                if ((info.carSide & TrafficTrigger.CarSide.AtFront) != TrafficTrigger.CarSide.AtFront)
                {
                    this.CancelTrickFor(info, TrickType.SlipStream);
                    return;
                }
                this.SlipStreamBonusCalculation(trickInfo2);
            }
        }
    }

    /// <summary>
    /// Example: minTrickTimeSec 2, comboRewardMult 0.5, comboRewardMaxMult 3, baseRewardNitro 4. At
    /// 7 s of slipstream the timer is -5, f = 5 - 2 = 3, the multiplier is 1.5, and the frame adds
    /// dt × 4 × 1.5.
    /// </summary>
    private void SlipStreamBonusCalculation(TrickInfo trickInfo)
    {
        GlobalParams.TrickInfo trickSlipStream = GlobalParams.instance.tricks.trickSlipStream;
        float deltaTime = Time.deltaTime;
        trickInfo.timer -= deltaTime;
        if (trickInfo.timer < 0f)
        {
            float f = -trickInfo.timer - trickSlipStream.minTrickTimeSec;
            float num = Mathf.Floor(f);
            float num2 = num * trickSlipStream.comboRewardMult;
            // While f is below 1 the floor gives 0 or less, so the clamp holds the multiplier at
            // 1.
            num2 = Mathf.Clamp(num2, 1f, trickSlipStream.comboRewardMaxMult);
            float num3 = deltaTime * trickSlipStream.baseRewardNitro * num2;
            trickInfo.totalComboRewardNitro += num3;
            if (this.SlipStreamTrickEvent != null)
            {
                this.SlipStreamTrickEvent(trickInfo, num3);
            }
        }
    }

    /// <summary>
    /// Starts when the car is in a side trigger, or in any trigger while drifting. It is cancelled
    /// when the car leaves every trigger, or when, not drifting, it is out of both side triggers.
    /// </summary>
    private void CheckSideClose(TrafficCarInfo info)
    {
        TrickState trickState = info.GetTrickState(TrickType.SideClose);
        if (trickState == TrickState.None)
        {
            TrickInfo trickInfo = this.FindTrickFor(info, TrickType.SideClose);
            if (trickInfo == null)
            {
                if ((info.carSide & TrafficTrigger.CarSide.AtSide) != TrafficTrigger.CarSide.NoSide || (this.IsDrift() && info.carSide != TrafficTrigger.CarSide.NoSide))
                {
                    this.BeginTrick(TrickType.SideClose, info, null);
                }
            }
        }
        else if (trickState == TrickState.InProgress)
        {
            TrickInfo trickInfo2 = this.FindTrickFor(info, TrickType.SideClose);
            if (trickInfo2 != null && (info.carSide == TrafficTrigger.CarSide.NoSide || (!this.IsDrift() && (info.carSide & TrafficTrigger.CarSide.AtSide) == TrafficTrigger.CarSide.NoSide)))
            {
                this.CancelTrickFor(info, TrickType.SideClose);
            }
        }
    }

    private void CheckOvertake(TrafficCarInfo info)
    {
        TrickState trickState = info.GetTrickState(TrickType.Overtaking);
        if (trickState == TrickState.None)
        {
            TrickInfo trickInfo = this.FindTrickFor(info, TrickType.Overtaking);
            if (trickInfo == null && (info.carSide & TrafficTrigger.CarSide.AtRear) == TrafficTrigger.CarSide.AtRear && info.GetTrickState(TrickType.SideClose) == TrickState.InProgress)
            {
                this.BeginTrick(TrickType.Overtaking, info, null);
            }
        }
        else if (trickState == TrickState.InProgress)
        {
            TrickInfo trickInfo2 = this.FindTrickFor(info, TrickType.Overtaking);
            if (trickInfo2 != null && (info.carSide & TrafficTrigger.CarSide.AtRear) != TrafficTrigger.CarSide.AtRear)
            {
                this.CancelTrickFor(info, TrickType.SlipStream);
            }
        }
    }

    private void CheckBox(TrafficCarInfo info1, TrafficCarInfo info2)
    {
        TrickState trickState = info1.GetTrickState(TrickType.Box);
        TrickState trickState2 = info2.GetTrickState(TrickType.Box);
        if (trickState == TrickState.None && trickState2 == TrickState.None)
        {
            TrickInfo trickInfo = this.FindTrickFor(info1, info2, TrickType.Box);
            if (trickInfo == null)
            {
                TrafficTrigger.CarSide carSide = info1.carSide & TrafficTrigger.CarSide.AtSide;
                TrafficTrigger.CarSide carSide2 = info2.carSide & TrafficTrigger.CarSide.AtSide;
                if (carSide != TrafficTrigger.CarSide.NoSide && carSide2 != TrafficTrigger.CarSide.NoSide && carSide != carSide2)
                {
                    this.BeginTrick(TrickType.Box, info1, info2);
                }
            }
        }
        else if (trickState == TrickState.InProgress && trickState2 == TrickState.InProgress)
        {
            TrickInfo trickInfo2 = this.FindTrickFor(info1, info2, TrickType.Box);
            if (trickInfo2 != null)
            {
                TrafficTrigger.CarSide carSide3 = info1.carSide & TrafficTrigger.CarSide.AtSide;
                TrafficTrigger.CarSide carSide4 = info2.carSide & TrafficTrigger.CarSide.AtSide;
                if (carSide3 == TrafficTrigger.CarSide.NoSide || carSide4 == TrafficTrigger.CarSide.NoSide || carSide3 == carSide4)
                {
                    this.CancelTrickFor(info1, info2, TrickType.Box);
                }
            }
        }
    }

    private void CheckWedge(TrafficCarInfo info1, TrafficCarInfo info2)
    {
        TrickState trickState = info1.GetTrickState(TrickType.Wedge);
        TrickState trickState2 = info2.GetTrickState(TrickType.Wedge);
        if (trickState == TrickState.None && trickState2 == TrickState.None)
        {
            TrickInfo trickInfo = this.FindTrickFor(info1, info2, TrickType.Wedge);
            if (trickInfo == null)
            {
                TrafficTrigger.CarSide carSide = info1.carSide & TrafficTrigger.CarSide.AtFront;
                TrafficTrigger.CarSide carSide2 = info2.carSide & TrafficTrigger.CarSide.AtRear;
                if ((carSide ^ carSide2) != TrafficTrigger.CarSide.NoSide)
                {
                    this.BeginTrick(TrickType.Wedge, info1, info2);
                }
            }
        }
        else if (trickState == TrickState.InProgress && trickState2 == TrickState.InProgress)
        {
            TrickInfo trickInfo2 = this.FindTrickFor(info1, info2, TrickType.Box);
            if (trickInfo2 != null)
            {
                TrafficTrigger.CarSide carSide3 = info1.carSide & TrafficTrigger.CarSide.AtFront;
                TrafficTrigger.CarSide carSide4 = info2.carSide & TrafficTrigger.CarSide.AtRear;
                if ((carSide3 ^ carSide4) == TrafficTrigger.CarSide.NoSide)
                {
                    this.CancelTrickFor(info1, info2, TrickType.Wedge);
                }
            }
        }
    }

    private void DoOnCarAdded(BaseCar car, TrafficTrigger.CarSide side)
    {
        // One entry per car, so a car overlapping several triggers is tracked once.
        TrafficCarInfo trafficCarInfo = this.m_nearCars.Find((TrafficCarInfo x) => x.car == car);
        if (trafficCarInfo == null)
        {
            trafficCarInfo = new TrafficCarInfo
            {
                car = car,
                collider = base.GetComponent<Collider>()
            };
            // The despawn handler is hooked once, when the entry is created.
            car.DespawnEvent += this.OnDespawnEventHandler;
            this.m_nearCars.Add(trafficCarInfo);
        }
        // Example: a car entering the left trigger and then the front one ends up with AtLeftSide
        // | AtFront.
        trafficCarInfo.carSide |= side;
    }

    private void OnDespawnEventHandler(BaseCar car)
    {
        // Unhooks first, then drops the entry if one is still tracked.
        car.DespawnEvent -= this.OnDespawnEventHandler;
        TrafficCarInfo trafficCarInfo = this.m_nearCars.Find((TrafficCarInfo x) => x.car == car);
        if (trafficCarInfo != null)
        {
            this.m_nearCars.Remove(trafficCarInfo);
        }
    }

    private void DoOnCarRemoved(BaseCar car, TrafficTrigger.CarSide side)
    {
        TrafficCarInfo trafficCarInfo = this.m_nearCars.Find((TrafficCarInfo x) => x.car == car);
        if (trafficCarInfo != null)
        {
            // Clears only this trigger's bits; the entry and its trick states stay until despawn
            // or a null car.
            trafficCarInfo.carSide &= ~side;
        }
    }

    /// <summary>
    /// Tracking data for one nearby car: which triggers it overlaps and its state for each trick
    /// type.
    /// </summary>
    public sealed class TrafficCarInfo
    {
        public BaseCar car;

        public Collider collider;

        public TrafficTrigger.CarSide carSide;

        /// <summary>
        /// Indexed by the TrickType value, so it is valid only for types below Count.
        /// </summary>
        public TrickState[] trickState = new TrickState[6];

        public TrickState GetTrickState(TrickType trick)
        {
            return this.trickState[(int)trick];
        }

        public void SetTrickState(TrickType trick, TrickState state)
        {
            this.trickState[(int)trick] = state;
        }
    }

    /// <summary>
    /// Completed blocks the car from starting the same trick again until CancelAllTricks or
    /// CancelTrickFor resets the state.
    /// </summary>
    public enum TrickState
    {
        None,
        InProgress,
        Completed
    }

    /// <summary>
    /// Values 0 to 5 index TrafficCarInfo.trickState and the loop in CancelAllTricks; None = 10
    /// lies outside that range and marks an unset type.
    /// </summary>
    public enum TrickType
    {
        Overtaking,
        SlipStream,
        SideClose,
        Box,
        Wedge,
        Drift,
        Count,
        None = 10
    }

    public sealed class TrickInfo
    {
        public int id;

        public TrickType type = TrickType.None;

        /// <summary>
        /// Counts down from minTrickTimeSec; for slipstream, negative values measure time past that
        /// minimum.
        /// </summary>
        public float timer = -1f;

        /// <summary>
        /// Null for Drift tricks; car2 is set only for tricks involving two cars.
        /// </summary>
        public TrafficCarInfo car1;

        public TrafficCarInfo car2;

        /// <summary>
        /// Set at completion and read when later tricks in the chain sum their rewards.
        /// </summary>
        public bool isDrift;

        public bool isOpposite;

        public int comboCount;

        /// <summary>
        /// For a completed trick, the reward summed over the chain; for a slipstream trick, the
        /// running total added so far.
        /// </summary>
        public float totalComboRewardNitro;

        /// <summary>
        /// Defaults to 1, so finalNitro equals the total until a booster is captured at completion.
        /// </summary>
        public float nitroBooster = 1f;

        public float finalNitro
        {
            get
            {
                return this.totalComboRewardNitro * this.nitroBooster;
            }
        }

        /// <summary>
        /// True exactly for the two types that OnPostUpdate never completes by timer.
        /// </summary>
        public bool isCanBeLong
        {
            get
            {
                return this.type == TrickType.SlipStream || this.type == TrickType.Drift;
            }
        }
    }
}
