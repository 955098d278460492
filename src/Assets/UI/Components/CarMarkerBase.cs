/*
 * Keeps a UI marker on screen over a racer car. Attach parents this component to the car, raises
 * it to the top of the car's bounds, and moves the marker UI (markerParent) under the root canvas.
 * Race start replaces the one-shot start listener with race-end and pre-render listeners. Before
 * each scene camera render, the car is projected into canvas coordinates and the marker is scaled
 * by its distance ahead of the player. It is shown only for cars ahead of the player in race
 * position. Subclasses hook in through UpdateState and SetVisible.
 */
using DG.Tweening;
using Rendering;
using UnityEngine;
using UnityEngine.UI;
using Utils.CustomEvents;

public class CarMarkerBase : MonoBehaviour
{
    public RectTransform markerParent;
    public float maxSize = 1f;
    public float minSize = 0.5f;
    public float maxSizeDistance = 5;
    public float minSizeDistance = 90;
    /// <summary>
    /// Minimum unscaled seconds between two non-forced visibility changes.
    /// </summary>
    private const float ANTI_STROBE_COOLDOWN = 0.5f;

    protected Transform m_cachedTransform;
    protected Camera m_mainCamera;
    protected RacerCar m_car;
    protected bool m_isEnabled;
    /// <summary>
    /// Starts at -1 so a subclass that compares it with m_position redraws on the first update.
    /// </summary>
    protected int m_lastPosition = -1;
    protected int m_position = -1;
    protected RaceManager m_raceManager;
    protected RectTransform m_uiRoot;
    private CanvasGroup m_canvasGroup;
    /// <summary>
    /// Alpha and fade duration set by the latest SetVisible call, kept for subclasses that fade
    /// more graphics in step.
    /// </summary>
    protected float m_targetAlpha;
    protected float m_tweenTime;
    protected float m_lastSetVisibleTime;
    protected int m_behaviourId;

    public virtual void Attach(RacerCar car, int behaviourId)
    {
        m_car = car;
        m_isEnabled = false;
        m_behaviourId = behaviourId;

        // Parents without changing the local offset, then lifts the marker anchor to the top of
        // the car's bounds.
        transform.SetParent(car.baseCar.cachedTransform, false);
        transform.localPosition += new Vector3(0, car.baseCar.GetBaseDesc().pelvaLixDesc.weight.bounds.max.y, 0);

        // The marker UI lives under the root canvas rather than the car, so it is placed in canvas
        // space before every render.
        m_uiRoot = FindObjectOfType<RootCanvas>().transform as RectTransform;
        m_canvasGroup = markerParent.GetOrAddComponent<CanvasGroup>();
        SetVisible(false);

        // Only the start event is subscribed here; the other handlers are added by AddEvents once
        // the race starts.
        GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened += OnRaceStarted;

        markerParent.gameObject.SetActive(true);

        ReparentAndResetAnchorsAndScale(markerParent, m_uiRoot);
    }

    protected virtual void AddEvents()
    {
        GlobalEventSystem.GlobalEventSystem<RaceEndedEvent>.EventHappened += OnRaceEnded;
        MainRender.onSceneCameraPreRender += OnSceneCameraPreRender;
    }

    protected virtual void RemoveEvents()
    {
        GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened -= OnRaceStarted;
        GlobalEventSystem.GlobalEventSystem<RaceEndedEvent>.EventHappened -= OnRaceEnded;
        MainRender.onSceneCameraPreRender -= OnSceneCameraPreRender;
    }

    protected virtual void OnRaceStarted(RaceStartedEvent raceStartedEvent)
    {
        // Unsubscribes itself so that a second start event cannot call AddEvents again and double
        // every handler.
        GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened -= OnRaceStarted;
        AddEvents();
        m_isEnabled = true;
    }

    protected virtual void OnRaceEnded(RaceEndedEvent raceEndedEvent)
    {
        RemoveEvents();
        m_isEnabled = false;
        // Forced so the hide is applied even inside the anti-strobe cooldown.
        SetVisible(false, true);
    }

    public virtual void DestroySelf()
    {
        Destroy(gameObject);
    }

    protected virtual void OnDestroy()
    {
        // In C#, removing handlers that were never added does nothing, so this works whether or
        // not the race started.
        RemoveEvents();
        // markerParent sits under the canvas and is not destroyed along with this object, so it is
        // brought back here and destroyed explicitly.
        ReparentAndResetAnchorsAndScale(markerParent, m_cachedTransform);

        if (markerParent != null)
            Destroy(markerParent.gameObject);
    }

    void OnSceneCameraPreRender()
    {
        OnPreMainRender();
    }

    protected virtual void Awake()
    {
        m_cachedTransform = transform;
        m_raceManager = RaceGameCtx.instance.raceManager;
    }

