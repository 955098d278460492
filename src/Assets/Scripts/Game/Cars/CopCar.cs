/*
 * Runs a police car that picks a racer to chase and switches between pursuit and traffic control.
 * Awake caches the car components and loads the pursuit distances and powerup perk values from
 * global params. OnSpawn builds the behaviour machine and forces the car out of pursuit. After
 * each base-car update, the target is re-evaluated when there is none or a 3–5 s window has passed
 * outside an attack, pursuit is toggled by track distance, and the machine is updated. Pursuit
 * changes flip the powerup perk and control mode, and keep a global counter of activated cops with
 * matching events.
 */
using System;
using DB.Enums;
using UnityEngine;
using Utils.CustomEvents;

[RequireComponent(typeof(RacerCar))]
public sealed class CopCar : MonoBehaviour {
    /********************************************************************/
    public event Action<CopCar> OnPursuitStateChagnedEvent;
	
    /********************************************************************/
    [NonSerialized] public BaseCar baseCar;
    [NonSerialized] public RacerCar racerCar;

    public bool pursuitActive { [System.Diagnostics.DebuggerStepThrough] get { return m_pursuitActive; } }
    /// <summary>
    /// Before InitBehaviour creates the machine, reads return Normal and writes are dropped.
    /// </summary>
    public CopBehaviourType behaviourType {
        get { return m_behaviourMachine != null ? m_behaviourMachine.behaviourType : CopBehaviourType.Normal; }
        set {
            if(m_behaviourMachine != null) {
                m_behaviourMachine.behaviourType = value;
            }
        }
    }
    /// <summary>
    /// The flag lives in the racer's perk set, and every write re-applies the perks.
    /// </summary>
    public bool powerupActive {
        get { return racerCar.perks.GetPerkActive(CarPerks.Perk.CopPowerUp); }
        set {
            racerCar.perks.SetPerkActive(CarPerks.Perk.CopPowerUp, value);
            racerCar.perks.Apply(false);
        }
    }

    /********************************************************************/
    void Awake() {
        baseCar = this.GetExistingComponent<BaseCar>();
        racerCar = this.GetExistingComponent<RacerCar>();

        // Needs racerCar, so it must come after the component lookups.
        ApplyCopsParams();
    }

    void OnEnable() {
        baseCar.PostUpdateEvent += OnPostUpdate;
    }
	
    void OnDisable() {
        if(baseCar != null) {
            // Force is false, so this only acts if the cop was in pursuit. It then fires events so
            // the global counter and listeners see the deactivation.
            SetPursuitState(false, false, true);
			
            baseCar.PostUpdateEvent -= OnPostUpdate;
        }
    }
	
    void OnSpawn() {
        InitBehaviour();
		
        // Forcing without events resets the perk, the control mode and the target whatever the
        // flag held, and leaves the global counter untouched.
        SetPursuitState(false, true, false);		
    }
    /********************************************************************/
    void InitBehaviour() {
        m_behaviourMachine = new CopBehaviour.Machine(this);
		
        baseCar.aiAgent.SetTargetInputProvider(m_behaviourMachine);
        // UpdateTarget writes to the machine, so the machine must exist before the first
        // GetTarget.
        m_behaviourMachine.racer = GetTarget();
    }


    /********************************************************************/
    RacerCar GetTarget() {
        // The timestamp only moves when the target changes, so once the window has lapsed an
        // unchanged target is re-checked on every call until a different one is picked.
        if(m_target == null || (Time.time - m_updateTargetLast > m_updateTargetTime && !m_behaviourMachine.InAttack())) {
            m_updateTargetTime = UnityEngine.Random.Range(3f, 5f);
			
            UpdateTarget();
        }
		
        return m_target;
    }
	
