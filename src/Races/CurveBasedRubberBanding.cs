/*
 * Throttle control for a rival car: it compares the rival's distance to the player with the target
 * the curve gives at the player's progress, and scales throttle by the gap using GlobalParams
 * rubber banding settings.
 */
using UnityEngine;
using DB.Meta;
using DB.Globals;

namespace Races
{
    /// <summary> Соперник держится на дистанции от игрока, которую задаёт кривая (по прогрессу гонки) </summary>
    public class CurveBasedRubberBanding : NoneRubberBanding
    {
        private AnimationCurve m_targetCurve;

        public CurveBasedRubberBanding(RacerCar car) : base(car)
        {
        }

        public override void Init(RivalsBehaviourModelMeta behaviourModel, AnimationCurve targetCurve)
        {
            base.Init(behaviourModel, targetCurve);
            // A curve passed to Init wins over the behaviour model's curve; with neither, Update
            // keeps full throttle.
            m_targetCurve = targetCurve ?? (behaviourModel != null ? behaviourModel.targetCurve : null);
        }

        public override void Update(float deltaTime)
        {
            var player = GetPlayer();
            if (!active || player == null || m_targetCurve == null)
            {
                SetThrottle(1f, true);
                return;
            }

            var p = GlobalParams.instance.rubberBandingParams;
            float progress = GetProgress(m_car);
            if (!p.throttleCorrectionEnabled || progress > p.throttleMaxProgress)
            {
                SetThrottle(1f, true);
                return;
            }

            float target = m_targetCurve.Evaluate(GetProgress(player));
            float delta = GetDistanceToPlayer(player) - target;
            // Beyond throttleFarDistance, a gap over the target gives throttleScale, and one under
            // it gives full throttle with the second flag set.
            if (Mathf.Abs(delta) > p.throttleFarDistance)
            {
                SetThrottle(delta > 0f ? p.throttleScale : 1f, delta < 0f);
                return;
            }
            // ahead of the target: ease off the throttle, the farther the more
            float k = delta > p.throttleNearDistance ? Mathf.InverseLerp(p.throttleNearDistance, p.throttleFarDistance, delta) : 0f;
            SetThrottle(Mathf.Lerp(1f, p.throttleScale, k), delta < 0f && p.nitroControlEnabled);
        }
    }
}