    /// <summary>
    /// Returns false when the marker is disabled, the race manager is missing, or the car has
    /// failed or finished; otherwise returns true.
    /// </summary>
    protected virtual bool OnPreMainRender()
    {
        if (!m_isEnabled) return false;

        // The scene camera is looked up on the first render and then cached.
        if (m_mainCamera == null)
        {
            var sceneCamera = MainRender.sceneCamera;
            m_mainCamera = sceneCamera;
        }

        SetAnchoredPositionByWorldTransform(markerParent, m_mainCamera, m_cachedTransform, m_uiRoot);

        if (m_raceManager == null)
        {
            Trace.LogError("Race manager is null!", m_raceManager);
            return false;
        }

        if (m_car != null)
        {
            RacerCarRaceInfo info = m_raceManager.GetRaceInfo(m_car);
            RacerCarRaceInfo playerInfo = m_raceManager.GetPlayerCarRaceInfo();

            if (info != null)
            {
                m_position = info.position;

                if (playerInfo != null)
                {
                    bool isInsideView = CameraSwitch.IsCurrentlyInsideView();

                    // In the inside view this is the player car's heading projected on the road
                    // direction, and a value of zero or less hides markers. Other views use 1, so
                    // the test always passes.
                    float dot = isInsideView ? playerInfo.baseCar.GetCarDirProjectionOnRoadDir() : 1.0f;

                    float distanceToPlayer = info.distanceFromStart - playerInfo.distanceFromStart;
                    // With the defaults (min 90, max 5) the ratio is (d - 90) / -85: d = 5 gives
                    // 1, d = 47.5 gives 0.5, d = 90 gives 0. Cars closer than 5 or behind the
                    // player give more than 1 and clamp to full size.
                    float distanceScaleRatio = (distanceToPlayer - this.minSizeDistance) /
                                               (this.maxSizeDistance - this.minSizeDistance);
                    
                    float scale = Mathf.Clamp01(distanceScaleRatio);
                    Vector3 vectorScale = Vector3.one * scale;

                    if (markerParent)
                    {
                        markerParent.localScale = vectorScale;
                        // A marker with a larger position number is placed later among its
                        // siblings and so draws over markers with smaller numbers.
                        markerParent.SetSiblingIndex(m_position);
                    }

                    // Visible only when the player is not facing away, the scale is above 0.5
                    // (with the defaults, under 47.5 units ahead), and the car holds a better race
                    // position than the player.
                    SetVisible(dot > 0 && scale > 0.5f && m_position < playerInfo.position);
                }

                if (info.failed || info.finished) //не видим тачки лежащие
                {
                    // From here on the marker stops updating; only OnRaceStarted sets m_isEnabled
                    // back to true.
                    m_isEnabled = false;
                    return false;
                }

                if (!info.failed)
                {
                    UpdateState();
                }
            }
        }

        return true;
    }

    protected virtual void UpdateState()
    {
    }

    /// <summary>
    /// Records the target alpha even when the call is rejected. For example, after a hide at t =
    /// 10.0, a show at 10.3 is dropped and returns false, while a show at 10.6 is applied.
    /// </summary>
    protected virtual bool SetVisible(bool isVisible, bool forced = false)
    {
        // anti-strobe: disallow too-fast visibility change
        m_targetAlpha = isVisible ? 1f : 0f;

        float time = UnityEngine.Time.unscaledTime;
        if  (!forced && time - m_lastSetVisibleTime < ANTI_STROBE_COOLDOWN)
            return false;

        m_lastSetVisibleTime = time;

        // Fading in takes 0.5 s and fading out takes 0.25 s.
        m_tweenTime = isVisible ? 0.5f : 0.25f;

        if (markerParent)
        {
            m_canvasGroup.DOFade(m_targetAlpha, m_tweenTime);            
            markerParent.gameObject.SetActive(isVisible);
        }

        return true;
    }

    protected static void ReparentAndResetAnchorsAndScale(RectTransform targetTransform, Transform canvas)
    {
        if (targetTransform != null && canvas != null)
        {
            targetTransform.SetParent(canvas, false);
            // set anchors to (0, 0) both because anchoredPosition will be calculated from them
            targetTransform.anchorMax = targetTransform.anchorMin = new Vector2(0, 0);
            targetTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// The viewport point runs 0..1 across the screen and is scaled by the canvas rect. With
    /// anchors at (0, 0), viewport (0.5, 0.25) on a 1920x1080 canvas becomes (960, 270).
    /// </summary>
    protected static void SetAnchoredPositionByWorldTransform(RectTransform targetTransform, Camera viewCamera, Transform worldTransform, RectTransform canvasRectTransform)
    {
        if (targetTransform != null && viewCamera != null && canvasRectTransform != null && worldTransform != null)
        {
            Vector3 viewPoint = viewCamera.WorldToViewportPoint(worldTransform.position);

            float markerPositionX = canvasRectTransform.rect.width * viewPoint.x;
            float markerPositionY = canvasRectTransform.rect.height * viewPoint.y;

            targetTransform.anchoredPosition = new Vector2(markerPositionX, markerPositionY);
        }
    }
}