    void UpdateTarget() {
        CarsManager carsManager = RaceGameCtx.instance.carsManager;

        // Only racers no more than 1 unit behind the player's track Z are eligible.
        float minPosZ = carsManager.playerCar.baseCar.positionOnTrack.pos2dZ - 1.0f;
		
		RacerCar best = m_target;
		
		// With no current target, the first pass picks the plain nearest racer, with no cop-count
		// test and no distance bias.
		if(best == null) {
			carsManager.ForRacerCars(curr => {
				best = GetBestTarget(best, curr, minPosZ, false, false);
			});
		}
		
		// The second pass lets a racer replace the best one if it has fewer cops, or if it is
		// closer than 80% of the best one's distance. Example: with the best at 50 units, a racer
		// at 35 wins (35 < 40) and one at 45 does not.
		carsManager.ForRacerCars(curr => {
			best = GetBestTarget(best, curr, minPosZ, true, true);
		});
		
		if(best != m_target) {
			// Drops this cop from the old target before registering it with the new one, so a
			// racer never keeps a cop that has moved on.
			ReleaseTarget();
			
			m_target = best;
			m_behaviourMachine.racer = m_target;
			if(m_target != null) {
				racerCar.CopyBasePowerFrom(m_target.baseCar);
				
				m_target.AddCop(this);
			}
			
			// Recorded only on a change, and measured against the new random window on later
			// calls.
			m_updateTargetLast = Time.time;
		}
    }
	
	void ReleaseTarget() {
		if(m_target) {
			m_target.RemoveCop(this);
			m_target = null;
			m_behaviourMachine.racer = null;
		}
	}

    void OnPostUpdate() {
        // Skips target, pursuit and machine updates while this car's track position is invalid.
        if(!baseCar.positionOnTrack.valid) {
            return;
        }

        RacerCar racerCar = GetTarget();
        if(!racerCar) {
            SetPursuitState(false, false, true);
        } else {
            float distance = GetDistanceTo(racerCar);
            bool isActive = pursuitActive;

            // Hysteresis: pursuit starts below the activate distance and stops above the
            // deactivate distance, and the state is kept in between. Example: with 50 and 80, a
            // cop at 60 keeps its current state.
            if(!isActive && distance < m_pursuitActivateDistance) {
                SetPursuitState(true, false, true);
            } else if(isActive && distance > m_pursuitDeactivateDistance) {
                SetPursuitState(false, false, true);
            }
        }

        // Null until OnSpawn has run, so the pursuit logic above can run before any behaviour
        // exists.
        if(m_behaviourMachine != null) {
            m_behaviourMachine.Update();
        }
    }

    void ApplyCopsParams() {
        var copsParams = DB.Globals.GlobalParams.instance.copsParams;
        m_pursuitActivateDistance = copsParams.pursuitActivateDistance;
        m_pursuitDeactivateDistance = copsParams.pursuitDeactivateDistance;

        InitPowerup(copsParams);
        // The perk values are stored, but the perk starts switched off.
        powerupActive = false;
    }

