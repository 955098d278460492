/*
 * Turns on-screen buttons and device tilt into the control values that PlayerCarControl polls each
 * frame, following the input profile selected in save data. While enabled, it registers itself as
 * the player's control scheme and shows only the buttons the profile uses. It reloads the flexible
 * control layout when an input scheme change event arrives. GetBrake and GetHandBrake store brake
 * states in fields, and GetAcceleration and GetNitro read them, so results depend on the order of
 * polling. Nitro reads and deactivation go through a lazily created NitroInputLogic.
 */
using PelvaLix.InputControl;
using PelvaLix.InputControl.Enums;
using PelvaLix.InputControl.NitroInput;
using DI;
using SaveData;
using UnityEngine;
using Utils.CustomEvents;

public class OnScreenControlScheme : MonoBehaviour, IControlScheme
{
    public SteeringType inputProfileType;
    public SimpleTouchJoystick throttle;
    public SimpleTouchJoystick nitro;
    public SimpleTouchJoystick handbrake;
    public SimpleTouchJoystick brake;
    public EmptySimpleTouchJoystick autoBrake;
    public SimpleTouchJoystick leftSteeringJoystick;
    public SimpleTouchJoystick rightSteeringJoystick;
    public SimpleTouchJoystick gearDown;
    public SimpleTouchJoystick gearUp;

    private InputControlSaveData m_inputControlSaveData;
    private bool m_isBrakePressed;
    private bool m_isHandbrakePressed;
    private NitroInputLogic m_nitroInput;

    public event System.Action GearUpEvent;
    public event System.Action GearDownEvent;

    #region Properties

    /// <summary>
    /// Read anew on every access, so a change of the selected profile takes effect at once. Awake
    /// must have run first, or the save data field is still null.
    /// </summary>
    private InputControlProfile controlProfile => m_inputControlSaveData.GetSelectedProfile();

    #endregion

    private void Awake()
    {
        SaveDataProxy proxy = DependencyInjector.Resolve<SaveDataProxy>();
        m_inputControlSaveData = proxy.Get<InputControlSaveData>();
    }

    private void Start()
    {
        gameObject.SetActive(true);
    }

    private void PrepareNitroInput()
    {
        // The first enable creates the nitro logic, and later enables refresh its car reference,
        // so a car that changed between enables is picked up.
        if (m_nitroInput == null)
        {
            m_nitroInput = new NitroInputLogic();
        }
        else
        {
            m_nitroInput.UpdatePlayerCarReference();    
        }
    }
        
    public void OnEnable()
    {
        PrepareNitroInput();
        
        RefreshView();
        // Registering makes PlayerCarControl subscribe to the gear events and apply the
        // transmission type to the car. OnDisable unregisters by passing null.
        PlayerCarControl.SetControlScheme(this);
        GlobalEventSystem.GlobalEventSystem<InputSchemeChangeEvent>.EventHappened += OnInputSchemeChange;
    }

    public void OnDisable()
    {
        GlobalEventSystem.GlobalEventSystem<InputSchemeChangeEvent>.EventHappened -= OnInputSchemeChange;
        PlayerCarControl.SetControlScheme(null);
    }

    /// <summary>
    /// Turning braking off also clears the stored brake state, so auto acceleration and nitro stop
    /// being held back until the next GetBrake recomputes it.
    /// </summary>
    public void SetBrakeEnabled(bool on)
    {
        brake.SetTouchable(on);
        autoBrake.SetTouchable(on);
        brake.enabled = on;
        autoBrake.enabled = on;
        if (!on) m_isBrakePressed = false;
    }

    public void OnGearUpClick()
    {
        GearUpEvent.Call();
    }

    public void OnGearDownClick()
    {
        GearDownEvent.Call();
    }

    private void OnInputSchemeChange(InputSchemeChangeEvent e)
    {   
        // The selected profile is read again from save data; the event argument itself is not
        // used.
        var saveDataModel = DependencyInjector.Resolve<SaveDataProxy>();
        var inputModel = saveDataModel.Get<InputControlSaveData>();
        LoadFlexControlsState(inputModel.GetSelectedProfile());
    }

    public void LoadFlexControlsState(InputControlProfile profile)
    {
        // Flexible layouts belong to one steering type, so a scheme built for another steering
        // type ignores this profile entirely.
        if(profile.steering != inputProfileType)
        {
            return;
        }
        FlexibleInputControl[] components = GetComponentsInChildren<FlexibleInputControl>();
        foreach (var component in components)
        {
            // Only children whose tag has a saved state are moved; the others keep their current
            // layout. The view refresh and re-registration that follow bring button visibility and
            // car settings in line with the profile.
            if (profile.HasFlexControlState(component.flexTag))
            {
                component.ApplyState(profile.GetFlexControlState(component.flexTag), transform);
            }
        }
        RefreshView();
        PlayerCarControl.SetControlScheme(this);
    }

    // to deactivate nitro after finish
    public void DeactivateNitro()
    {
        GetNitroInput().DeactivateNitro();
    }
    
    #region Private methods
    
