/*
 * A three-state cop AI that chases one racer car. Machine owns one Pursuit, one Attack and one
 * Retreat instance and swaps between them, running the old state's Exit before the new state's
 * Enter. Setting a racer starts Pursuit, and clearing it leaves no state. Each frame, Update lets
 * the current state pick a transition, while GetTargetInput lets it shape the lateral target,
 * timing and extra brake that the cop's AI agent follows. Pursuit may roll into Attack while the
 * cop sits beside the racer's rear. Attack steers into the racer until an exit condition sends it
 * to Retreat. Retreat holds a wider side gap until the cop leaves a narrower zone and goes back to
 * Pursuit.
 */
using DB.Enums;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CopBehaviour
{
    /// <summary>
    /// Shared base for the cop states. It reads the cop and racer through the owning Machine, so
    /// all three states see the same pair. It also supplies distance helpers: Z is the along-track
    /// axis, predicted from speed, and X is the cross-track axis.
    /// </summary>
    public abstract class BaseState : IState
    {
        private Machine m_machine;

        public BaseState(Machine machine)
        {
            m_machine = machine;
        }


        /// <summary>
        /// Both forward to the machine, so they follow a racer change at once; racer may be null
        /// when no chase is running.
        /// </summary>
        public CopCar   cop    { get { return m_machine.cop; } }
        public RacerCar racer  { get { return m_machine.racer; } }

        public virtual void Enter()
        {
        }

        public virtual void Exit()
        {
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// True only while the machine has a racer; this is the condition the target-input helpers
        /// below depend on.
        /// </summary>
        public virtual bool HasTargetInput()
        {
            return m_machine.racer != null;
        }

        /// <summary>
        /// Baseline that the states override and start from: it targets the racer by uid and keeps
        /// the cop's current X, so a state changes only the fields it needs.
        /// </summary>
        public virtual CarXAIApi.CarTargetInput GetTargetInput()
        {
            return new CarXAIApi.CarTargetInput{
                uid = cop.baseCar.aiAgent.uid, 
                targetUid = racer.baseCar.aiAgent.uid, 
                targetX = cop.baseCar.positionOnTrack.pos2dX, 
                targetT = 1000.0f, 
                targetV = 1000.0f,
                extraBrake = 0.0f
            };
        }

        public virtual bool InAttack()
        {
            return false;
        }

        protected void ChangeState(IState newState)
        {
            m_machine.ChangeState(newState);
        }

        protected Machine machine
        {
            get{ return m_machine; }
        }

        /// <summary>
        /// Predicts both cars linearly predT seconds ahead and returns the gap from the cop's front
        /// to the racer's rear. For example, cop Z 0 and racer Z 10, both at speed 20 with predT
        /// 0.5, give predicted Z 10 and 20; with racer rear 2 and cop front 2 the result is
        /// (20-2)-(10+2)=6. It is negative once the cop's nose passes the racer's rear.
        /// </summary>
        protected float GetCopToRacerDistance(float predT)
        {
            BaseCar copCar = cop.baseCar;
            BaseCar racerCar = racer.baseCar;
            float copPredZ = copCar.positionOnTrack.pos2dZ + copCar.positionOnTrack.speed2dZ * predT;
            float racerPredZ = racerCar.positionOnTrack.pos2dZ + racerCar.positionOnTrack.speed2dZ * predT;
            return (racerPredZ - racerCar.lengthRear) - (copPredZ + copCar.lengthFront);
        }

        /// <summary>
        /// Mirror of the above: the gap from the racer's front to the cop's rear, positive only
        /// when the cop is wholly ahead. When both helpers are negative, the cars overlap
        /// lengthwise.
        /// </summary>
        protected float GetRacerToCopDistance(float predT)
        {
            BaseCar copCar = cop.baseCar;
            BaseCar racerCar = racer.baseCar;
            float copPredZ = copCar.positionOnTrack.pos2dZ + copCar.positionOnTrack.speed2dZ * predT;
            float racerPredZ = racerCar.positionOnTrack.pos2dZ + racerCar.positionOnTrack.speed2dZ * predT;
            return (copPredZ - copCar.lengthRear) - (racerPredZ + racerCar.lengthFront);   
        }

        /// <summary>
        /// Positive when the cop is on the +X side of the racer; the states use its sign to pick a
        /// side.
        /// </summary>
        protected float GetDeltaX()
        {
            return cop.baseCar.positionOnTrack.pos2dX - racer.baseCar.positionOnTrack.pos2dX;
        }

        /// <summary>
        /// Looks only at the 0.5 s prediction and brakes only when the cop is further ahead than
        /// desired. It compares the signed squared speed difference with a threshold that falls as
        /// the excess grows. Example: real -1 and desired -3 give excess 2, factor max(0.1,
        /// 0.04)=0.1 and threshold -0.2. A cop 1 faster gives 1 &gt; -0.2, so it brakes; a cop 1
        /// slower gives -1, so it does not. Equal speeds also brake, since 0 &gt; -0.2.
        /// </summary>
        protected bool IsNeedBrake(float desiredRacerToCopDistance)
        {
            bool isNeedBrake = false;

            float realRacerToCopDistance = GetRacerToCopDistance(0.5f);
            if (realRacerToCopDistance > desiredRacerToCopDistance)
            {
                var dSpeed = cop.baseCar.positionOnTrack.speed2dZ - racer.baseCar.positionOnTrack.speed2dZ; 
                var copKineticEnergy = dSpeed * dSpeed * Mathf.Sign(dSpeed);
                    
                float lerpedBrakeDelta = Mathf.Max(0.1f, (realRacerToCopDistance - desiredRacerToCopDistance) * 0.02f);
                var useBreakPotentialEnergy = -(realRacerToCopDistance - desiredRacerToCopDistance) * lerpedBrakeDelta;

                isNeedBrake = copKineticEnergy > useBreakPotentialEnergy;
            }

            return isNeedBrake;
        }

        /// <summary>
        /// All three checks must pass: each lengthwise gap at predT is at most its maximum, and the
        /// side gap between bodies, which is the centre distance minus both half widths, is at most
        /// xIntervalMax. The X check uses current positions, not predicted ones. Passing 0 for both
        /// lengthwise maxima requires the cars to overlap or touch lengthwise.
        /// </summary>
        protected bool IsCopInZone(float predT, float copToRacerDistanceMax, float racerToCopDistanceMax, float xIntervalMax)
        {
            float copToRacerDistance = GetCopToRacerDistance(predT);
            if (copToRacerDistance > copToRacerDistanceMax)
            {
                return false;
            }

            float racerToCopDistance = GetRacerToCopDistance(predT);
            if (racerToCopDistance > racerToCopDistanceMax)
            {
                return false;
            }

            float deltaX = GetDeltaX();
            float intervalX = Mathf.Abs(deltaX);
            float halfsize = (cop.baseCar.widthHalf + racer.baseCar.widthHalf);
            if (intervalX - halfsize > xIntervalMax)
            {
                return false;
            }

            return true;
        }

        private static void LogState(BaseState state, string message)
        {
            Debug.Log(string.Format("{0} : {1}", state.GetType(), message));
        }
    }

    public sealed class Pursuit : BaseState
    {
        public Pursuit(Machine machine)
            : base(machine)
        {
        }

        /// <summary>
        /// Rolls new parameters on every entry. It saves the powerup flag so Exit can restore it,
        /// because Update overwrites the flag every frame. m_firstAttack lets the first zone entry
        /// roll at once instead of waiting m_timeToAttack.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            Randomize();

            m_timeToAttackCounter = 0.0f;
            m_powerupStored = cop.powerupActive;
            m_firstAttack = true;
        }

        public override void Exit()
        {
            base.Exit();
            cop.powerupActive = m_powerupStored;
        }

        /// <summary>
        /// When the cop's front is predicted within 1 of the racer's rear, or past it, or the two
        /// are on opposite sides of the track, it steers to the racer's X. Once the cop is not
        /// wholly ahead, it adds a side offset on the cop's current side. Example: racer X 0, cop X
        /// -2, half widths 1 and 1, interval 1 give offset -3, so targetX is -3; with maxSideVel 2,
        /// targetT is 1/2+3=3.5. Mathf.Sign(0) is 1, so an exactly aligned cop goes to +X.
        /// </summary>
        public override CarXAIApi.CarTargetInput GetTargetInput()
        {
            CarXAIApi.CarTargetInput copTargetInput = base.GetTargetInput();
            
            BaseCar copCar = cop.baseCar;
            BaseCar racerCar = racer.baseCar;

            float copPredToRacerDistance = GetCopToRacerDistance(0.5f);
            bool isDifferentSidesOnTrack = copCar.positionOnTrack.isInOppositeWay != racerCar.positionOnTrack.isInOppositeWay;
            if (copPredToRacerDistance < 1 || isDifferentSidesOnTrack)
            {
                float deltaX = GetDeltaX();

                float targetOffset = 0.0f;
                float racerToCopPredDistance = GetRacerToCopDistance(0.5f);
                if (racerToCopPredDistance < 0.0f)
                {
                    targetOffset += (racerCar.widthHalf + copCar.widthHalf + m_targetIntervalX) * Mathf.Sign(deltaX);
                }
            
                copTargetInput.targetX = racerCar.positionOnTrack.pos2dX + targetOffset;
                copTargetInput.targetT = Mathf.Abs(copCar.positionOnTrack.pos2dX - copTargetInput.targetX) / copCar.aiAgent.maxSideVel + 3.0f;
            }

            // The desired distance is negative, so the cop brakes when it drifts ahead of its
            // chosen overlap with the racer.
            if (IsNeedBrake(m_desiredRacerToCopDistance))
            {
                copTargetInput.extraBrake = 1.0f;
            }

            return copTargetInput;
        }

        /// <summary>
        /// Both lengthwise limits are negative, so at 0.3 s ahead the cop must overlap the racer's
        /// flank near its rear, with a side gap of at most 3. The counter accumulates only while
        /// the cop stays in that zone and resets on leaving it. Each time it reaches
        /// m_timeToAttack, Random.value is compared with m_attackChance. A chance of 1 always
        /// attacks, and 0 (Passive) skips the roll entirely.
        /// </summary>
        public override void Update()
        {
            base.Update();

            float racerRearZ = -racer.baseCar.lengthRear * 0.5f;
            float racerCenterZ = -(racer.baseCar.lengthRear + racer.baseCar.lengthFront * 0.5f);
            bool isCopInAttackZone = IsCopInZone(0.3f, racerRearZ, racerCenterZ, 3.0f);
            if (m_attackChance > 0.0f && isCopInAttackZone)
            {
                m_timeToAttackCounter += Time.deltaTime;
                if (m_timeToAttackCounter >= m_timeToAttack || m_firstAttack)
                {
                    m_timeToAttackCounter = 0.0f;
                    m_firstAttack = false;

                    if (Random.value <= m_attackChance)
                    {
                        ChangeState(machine.attack);
                    }
                }
            }
            else
            {
                m_timeToAttackCounter = 0.0f;
            }

            // The powerup stays on unless the racer's nitro is active. With nitro on, it stays on
            // only while the cop's front is predicted more than 5 behind the racer's rear.
            cop.powerupActive = !racer.nitro.activated || (GetCopToRacerDistance(0.5f) > 5.0f); 
        }

        /// <summary>
        /// Any behaviourType not listed leaves the three fields as they were. The desired distance
        /// is always negative, so the cop aims to overlap the racer lengthwise. For example, racer
        /// length 4 and cop rear 2 give a value between -6 and -2.
        /// </summary>
        private void Randomize()
        {
            switch (machine.behaviourType)
            {
            case CopBehaviourType.Passive:
                m_timeToAttack = float.MaxValue;
                m_targetIntervalX = Random.Range(1.5f, 3.0f);
                m_attackChance = 0.0f;
                break; 
            case CopBehaviourType.Normal:
                m_timeToAttack = Random.Range(1.0f, 2.0f);
                m_targetIntervalX = Random.Range(0.5f, 1.5f);
                m_attackChance = 0.5f;
                break;
            case CopBehaviourType.Agressive:
                m_timeToAttack = Random.Range(0.5f, 1.0f);
                m_targetIntervalX = 0.0f;
                m_attackChance = 1.0f;
                break;
            }

            m_desiredRacerToCopDistance = Random.Range(-(racer.baseCar.length + cop.baseCar.lengthRear), -cop.baseCar.lengthRear);
        }

        private float m_targetIntervalX;
        private float m_desiredRacerToCopDistance;
        private float m_timeToAttack;
        private float m_attackChance;
        private float m_timeToAttackCounter;
        private bool  m_powerupStored;
        private bool  m_firstAttack;
    }

    public sealed class Attack : BaseState
    {
        public Attack(Machine machine)
            : base(machine)
        {
        }

        /// <summary>
        /// Snapshots the current lengthwise position as the brake reference, so the cop holds it
        /// during the attack. m_targetXSign points from the cop toward the racer: a cop at +X gives
        /// deltaX &gt; 0 and a sign of -1. The impact timer counts down only after the first hit on
        /// this racer.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            m_desiredRacerToCopDistance = GetRacerToCopDistance(0.0f);
            m_targetXSign = -Mathf.Sign(GetDeltaX());
            m_impactTimer = UnityEngine.Random.Range(0.4f, 6.0f);
            m_impactTimerStarted = false;

            cop.baseCar.CollisionEnterEvent += OnCollisionEnterEvent;
        }

        /// <summary>
        /// GetComponent returns null for anything without a RacerCar, so only contact with the
        /// pursued racer starts the timer.
        /// </summary>
        private void OnCollisionEnterEvent(Collision collInfo)
        {
            if (!m_impactTimerStarted && racer == collInfo.gameObject.GetComponent<RacerCar>())
            {
                m_impactTimerStarted = true;
            }
        }

        /// <summary>
        /// Clearing forceSteer hands steering back to the target X used by the other states; the
        /// handler removed here is the one Enter added.
        /// </summary>
        public override void Exit()
        {
            base.Enter();
            cop.baseCar.aiAgent.forceSteer = null;
            cop.baseCar.CollisionEnterEvent -= OnCollisionEnterEvent;
        }

        /// <summary>
        /// Forced steer is set to the opposite of m_targetXSign, which is the sign deltaX had on
        /// Enter. It is reapplied on every call until Exit clears it.
        /// </summary>
        public override CarXAIApi.CarTargetInput GetTargetInput()
        {
            CarXAIApi.CarTargetInput copTargetInput = base.GetTargetInput();
            
            cop.baseCar.aiAgent.forceSteer = -m_targetXSign;
            
            if (IsNeedBrake(m_desiredRacerToCopDistance))
            {
                copTargetInput.extraBrake = 1.0f;
            }

            return copTargetInput;
        }

        public override bool InAttack()
        {
            return true;
        }

        /// <summary>
        /// Goes to Retreat when the cop has crossed to the racer's other side, when it leaves the
        /// same zone Pursuit uses, or when the timer runs out after a hit. Example: a cop at X +2
        /// on Enter stores -1, and once deltaX turns negative, Sign gives -1 and the state ends.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (m_impactTimerStarted)
            {
                m_impactTimer -= Time.deltaTime;
            }

            float racerRearZ = -racer.baseCar.lengthRear * 0.5f;
            float racerCenterZ = -(racer.baseCar.lengthRear + racer.baseCar.lengthFront * 0.5f);
            bool isCopInAttackZone = IsCopInZone(0.3f, racerRearZ, racerCenterZ, 3.0f);

            if (m_targetXSign == Mathf.Sign(GetDeltaX()) || 
                isCopInAttackZone == false || 
                m_impactTimerStarted && (m_impactTimer <= 0.0f))
            {
                ChangeState(machine.retreat);
            }
        }

        private float m_targetXSign;
        private float m_desiredRacerToCopDistance;
        private float m_impactTimer;
        private bool m_impactTimerStarted;
    }

    public sealed class Retreat : BaseState
    {
        public Retreat(Machine machine)
            : base(machine)
        {
        }

        /// <summary>
        /// A new side gap between 2 and 3 is drawn on each entry.
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            Randomize();
        }

        public override void Exit()
        {
            base.Exit();
        }

        /// <summary>
        /// Always targets a side offset on the cop's current side, like Pursuit but with the wider
        /// gap. Example: racer X 0, cop X 1, half widths 1 and 1, gap 2.5 give targetX 4.5.
        /// </summary>
        public override CarXAIApi.CarTargetInput GetTargetInput()
        {
            CarXAIApi.CarTargetInput copTargetInput = base.GetTargetInput();
            
            BaseCar copCar = cop.baseCar;
            BaseCar racerCar = racer.baseCar;

            float deltaX = GetDeltaX();

            float targetOffset = (racerCar.widthHalf + copCar.widthHalf + m_targetIntervalX) * Mathf.Sign(deltaX);
            copTargetInput.targetX = racerCar.positionOnTrack.pos2dX + targetOffset;
            copTargetInput.targetT = Mathf.Abs(copCar.positionOnTrack.pos2dX - copTargetInput.targetX) / copCar.aiAgent.maxSideVel + 3.0f;

            return copTargetInput;
        }

        /// <summary>
        /// Zeros as lengthwise maxima mean the cop stays in the zone only while overlapping the
        /// racer and within m_targetIntervalX sideways. Falling behind, pulling ahead or widening
        /// the gap beyond the interval returns to Pursuit.
        /// </summary>
        public override void Update()
        {
            base.Update();

            bool isCopInAttackZone = IsCopInZone(0.3f, 0.0f, 0.0f, m_targetIntervalX);
            if (!isCopInAttackZone)
            {
                ChangeState(machine.pursuit);
            }
        }

        /// <summary>
        /// Retreat reports as attacking too, so InAttack is true throughout Attack and Retreat.
        /// </summary>
        public override bool InAttack()
        {
            return true;
        }

        private void Randomize()
        {
            m_targetIntervalX = Random.Range(2.0f, 3.0f);
        }

        private float m_targetIntervalX;
    }


    /// <summary>
    /// Supplies the cop's AI agent with external target input. The three states are built once and
    /// reused, so each Enter resets the fields it relies on. The default behaviour type is
    /// Agressive until it is set.
    /// </summary>
    public sealed class Machine : IExternalTargetInputProvider
    {
        public Machine(CopCar cop)
        {
            m_cop = cop;
            pursuit = new Pursuit(this);
            attack = new Attack(this);
            retreat = new Retreat(this);
            behaviourType = CopBehaviourType.Agressive;
        }

        public CopBehaviourType behaviourType { get; set; }

        public CopCar cop
        {
            get
            {
                return m_cop;
            }
        }

        /// <summary>
        /// Acts only on a real change: a new racer restarts Pursuit, exiting the current state
        /// first, and null exits the current state and leaves none. Reassigning the same racer does
        /// nothing.
        /// </summary>
        public RacerCar racer
        {
            get
            {
                return m_racer;
            }
            set
            {
                if (m_racer != value)
                {
                    m_racer = value;

                    if (m_racer != null)
                    {
                        ChangeState(pursuit);
                    }
                    else
                    {
                        ChangeState(null);
                    }
                }
            }
        }

        /// <summary>
        /// Exit runs before the field changes and Enter after it, and null is allowed on either
        /// side. States call this from their own Update, so the old state's Exit runs while its
        /// Update is still executing.
        /// </summary>
        public void ChangeState(IState newState)
        {
            if (m_currentState != null)
            {
                m_currentState.Exit();
            }

            m_currentState = newState;

            if (m_currentState != null)
            {
                m_currentState.Enter();
            }
        }

        /// <summary>
        /// Skips updates when there is no state or no racer, so states can use racer unguarded
        /// here.
        /// </summary>
        public void Update()
        {
            if (m_currentState != null && m_racer != null)
            {
                m_currentState.Update();
            }
        }

        public bool HasTargetInput()
        {
            return m_racer != null && m_currentState != null && m_currentState.HasTargetInput();
        }

        /// <summary>
        /// Assumes a current state exists; HasTargetInput reports when that holds.
        /// </summary>
        public CarXAIApi.CarTargetInput GetTargetInput()
        {
            return m_currentState.GetTargetInput();
        }

        public bool InAttack()
        {
            return m_racer != null && m_currentState != null && m_currentState.InAttack();
        }



        private CopCar   m_cop;
        private RacerCar m_racer;
        private IState m_currentState;

        public readonly Pursuit pursuit;
        public readonly Attack attack;
        public readonly Retreat retreat;
    }
}