    /// <summary>
    /// force re-applies the side effects even when the state is unchanged, and fireEvents decides
    /// whether listeners and the global counter are told. Deactivating also drops the target, so
    /// the next GetTarget picks afresh.
    /// </summary>
    void SetPursuitState(bool active, bool force, bool fireEvents) {
        if(m_pursuitActive != active || force) {
            m_pursuitActive = active;

            if(active) {
                powerupActive = true;

                CarUtils.SetControlAsCop(baseCar);
            } else {
                powerupActive = false;

                CarUtils.SetControlAsTraffic(baseCar);

                ReleaseTarget();
            }

            if(fireEvents) {
                OnPursuitStateChagnedEvent.Call(this);
                if(active) {
                    RaceGameCtx.instance.numberOfCopsActivated++;
                    GlobalEventSystem.GlobalEventSystem<CopActivatedEvent>.Raise(new CopActivatedEvent { isActivated = true, copCar = this});
                } else {
                    var gameCtx = RaceGameCtx.instance;
                    // Clamped so the global counter never goes below zero.
                    gameCtx.numberOfCopsActivated = Mathf.Max(0, gameCtx.numberOfCopsActivated - 1);
                    GlobalEventSystem.GlobalEventSystem<CopActivatedEvent>.Raise(new CopActivatedEvent { isActivated = false, copCar = this});
                    // Raised only when this deactivation brings the count to zero.
                    if(gameCtx.numberOfCopsActivated == 0) {
                        GlobalEventSystem.GlobalEventSystem<AllCopsDeactivatedEvent>.Raise(new AllCopsDeactivatedEvent());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the five powerup values into the CopPowerUp perk. Toggling the perk then turns them
    /// on or off as a set.
    /// </summary>
    void InitPowerup(DB.Globals.GlobalParams.CopsParams copParams) {
        racerCar.perks.SetPerkParamValue(CarPerks.Perk.CopPowerUp, CarPerks.Param.Torque, copParams.powerUpMaxTorque);
        racerCar.perks.SetPerkParamValue(CarPerks.Perk.CopPowerUp, CarPerks.Param.TorqueRPM, copParams.powerUpMaxTorqueRPM);
        racerCar.perks.SetPerkParamValue(CarPerks.Perk.CopPowerUp, CarPerks.Param.MaxClutchTorque, copParams.powerUpMaxClutchTorque);
        racerCar.perks.SetPerkParamValue(CarPerks.Perk.CopPowerUp, CarPerks.Param.RevLimiter, copParams.powerUpRevLimiter);
        racerCar.perks.SetPerkParamValue(CarPerks.Perk.CopPowerUp, CarPerks.Param.FrictionMultiplier, copParams.powerUpFrictionMultiplier);
    }

    /// <summary>
    /// A candidate is skipped if it is null, the same as best, or behind minPosZ. It is also
    /// skipped if it is the player car in police mode, or the race leader when first-rival attacks
    /// are off. `&amp;&amp;` binds tighter than `||`, so the distance test applies even when
    /// compareCopsCount is false.
    /// </summary>
    RacerCar GetBestTarget(RacerCar best, RacerCar curr, float minPosZ, bool compareCopsCount, bool useDistancePriority) {
        if(best == curr || curr == null || curr.baseCar.positionOnTrack.pos2dZ < minPosZ) {
            return best;
        }

        if(CarUtils.IsPlayerCar(curr.baseCar.cachedRacerCar) && RaceGameCtx.IsPoliceMode()) {
            return best;
        }

        if(!DB.Globals.GlobalParams.instance.copsParams.allowFirstRivalAttack) {
            if(!CarUtils.IsPlayerCar(curr)) {
                var racerRaceInfo = RaceGameCtx.instance.raceManager.GetRaceInfo(curr);
                if(racerRaceInfo != null) {
                    if(racerRaceInfo.position == 1) {
                        return best;
                    }
                }
            }
        }

        float useDistancePriorityCoeff = useDistancePriority ? 0.8f : 1f;
        if(best == null || (compareCopsCount && curr.сopsCount < best.сopsCount || (GetDistanceTo(curr) < GetDistanceTo(best) * useDistancePriorityCoeff))) {
            return curr;
        }
        return best;
    }

    float GetDistanceTo(RacerCar car) {
        // Absolute gap along track Z only, ignoring lateral offset.
        return Mathf.Abs(car.baseCar.positionOnTrack.pos2dZ - baseCar.positionOnTrack.pos2dZ);
    }

    /********************************************************************/
    bool m_pursuitActive;

    float m_pursuitActivateDistance;
    float m_pursuitDeactivateDistance;

    /// <summary>
    /// Random 3–5 s window redrawn each time the target is re-evaluated.
    /// </summary>
    float m_updateTargetTime;
    /// <summary>
    /// Time of the last target change, not of the last check.
    /// </summary>
    float m_updateTargetLast;

    CopBehaviour.Machine m_behaviourMachine;
    RacerCar m_target;
}
