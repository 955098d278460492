/*
 * Base for lane radars that show how far ahead a target is, with arrows for its lane offset from
 * the player's car. Subclasses override CalcDistance to return x as the across-track offset in
 * half-road units and y as the along-track distance. SetActive caches lane widths, and Update
 * refreshes the state through a RareUpdate timer while the radar is active. SetDistance redraws
 * only when the vector changes and picks one of five arrow states from x.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace UI.SmallComponents.RacePoints
{
    public class LaneRadarBase : MonoBehaviour
    {
        public GameObject containerUI;
        public TextMeshProUGUI distanceText;
        public GameObject left;
        public GameObject left2x;
        public GameObject right;
        public GameObject right2x;
        protected bool m_active;
        protected PositionOnTrack m_carPositionOnTrack;
        protected BaseCar m_baseCar;
        protected int m_laneCount;
        protected float m_oneLaneWidth;
        protected float m_twoLaneWidth;
        private CanvasGroup m_canvasGroup;
        /// <summary>
        /// Throttles UpdateState to the 0.1 interval given here instead of running it every frame.
        /// </summary>
        private readonly global::Utils.Timers.RareUpdate m_rareUpdate = new global::Utils.Timers.RareUpdate(0.1f);
        protected Vector2 m_distance = Vector2.zero;

        protected enum RadarArrow
        {
            None,
            Left,
            Left2x,
            Right,
            Right2x,
        }

        protected virtual void Awake()
        {
            distanceText.text = UIUtils.IntToStringNonAlloc(0);
            // This call is safe before m_canvasGroup is set, because the None case skips the fade
            // branch.
            SetRadarArrowActive(RadarArrow.None);

            m_canvasGroup = containerUI.GetOrAddComponent<CanvasGroup>();
            m_canvasGroup.alpha = 1f;
        }

        public virtual void SetActive(bool value)
        {
            m_active = value;
            UIUtils.SetActive(containerUI, value);
            gameObject.SetActive(value);

            if (m_active)
            {
                // Lane widths come from the track piece the player is on at activation and are not
                // refreshed later.
                m_carPositionOnTrack = GetPlayerBaseCar().positionOnTrack;
                m_laneCount = m_carPositionOnTrack.trackItem.instance.lanes.Length;
                int halfN = m_laneCount / 2;
                // Widths are fractions of half the road. Example: 4 lanes give halfN 2, so one
                // lane is 0.5 and two lanes are 1.0.
                m_oneLaneWidth = 1f / halfN;
                m_twoLaneWidth = m_oneLaneWidth * 2f;

                UpdateState();
            }
        }

        protected virtual void SetRadarArrowActive(RadarArrow arrow)
        {
            UIUtils.SetActive(left, arrow == RadarArrow.Left);
            UIUtils.SetActive(left2x, arrow == RadarArrow.Left2x);
            UIUtils.SetActive(right, arrow == RadarArrow.Right);
            UIUtils.SetActive(right2x, arrow == RadarArrow.Right2x);

            // Fades the container back in when an arrow appears, unless a fade on it is already
            // running.
            if (arrow != RadarArrow.None && !DOTween.IsTweening(m_canvasGroup))
            {
                m_canvasGroup.DOFade(1f, 0.3f);
            }
        }

        protected virtual void OnDisable()
        {
            SetActive(false);
        }

        protected virtual void OnDestroy()
        {
            DOTween.Kill(m_canvasGroup);
        }

        protected virtual void Reset()
        {
            distanceText.text = UIUtils.IntToStringNonAlloc(0);
            m_canvasGroup.DOFade(0f, 0.5f);
        }
        protected virtual void Update()
        {
            if (m_active && m_rareUpdate.IsReady(Time.deltaTime))
            {
                UpdateState();
            }
        }

        protected virtual void UpdateState()
        {
            if (m_active)
            {
                m_carPositionOnTrack = GetPlayerBaseCar().positionOnTrack;

                var distance = CalcDistance();
                SetDistance(distance);
            }
        }

        protected virtual Vector2 CalcDistance()
        {
            return Vector2.zero;
        }

        protected virtual void SetDistance(Vector2 distance)
        {
            if (m_distance != distance)
            {
                m_distance = distance;

                // Distance is rounded up: 12.3 shows as 13 and -12.3 shows as -12.
                distanceText.text = UIUtils.IntToStringAvoidAlloc(Mathf.CeilToInt(distance.y));
                float absoluteX = Mathf.Abs(distance.x);
                // With 4 lanes (widths 0.5 and 1.0), x 0.3 shows no arrow, x 0.7 shows the Right
                // arrow and x -1.2 shows the Left2x arrow.
                if (absoluteX < m_oneLaneWidth)
                {
                    SetRadarArrowActive(RadarArrow.None);
                }
                else if (absoluteX < m_twoLaneWidth)
                {
                    SetRadarArrowActive(distance.x > 0f ? RadarArrow.Right : RadarArrow.Left);
                }
                else
                {
                    SetRadarArrowActive(distance.x > 0f ? RadarArrow.Right2x : RadarArrow.Left2x);
                }
            }
        }

        protected BaseCar GetPlayerBaseCar()
        {
            // The player's car is looked up once in the race context and then cached.
            return m_baseCar ?? (m_baseCar = RaceGameCtx.instance.playerCar.baseCar);
        }

        protected Vector2 GetDistanceFrom(PositionOnTrack carPosition, float targetLanePosition, float targetDistanceFromStart)
        {
            // Normalizes the player's across position by the road width on its side (the right
            // side when positive), so it is on the same scale as targetLanePosition. Example:
            // across 3 with right width 6 gives 0.5, and a target at 1.0 then yields x 0.5. y is
            // the target's distance from start minus the player's.
            GetRoadWidth(carPosition.trackItem, out var leftWidth, out var rightWidth);
            float currentWidth = carPosition.acrossTrackSpline > 0f ? rightWidth : leftWidth;
            float currentCarPos = carPosition.acrossTrackSpline / currentWidth;

            return new Vector2(targetLanePosition - currentCarPos, targetDistanceFromStart - carPosition.distanceFromStart);
        }

        protected static void GetRoadWidth(TrackBuilder.TrackItemInfo item, out float leftWidth, out float rightWidth)
        {
            item.instance.GetRoadWidth(out leftWidth, out _, out rightWidth, out _);
        }
    }
}
