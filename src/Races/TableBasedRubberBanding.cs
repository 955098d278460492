/*
 * Adjusts a rival's pace each tick from the behaviour model's table. The rival's predicted lead
 * over the player is measured both as a share of the level length and in seconds at the player's
 * speed. The best matching row's throttle cap, nitro permission and nitro refill rate are then
 * applied.
 */
using System.Collections.Generic;
using UnityEngine;
using DB.Meta;
using DB.Meta.SmallSerializables;

namespace Races
{
    /// <summary> Подстройка соперника по таблице: строки по отставанию игрока (в процентах трассы или в секундах) </summary>
    public class TableBasedRubberBanding : NoneRubberBanding
    {
        private List<RubberBandingTableData> m_table;

        public TableBasedRubberBanding(RacerCar car) : base(car)
        {
        }

        public override void Init(RivalsBehaviourModelMeta behaviourModel, AnimationCurve targetCurve)
        {
            base.Init(behaviourModel, targetCurve);
            m_table = behaviourModel != null ? behaviourModel.table : null;
        }

        public override void Update(float deltaTime)
        {
            var player = GetPlayer();
            // An inactive band, a missing player or an empty table all mean no restriction: full
            // throttle with nitro allowed.
            if (!active || player == null || m_table == null || m_table.Count == 0)
            {
                SetThrottle(1f, true);
                return;
            }

            var ctx = RaceGameCtx.instance;
            // ctx is non-null here because GetPlayer returned a car. The fallback length of 1 only
            // guards the percent division.
            float length = ctx.levelLength > 0f ? ctx.levelLength : 1f;
            float ahead = GetDistanceToPlayer(player);
            float aheadPercent = ahead / length * 100f;
            // The player's speed is floored at 1 m/s so that a stopped player does not inflate the
            // time gap. For example, 20 m ahead of a player at 10 m/s is 2 s.
            float playerSpeed = Mathf.Max(1f, player.baseCar.state.speedMPS);
            float aheadSeconds = ahead / playerSpeed;

            RubberBandingTableData row = null;
            for (int i = 0; i < m_table.Count; i++)
            {
                var r = m_table[i];
                // A row matches if either threshold is reached. Among the matches, the largest
                // fromPercent wins, and ties go to the later row.
                if (aheadPercent >= r.fromPercent || aheadSeconds >= r.fromSeconds)
                {
                    if (row == null || r.fromPercent >= row.fromPercent)
                    {
                        row = r;
                    }
                }
            }

            // When no row matches, as when the rival is behind every threshold, the car is left
            // unrestricted.
            if (row == null)
            {
                SetThrottle(1f, true);
                return;
            }

            SetThrottle(row.maxThrottle, row.useNitro);
            if (m_car.nitro != null)
            {
                m_car.nitro.recoveryFillRate = row.nitroFillrate;
            }
        }
    }
}
