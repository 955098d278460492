/*
 * Places a rival car's marker on a horizontal radar strip while that rival is behind the player.
 * Link attaches the marker to the strip and records the cars. UpdatePosition measures the rival's
 * distance behind the player and its lateral gap, turns the gap into a sine-shaped offset from the
 * marker's starting x, and updates the distance label. Awake reads the tuning values from global
 * params and needs a race context.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Utils.Timers;

namespace UI.SmallComponents
{
    public class BaseRadar : MonoBehaviour
    {
        public TextMeshProUGUI info;
        public int maxAngle;

        protected BaseCar m_baseCar = null;
        protected RacerCar m_racerCar = null;
        protected PlayerCar m_playerCar = null;
        protected RaceManager m_raceManager = null;

        private RadarStateInfo m_state = new RadarStateInfo();
        private CanvasGroup m_group = null;        
        /// <summary>
        /// Local x after reparenting in Link, and every computed offset is added to this baseline.
        /// </summary>
        private float m_initialPosX = 0f;
        private float m_radarFOVFactor = 0f;
        private Transform m_transform = null;
        private RectTransform m_parent = null;
        private float m_clampFactor = 0f;
        private float m_switchOffDistance = 0f;
        private float m_carRadarOverlapOffset = 0f;
        
        private static DB.Globals.GlobalParams.GeneralParams s_generalParams = null;
        /// <summary>
        /// Shared by all radars, it holds the position last written by any UpdatePosition, which
        /// MoveOnOverlap shifts further.
        /// </summary>
        private static Vector3 s_pos = new Vector3();

        private int m_lastDistance = -1;

        #region Unity methods
        
        private void Awake()
        {
            m_raceManager = RaceGameCtx.instance.raceManager;

            s_generalParams = DB.Globals.GlobalParams.instance.general;

            m_radarFOVFactor = s_generalParams.carRadarFOVFactor;
            // Halved here and again in UpdatePosition, so the half-width used is strip width ×
            // carRadarClampFactor × 0.25.
            m_clampFactor = s_generalParams.carRadarClampFactor * 0.5f;
            m_switchOffDistance = s_generalParams.carRadarSwitchOffDistance;
            m_carRadarOverlapOffset = s_generalParams.carRadarOverlapOffset;
        }                 
        
        private void OnDestroy()
        {
            m_state.Reset(null);
            m_state = null;
        }
        
        #endregion

        public void Link(RectTransform parent, RacerCar racerCar, BaseCar baseCar, PlayerCar playerCar)
        {            
            m_parent = parent;
            m_transform = transform;
            m_transform.position = Vector3.zero;
            m_transform.SetParent(parent, false);
            m_initialPosX = m_transform.localPosition.x;
            m_baseCar = baseCar;
            m_racerCar = racerCar;
            m_playerCar = playerCar;
            m_group = gameObject.GetOrAddComponent<CanvasGroup>();            
        }

        public float alpha { set { m_group.alpha = value; } }

        /// <summary>
        /// Adds the overlap offset to the shared s_pos, so this must follow this radar's own
        /// UpdatePosition before another radar writes s_pos.
        /// </summary>
        public void MoveOnOverlap()
        {
            s_pos.x += m_carRadarOverlapOffset;
            m_transform.localPosition = s_pos;
        }

        public RadarStateInfo UpdatePosition()
        {
            // The same RadarStateInfo instance is reset and returned on every call.
            m_state.Reset(this);

            if (m_baseCar == null || m_playerCar == null)
            {
                return m_state;
            }

            var playerPos = m_playerCar.baseCar.positionOnTrack;
            var racerPos = m_baseCar.positionOnTrack;

            // Positive when the rival is behind the player, and the marker moves only when this
            // exceeds the switch-off distance.
            m_state.distanceToPlayerCar = playerPos.distanceFromStart - racerPos.distanceFromStart;
            m_state.isBehidPlayer = (m_state.distanceToPlayerCar > m_switchOffDistance);

            if (m_state.isBehidPlayer)
            {
                var playerWhereIAm = playerPos.acrossTrackSpline;
                var racerWhereIAm = racerPos.acrossTrackSpline;

                var diff = racerWhereIAm - playerWhereIAm;

                var div = Mathf.Abs(diff) / m_state.distanceToPlayerCar;
                
                // Example: a lateral gap of 3 at distance 30 gives atan(0.1) ≈ 0.0997. With an FOV
                // factor of 2 the angle is about 0.199 and its sine about 0.198. A 400-wide strip
                // with clamp factor 1 then gives a half-width of 100 and an offset of about 19.8.
                var angle = m_radarFOVFactor * Mathf.Atan(div);

                // The clamp keeps the sine at or below 1, so the offset never exceeds the
                // half-width.
                angle = Mathf.Clamp(angle, 0f, Mathf.PI * 0.5f);

                var fracValue = Mathf.Sign(diff) * Mathf.Sin(angle);

                var width = m_parent.rect.width * m_clampFactor * 0.5f;

                m_state.acrossDistanceToPlayerCar = fracValue * width;

                var curPos = m_transform.localPosition;
                s_pos.Set(m_initialPosX + m_state.acrossDistanceToPlayerCar,
                             curPos.y, curPos.z);
                m_transform.localPosition = s_pos;

                UpdateDetailedInfo(m_state.distanceToPlayerCar);
            }

            return m_state;
        }

        /// <summary>
        /// Snaps far distances down to a multiple of the far precision and mid-range distances to
        /// the near precision, while distances at or below carRadarNearDistance stay exact.
        /// Example: with a precision of 50, 1234 becomes 1200.
        /// </summary>
        private static int RoundDistance(int d)
        {
            if (d > s_generalParams.carRadarFarDistance)
            {
                d -= d % s_generalParams.carRadarFarDistancePrecision;               
            } 
            else if (d > s_generalParams.carRadarNearDistance)
            {
                d -= d % s_generalParams.carRadarNearDistancePrecision;
            }
            return d;
        }       
        
        protected void ResetCachedDistance()
        {
            // -1 makes the next UpdateDetailedInfo rewrite the label.
            m_lastDistance = -1;
        }
        
        protected virtual void UpdateDetailedInfo(float distanceToPlayer)
        {
            // Truncated to an int before rounding, and the label is rewritten only when the
            // rounded value changes.
            int distanceNow = RoundDistance((int)distanceToPlayer);
            if (distanceNow != m_lastDistance)
            {
                m_lastDistance = distanceNow;
                info.text = UIUtils.IntToStringAvoidAlloc(distanceNow);
            }
        }

        public virtual bool IsRivalAtPosition(int position)
        {
            return false;
        }

        public virtual bool IsRivalCar(RacerCar car)
        {
            // Matches by reference against the racer car given to Link.
            return m_racerCar == car;
        }
    }
}
