/*
 * Widens the active camera's field of view while the target car's nitro is on and eases it back
 * when nitro ends, adding a shake that grows with the zoom. CameraSwitch events drive setup:
 * camera activation picks the inside or outside zoom parameters and captures the base field of
 * view, and a target change moves the nitro subscription to the new car and enables the component.
 * Each LateUpdate smooths the zoom amount toward its target, writes base plus zoom to the camera
 * proxy, and scales the added ConstantShakeCamera by the zoom fraction.
 */
using UnityEngine;

public sealed class CameraNitroZoom : MonoBehaviour
{
    private PelvaLix.BaseCamera.ICameraProxy     m_cameraProxy;
    private ConstantShakeCamera m_shake;
    private RacerCar            m_car;

    private float m_zoomOutSmoothTime;
    private float m_zoomInSmoothTime;
    private float m_shakeStrength;
    private float m_maxZoom;

    private float m_initialFieldOfView;
    
    /// <summary>
    /// m_curZoom is the number of degrees added to m_initialFieldOfView; m_prevZoom lets the proxy
    /// be written only on frames where the zoom changed.
    /// </summary>
    private float m_curZoom;
    private float m_prevZoom;
    private float m_maxZoomInv;
    private float m_zoomCurVel;
    private bool  m_isZoomingIn;

    private void Awake()
    {
        m_cameraProxy = CameraSwitch.instance.cameraProxy;

        CameraSwitch.instance.OnCameraActivatedEvent     += OnCameraActivated;
        CameraSwitch.instance.OnCameraTargetChangedEvent += OnCameraTargetChanged;

        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.RaceStartedEvent>.EventHappened += OnRaceStarted;

        m_shake                  = gameObject.AddComponent<ConstantShakeCamera>();
        m_shake.shakeRandomness  = 100f;
        
        m_isZoomingIn = false;
        // Starting m_prevZoom at -1 differs from the initial zoom of 0, so the first LateUpdate
        // always writes the base field of view.
        m_prevZoom = -1f;
        
        // Stays disabled until OnCameraTargetChanged finds a RacerCar for the camera target.
        enabled = false;
    }
    private void OnCameraTargetChanged()
    {
        BaseCar car = CameraSwitch.instance.target;

        // The handler is moved only when the car really changes, detaching it from the old car's
        // nitro first so that car's toggles stop changing the zoom.
        if (m_car == null || m_car.baseCar != car)
        {
            if (m_car != null)
                m_car.nitro.NitroToggleChangedEvent -= OnCarNitroToggled;

            if (car != null)
                m_car = car.cachedRacerCar;

            if (m_car != null)
                m_car.nitro.NitroToggleChangedEvent += OnCarNitroToggled;
        }
        
        enabled = m_car != null;
    }
    private void OnCameraActivated(PelvaLix.BaseCamera cam)
    {
        // The field of view at activation becomes the base the zoom is added to, so each camera
        // keeps its own unzoomed value.
        m_initialFieldOfView = m_cameraProxy.fieldOfView;
        var zoomParams = DB.Globals.GlobalParams.instance.nitroZoomParams;
        if (CameraSwitch.IsInsideCamera(cam))
        {
            m_maxZoom               = zoomParams.intCamZoomMax;
            m_zoomOutSmoothTime     = zoomParams.intCamZoomOutSmoothTime;
            m_zoomInSmoothTime      = zoomParams.intCamZoomInSmoothTime;
            m_shakeStrength         = zoomParams.intCamShakeStrength;
        }
        else
        {
            m_maxZoom               = zoomParams.extCamZoomMax;
            m_zoomOutSmoothTime     = zoomParams.extCamZoomOutSmoothTime;
            m_zoomInSmoothTime      = zoomParams.extCamZoomInSmoothTime;
            m_shakeStrength         = zoomParams.extCamShakeStrength;
        }

        // Cached reciprocal turns the zoom into a 0..1 fraction for scaling the shake in
        // LateUpdate.
        m_maxZoomInv = 1f / m_maxZoom;
    }

    private void OnDestroy()
    {
        GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.RaceStartedEvent>.EventHappened -= OnRaceStarted;
        
        if (m_car && m_car.nitro)
            m_car.nitro.NitroToggleChangedEvent -= OnCarNitroToggled;
    }

    private void OnRaceStarted(Utils.CustomEvents.RaceStartedEvent ev)
    {
        // Re-checks the camera target when the race starts, binding its nitro and enabling the
        // zoom if a RacerCar is found.
        OnCameraTargetChanged();
    }

    private void OnCarNitroToggled(CarNitro carNitro)
    {
        // Reads the car's current nitro state rather than the argument; true means zoom toward
        // m_maxZoom.
        m_isZoomingIn = m_car.nitro.activated;
    }

    private void LateUpdate()
    {
        float smoothTime = m_isZoomingIn ? m_zoomOutSmoothTime : m_zoomInSmoothTime;
        float target     = m_isZoomingIn ? m_maxZoom           : 0f;
        // SmoothDamp keeps m_zoomCurVel between frames, so switching nitro mid-zoom eases from the
        // current speed instead of jumping.
        m_curZoom = Mathf.SmoothDamp(m_curZoom, target, ref m_zoomCurVel, smoothTime);

        if (m_curZoom != m_prevZoom)
        {
            m_cameraProxy.fieldOfView = m_initialFieldOfView + m_curZoom;
            m_prevZoom                = m_curZoom;
        }

        // Shake scales linearly with zoom: with m_shakeStrength 0.2 and m_maxZoom 10, a zoom of 5
        // gives 0.1 on both axes, and near zero the shake component is switched off.
        float shakeStrength = m_shakeStrength * m_curZoom * m_maxZoomInv;
        m_shake.enabled         = !Mathf.Approximately(shakeStrength, 0.0f);
        m_shake.shakeStrengthX = shakeStrength;
        m_shake.shakeStrengthY = shakeStrength;
    }
}