    private void RefreshView()
    {
        // Each control is shown only when the profile uses it. For example, brake type Pedal shows
        // the brake pedal and hides the on-screen auto brake, Manual transmission shows both gear
        // buttons, and Buttons steering shows both steering buttons.
        handbrake.gameObject.SetActive(controlProfile.handbrakeOn);

        brake.gameObject.SetActive(controlProfile.brake == BrakeType.Pedal);
        autoBrake.gameObject.SetActive(controlProfile.brake == BrakeType.OnScreen);

        throttle.gameObject.SetActive(controlProfile.acceleration == AccelerationType.Pedal);

        gearUp.gameObject.SetActive(controlProfile.transmissionType == TransmissionType.Manual);
        gearDown.gameObject.SetActive(controlProfile.transmissionType == TransmissionType.Manual);

        leftSteeringJoystick.gameObject.SetActive(controlProfile.steering == SteeringType.Buttons);
        rightSteeringJoystick.gameObject.SetActive(controlProfile.steering == SteeringType.Buttons);
    }
    
    // Lazy initialization
    private NitroInputLogic GetNitroInput()
    {
        // Creates the logic on first use if nitro is queried before OnEnable has prepared it.
        return m_nitroInput ?? (m_nitroInput = new NitroInputLogic());
    }

    #endregion
        
    #region IControlSchemeApi

    public bool IsAutoAcceleration()
    {
        return controlProfile.acceleration == AccelerationType.Auto;
    }

    public bool IsButtonSteering()
    {
        return controlProfile.steering == SteeringType.Buttons;
    }

    public bool IsAutoShift()
    {
        return controlProfile.transmissionType == TransmissionType.Auto;
    }

    public float GetSteering()
    {
        var profile = controlProfile;
        switch (profile.steering)
        {
            case SteeringType.Buttons:
                float value = 0;
                // Button steering adds the two buttons: left alone gives 1, right alone gives -1,
                // and both or neither give 0. A missing button counts as not pressed.
                if (leftSteeringJoystick != null && leftSteeringJoystick.isPressed)
                {
                    value++;
                }
                if (rightSteeringJoystick != null && rightSteeringJoystick.isPressed)
                {
                    value--;
                }
                return value;

            case SteeringType.DeviceTilt:
                // Tilt negates the device's x acceleration, scales it by sensitivity and clamps it
                // to -1..1 before shaping. For example, x = -0.2 with sensitivity 3 gives 0.6.
                var val = -Input.acceleration.x;
                var sensitivity = profile.steeringSensitivity;
                var linearity = profile.steeringLinearity;
                val = Mathf.Clamp(val * sensitivity, -1, 1);
                val = Linearize(val, linearity);
                return val;
            default:
                return 0;
        }
    }

    public float GetAcceleration()
    {
        switch (controlProfile.acceleration)
        {
            case AccelerationType.Auto:
                // Auto acceleration drops to 0 while a brake or handbrake was pressed when they
                // were last polled. PlayerCarControl calls this before GetBrake and GetHandBrake,
                // so these states come from the previous frame.
                return m_isHandbrakePressed || m_isBrakePressed ? 0f : 1f;

            case AccelerationType.Pedal:
                // Active nitro also gives full throttle. Because && binds tighter than ||, the
                // throttle button is checked only when nitro is off.
                return GetNitroInput().IsNitroActivated() || throttle != null && throttle.isPressed ? 1f : 0f;
            default:
                return 0f;
        }
    }

    public float GetBrake()
    {
        // Reset first, so brake types other than Pedal and OnScreen report no brake.
        m_isBrakePressed = false;
        switch (controlProfile.brake)
        {
            case BrakeType.Pedal:
                m_isBrakePressed = brake.isPressed;
                break;
            case BrakeType.OnScreen:
                m_isBrakePressed = autoBrake.isPressed;
                break;
        }

        return m_isBrakePressed ? 1f : 0f;
    }

    public float GetHandBrake()
    {
        m_isHandbrakePressed = controlProfile.handbrakeOn && handbrake.isPressed;
        return m_isHandbrakePressed ? 1f : 0;
    }

    public bool GetNitro()
    {
        // Readiness is queried before the brake check, so the nitro button's touchability follows
        // readiness every frame, even while braking.
        bool isNitroReady = GetNitroInput().IsNitroReadyToActivate();
        nitro.SetTouchable(isNitroReady);
        if (m_isHandbrakePressed || m_isBrakePressed) return false;
        // The input button named Nitro counts as a press too, but nitro still needs readiness and
        // no brake or handbrake.
        bool nitroActivated = nitro.isPressed || Input.GetButton("Nitro");
        return nitroActivated && isNitroReady;
    }

    public bool GetForceSteeringAssist()
    {
        return false;
    }

    #endregion
    
    #region Private Methods

    private static float Linearize(float val, float linearity)
    {
        // Blends val with val·|val| by a linearity clamped to 0..1: 1 keeps the response linear,
        // and 0 makes it quadratic with the sign kept. For example, val 0.6 with linearity 0.5
        // gives 0.3 + 0.18 = 0.48.
        linearity = Mathf.Clamp01(linearity);
        var returned = val;
        var x = val * Mathf.Abs(val);
        return returned * linearity + x * (1 - linearity);
    }

    #endregion
}
