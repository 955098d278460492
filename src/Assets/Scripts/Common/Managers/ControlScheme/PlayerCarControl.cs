/*
 * Holds the current player car controller. Every frame it reads steering, pedals, handbrake and
 * nitro from the registered control scheme, adjusts them and passes them to the player car.
 * Schemes register through the static SetControlScheme, which moves the gear event subscriptions
 * to the new scheme and reapplies transmission and save-data settings to the car. Assigning
 * playerCar reapplies those settings too. An optional modifier can rewrite every value just before
 * it is applied.
 */
using PelvaLix.InputControl;
using DI;
using SaveData;
using UnityEngine;

[AddComponentMenu("Scripts/Generic/Input/PlayerCarControl")]
public class PlayerCarControl : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only by the same object, so destroying an older object
    /// does not unset a newer instance.
    /// </summary>
    public static PlayerCarControl instance { get; private set; }

    [SerializeField]
    private PlayerCar m_car;
    public PlayerCar playerCar
    {
        get => m_car;
        set
        {
            m_car = value;
            ApplyToCar();
        }
    }

    private IControlScheme m_inputControlScheme;
    private ICarControlModifier m_carControlModifier;
    private float m_autoBrake;

    public static void SetControlScheme(IControlScheme s)
    {
        // Calls made before Awake or after destruction are dropped, since there is no instance to
        // store the scheme.
        if (instance != null)
        {
            // Unsubscribing from the old scheme first stops a replaced scheme from still driving
            // gear changes.
            if(instance.m_inputControlScheme != null)
            {
                instance.m_inputControlScheme.GearUpEvent -= instance.OnGearUp;
                instance.m_inputControlScheme.GearDownEvent -= instance.OnGearDown;
            }

            instance.m_inputControlScheme = s;

            if (instance.m_inputControlScheme != null)
            {
                instance.m_inputControlScheme.GearUpEvent += instance.OnGearUp;
                instance.m_inputControlScheme.GearDownEvent += instance.OnGearDown;
            }

            instance.ApplyToCar();
        }
    }

    public static void SetCarControlModifier(ICarControlModifier modifier)
    {
        if (instance != null)
            instance.m_carControlModifier = modifier;
    }

    #region Private Methods

    private bool IsAutoShift()
    {
        return m_inputControlScheme.IsAutoShift();
    }

    void OnGearUp()
    {
        // Gear buttons shift only when a car is set and the scheme is not in automatic mode.
        if (m_car && !IsAutoShift()) m_car.baseCar.pelvaLix.GearUp();
    }

    void OnGearDown()
    {
        if (m_car && !IsAutoShift()) m_car.baseCar.pelvaLix.GearDown();
    }

    void Awake()
    {
        this.MakeDependenciesInjected();
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            if (m_inputControlScheme != null)
            {
                m_inputControlScheme.GearUpEvent -= OnGearUp;
                m_inputControlScheme.GearDownEvent -= OnGearDown;
            }

            instance = null;
        }
    }

    void Update()
    {
        if (!m_car || m_inputControlScheme == null) return;

        var icc = m_inputControlScheme;

        bool forceSteeringAssist = icc.GetForceSteeringAssist();
        float steering = icc.GetSteering();

        // Acceleration is read before brake and handbrake, which matters for schemes that derive
        // acceleration from stored brake state.
        float acceleration = icc.GetAcceleration();
        float brake = icc.GetBrake();
        float handbrake = icc.GetHandBrake();
        bool nitro = icc.GetNitro();

        bool isAutoShift = IsAutoShift();

        bool steeringAssist = UserSettings.steeringAssistent;
        bool handbrakeAllowed = UserSettings.handbrake;

        // Automatic reverse with automatic transmission
        if (isAutoShift)
            CarUtils.AutoReverse(m_car.baseCar, ref acceleration, ref brake);

        // The user setting overrides the scheme. The handbrake is zeroed after auto-reverse but
        // before the modifier, so a modifier can still set it.
        if (!handbrakeAllowed) handbrake = 0;

        // Call user-defined modifier hook
        if (m_carControlModifier != null)
            m_carControlModifier.PlayerCarControlModify(ref icc, ref steering, ref acceleration, ref brake, ref handbrake, ref nitro);

        // User steering assist and the scheme's forced assist are combined. m_autoBrake comes from
        // the last ApplyToCar.
        m_car.ApplyInputControl(steering, acceleration, brake, handbrake, steeringAssist || forceSteeringAssist, nitro, m_autoBrake);
    }

    #endregion

    #region Public Methods

    public void ApplyToCar()
    {
        // Runs only when the component is enabled and has both a scheme and a car, so whichever of
        // the two is set last applies the settings.
        if (this.enabled && m_inputControlScheme != null && m_car)
        {
            m_car.baseCar.pelvaLix.gearShifting = IsAutoShift() ? PelvaLix.GearShiftType.Automatic : PelvaLix.GearShiftType.Manual;
            m_car.baseCar.pelvaLix.driftMode = false;

            var saveDataModel = DependencyInjector.Resolve<SaveDataProxy>();
            var inputControlModel = saveDataModel.Get<InputControlSaveData>();
            // The save data's autoBrake flag becomes 1 or 0 and is passed to the car every frame
            // in Update.
            m_autoBrake = inputControlModel.autoBrake ? 1 : 0;

            m_car.UpdatePelvaLixSettings(inputControlModel);
        }
    }

    #endregion
}
