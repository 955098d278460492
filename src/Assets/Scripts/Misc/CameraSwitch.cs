/*
 * Keeps one static instance that owns the race cameras, switches which one is enabled, and passes
 * the followed car to every camera. On Start it restores the last selected index from
 * UserSettings, hands each camera the shared PelvaLixCamera proxy and activates the current
 * camera. Activation and target changes are announced through two events that other components,
 * such as the nitro zoom, subscribe to. Inside versus outside view depends on whether the current
 * camera is a cockpit camera, and the result is broadcast to the target car.
 */
using UnityEngine;
using System;

[AddComponentMenu("Scripts/Camera/CameraSwitch")]
public sealed class CameraSwitch : MonoBehaviour
{
    public static CameraSwitch instance { get; private set; }

    [SerializeField]
    private PelvaLix.BaseCamera[] m_raceCameras;
    private int             m_currCameraIndex;

    private BaseCar m_target;

    private PelvaLixCamera m_pelvaLixCamera;

    public event Action<PelvaLix.BaseCamera> OnCameraActivatedEvent;
    public event Action                  OnCameraTargetChangedEvent;

    public BaseCar target
    {
        get { return m_target; }
        set
        {
            // Cameras and listeners are notified only when the car actually changes.
            if (m_target != value)
            {
                m_target = value;

                // A null or destroyed target clears the target on every camera.
                PelvaLix.Car car = m_target ? m_target.pelvaLix : null;
                var cameras = m_raceCameras;
                for (int i = 0, size = cameras.Length; i < size; ++i)
                    cameras[i].SetTarget(car);

                OnCameraTargetChangedEvent.Call();
            }
        }
    }

    public PelvaLix.BaseCamera.ICameraProxy cameraProxy
    {
        get
        {
            // The proxy is found once among the children and cached, and all race cameras write to
            // it.
            return m_pelvaLixCamera ?? (m_pelvaLixCamera = GetComponentInChildren<PelvaLixCamera>());
        }
    }

    public static bool IsCurrentlyInsideView()
    {
        if (instance == null)
            return false;
        
        return instance.IsCurrentlyInsideViewInternal();
    }

    private bool IsCurrentlyInsideViewInternal()
    {
        // No target, or an index outside the array, counts as outside view.
        if (!m_target || m_currCameraIndex < 0 || m_currCameraIndex >= m_raceCameras.Length)
            return false;

        var currentCam = m_raceCameras[m_currCameraIndex];
        return IsInsideCamera(currentCam);
    }

    public void SetRaceCameraIndex(int index)
    {
        // Out-of-range indices are ignored, leaving the current camera unchanged.
        if (0 <= index && index < m_raceCameras.Length)
        {
            m_currCameraIndex = index;
            ApplyCurrentCameraIndex(activate: true);
        }
    }

    public void NextRaceCamera(bool activate)
    {
        // Wraps back to the first camera after the last.
        m_currCameraIndex = (m_currCameraIndex + 1) % m_raceCameras.Length;
        ApplyCurrentCameraIndex(activate);
    }

    private void ApplyCurrentCameraIndex(bool activate)
    {
        // Saving here makes this choice the starting camera the next time Start runs.
        UserSettings.lastCameraSelected = m_currCameraIndex;
        if (activate)
            ActivateRaceCamera();
    }

    public void ActivateRaceCamera()
    {
        DisableAll();
        
        for (int i = 0, size = m_raceCameras.Length; i < size; ++i)
            m_raceCameras[i].enabled = (i == m_currCameraIndex);

        // An out-of-range index, such as a saved value beyond the array, leaves every camera
        // disabled and raises no event.
        if (m_target && m_currCameraIndex >= 0 && m_currCameraIndex < m_raceCameras.Length)
        {
            PelvaLix.BaseCamera cam = m_raceCameras[m_currCameraIndex];

            EnableRearCameraEffects(cam);
            UpdateView(false);

            OnCameraActivatedEvent.Call(cam);
        }
    }

    public void UpdateView(bool forceOutside)
    {
        if (m_target)
            m_target.BroadcastMessage("OnChangeCameraView", (forceOutside || !IsCurrentlyInsideViewInternal()), SendMessageOptions.DontRequireReceiver);
    }

    void Awake()
    {
        // The last instance to wake wins, and OnDestroy clears it only if it is still this one.
        instance = this;

    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    void Start()
    {
        m_currCameraIndex = UserSettings.lastCameraSelected.HasValue ? UserSettings.lastCameraSelected.Value : 0;
        for (int i = 0, size = m_raceCameras.Length; i < size; ++i)
            m_raceCameras[i].SetCamera(cameraProxy);
        
        ActivateRaceCamera();
    }

    private void DisableAll()
    {
        for (int i = 0, size = m_raceCameras.Length; i < size; ++i)
            m_raceCameras[i].enabled = false;
    }

    private void EnableRearCameraEffects(PelvaLix.BaseCamera cam)
    {
        PelvaLix.RearCamera rearCam = cam as PelvaLix.RearCamera;
        if (rearCam != null)
            rearCam.effectIsOn = true;
    }

    public static bool IsInsideCamera(PelvaLix.BaseCamera cam)
    {
        return cam is PelvaLix.CockpitCamera;
    }
}
