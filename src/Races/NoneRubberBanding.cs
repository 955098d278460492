/*
 * Baseline rival pace adjustment that makes no adjustment. Init sets the AI agent's skill from the
 * behaviour model and lifts the throttle cap, and Update does nothing. The protected helpers let
 * subclasses find the player car, measure track progress and the predicted gap, and cap throttle
 * and nitro.
 */
using UnityEngine;
using DB.Meta;

namespace Races
{
    /// <summary> Без подстройки: соперник едет со своим базовым умением </summary>
    public class NoneRubberBanding : IRubberBanding
    {
        protected readonly RacerCar m_car;
        protected RivalsBehaviourModelMeta m_behaviourModel;

        public bool active { get; set; }

        public NoneRubberBanding(RacerCar car)
        {
            m_car = car;
            active = true;
        }

        public virtual void Init(RivalsBehaviourModelMeta behaviourModel, AnimationCurve targetCurve)
        {
            m_behaviourModel = behaviourModel;
            var agent = m_car.baseCar.aiAgent;
            // A null model falls back to skill 1.
            agent.skill = behaviourModel != null ? behaviourModel.baseSkill : 1f;
            agent.maxThrottle = 1f;
        }

        public virtual void Update(float deltaTime)
        {
        }

        protected static RacerCar GetPlayer()
        {
            var ctx = RaceGameCtx.instance;
            // Returns null when there is no race context or no player car, so callers must check
            // before using the result.
            return ctx != null && ctx.playerCar != null ? ctx.playerCar.racerCar : null;
        }

        protected static float GetProgress(RacerCar car)
        {
            var ctx = RaceGameCtx.instance;
            float length = ctx != null ? ctx.levelLength : 0f;
            // With no context or a non-positive level length, progress is 0 instead of a division
            // by zero.
            if (length <= 0f)
            {
                return 0f;
            }
            return Mathf.Clamp01(car.baseCar.positionOnTrack.distanceFromStart / length);
        }

        /// <summary> Дистанция соперника относительно игрока с учётом прогноза (м), плюс - впереди игрока </summary>
        protected float GetDistanceToPlayer(RacerCar player)
        {
            // Each car's position is pushed forward by speed times the prediction time. For
            // example, with prediction 0.5 s, a rival at 100 m doing 20 m/s and a player at 95 m
            // doing 30 m/s both project to 110 m, so the gap is 0.
            float prediction = DB.Globals.GlobalParams.instance.rubberBandingParams.prediction;
            float mine = m_car.baseCar.positionOnTrack.distanceFromStart + m_car.baseCar.state.speedMPS * prediction;
            float his = player.baseCar.positionOnTrack.distanceFromStart + player.baseCar.state.speedMPS * prediction;
            return mine - his;
        }

        protected void SetThrottle(float throttle, bool useNitro)
        {
            // The throttle is clamped to 0..1.
            m_car.baseCar.aiAgent.maxThrottle = Mathf.Clamp01(throttle);
            // Nitro is only ever switched off here. Passing true leaves nitro in its current state
            // and does not activate it.
            if (m_car.nitro != null && !useNitro)
            {
                m_car.nitro.activated = false;
            }
        }
    }
}
