/*
 * Keeps a UI marker over a race point in the 3D scene while a race runs. Awake waits for the race
 * start event. On start, the marker's rect is moved under the root canvas, the scene camera is
 * stored, and a pre-cull hook repositions the marker each time that camera renders. Attach chooses
 * the point to follow, and race end or destruction removes the hook. Visibility changes go through
 * SetVisible.
 */
using DG.Tweening;
using Rendering;
using UnityEngine;
using UnityEngine.UI;
using Utils.CustomEvents;

public class RacePointMarker : MonoBehaviour
{
    [SerializeField]
    RectTransform m_rectTransform;
    [SerializeField]
    Image m_image;

    [SerializeField]
    float m_height;
    [SerializeField]
    float m_fadeoutDuration;
    RectTransform m_uiRoot;

    Camera m_mainCamera;

    bool m_isVisible;
    bool m_isAttached;
    bool m_isRaceStarted;

    Transform m_racePointTransform;
    Vector3 m_worldPositionOffset;

    /// <summary>
    /// This handler runs once because it unsubscribes itself and subscribes the race end handler,
    /// so repositioning only happens between start and end.
    /// </summary>
    void OnRaceStarted(RaceStartedEvent raceStartedEvent)
    {
        m_uiRoot = (RectTransform)FindObjectOfType<RootCanvas>().transform;
        ReparentAndResetAnchorsAndScale(m_rectTransform, m_uiRoot);

        var mainCamera = MainRender.sceneCamera;
        m_mainCamera = mainCamera;

        GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened -= OnRaceStarted;
        GlobalEventSystem.GlobalEventSystem<RaceEndedEvent>.EventHappened += OnRaceEnded;

        MainRender.onSceneCameraPreCull += OnPreMainRender;
        SetVisible(false);
        m_isRaceStarted = true;
    }

    void OnRaceEnded(RaceEndedEvent raceEndedEvent)
    {
        GlobalEventSystem.GlobalEventSystem<RaceEndedEvent>.EventHappened -= OnRaceEnded;

        MainRender.onSceneCameraPreCull -= OnPreMainRender;
        SetVisible(false);
        m_isRaceStarted = false;
    }

    void Awake()
    {
        GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened += OnRaceStarted;
        m_worldPositionOffset = new Vector3(0, m_height, 0);

        SetVisible(false);
    }

    void OnDestroy()
    {
        GlobalEventSystem.GlobalEventSystem<RaceStartedEvent>.EventHappened -= OnRaceStarted;
        GlobalEventSystem.GlobalEventSystem<RaceEndedEvent>.EventHappened -= OnRaceEnded;
        MainRender.onSceneCameraPreCull -= OnPreMainRender;

        if (m_rectTransform != null)
        {
            // Puts the marker rect back under this object, since race start moved it under the
            // canvas.
            ReparentAndResetAnchorsAndScale(m_rectTransform, transform);
        }
    }

    void OnPreMainRender()
    {
        if (!m_isAttached || !m_isRaceStarted)
        {
            return;
        }

        var isVisible = SetAnchoredPositionByWorldTransform(m_rectTransform, m_mainCamera, m_racePointTransform.position + m_worldPositionOffset, m_uiRoot);
        SetVisible(isVisible);
    }

    void SetVisible(bool isVisible)
    {
        if (m_isVisible == isVisible)
        {
            return;
        }

        m_isVisible = isVisible;
        m_image.enabled = m_isVisible;

        if (m_isVisible)
        {
            // Only the fade in is tweened. Hiding sets alpha to zero at once, so the next fade in
            // starts from transparent.
            m_image.DOFade(1, m_fadeoutDuration);
        }
        else
        {
            var color = m_image.color;
            color.a = 0;
            m_image.color = color;
        }
    }

    public void Attach(RacePoint racePoint)
    {
        SetVisible(false);

        if (racePoint != null)
        {
            m_racePointTransform = racePoint.transform;

            m_isAttached = true;
        }
        else
        {
            m_racePointTransform = null;

            m_isAttached = false;
        }
    }

    static void ReparentAndResetAnchorsAndScale(RectTransform t, Transform parent)
    {
        t.SetParent(parent, false);

        // Bottom-left anchors make the anchored position an offset from that corner, which matches
        // the viewport origin.
        t.anchorMin = t.anchorMax = new Vector2(0, 0);
        t.localScale = Vector3.one;
    }

    static bool SetAnchoredPositionByWorldTransform(RectTransform targetTransform, Camera viewCamera, Vector3 worldPosition, RectTransform canvasRectTransform)
    {
        var viewport = viewCamera.WorldToViewportPoint(worldPosition);

        var x = canvasRectTransform.rect.width * viewport.x;
        var y = canvasRectTransform.rect.height * viewport.y;

        targetTransform.anchoredPosition = new Vector2(x, y);

        // For example, a 1920 by 1080 canvas and viewport (0.5, 0.25, 10) give (960, 270) and
        // true. A depth at or below zero, behind the camera, returns false, but points past the
        // screen edges still return true.
        return viewport.z > 0;
    }
}
