/*
 * At the start of a drag race, turns a press on this object's touch controls into
 * DragRace.TouchBegan. This happens only before the cars start, and only when the selected
 * profile's acceleration type matches the one set here. On any other stage type the component
 * removes itself in Awake. With a positive deactivateTime, the controls are disabled after a press
 * and re-enabled that many seconds later, so a held press does not report again every frame.
 */
using PelvaLix.InputControl;
using DB.Meta;
using DI;
using Races;
using SaveData;
using UnityEngine;

public class RaceStartingTouchCatcher : MonoBehaviour
{
    public PelvaLix.InputControl.Enums.AccelerationType accelerationType;
    public float deactivateTime;

    private SimpleTouchJoystick m_joystick;
    private EmptySimpleTouchJoystick m_emptyJoystick;
    private SaveDataProxy m_saveDataProxy;
    private InputControlProfile m_inputControlProfile;
    private TouchZone m_touchZone;

    private void Awake()
    {
        if(RaceContextData.lastStageType != StageType.Drag)
        {
            // Destroy(this) removes only this component, not its game object, and the return skips
            // the component lookups.
            Destroy(this);
            return;
        }

        m_joystick = GetComponent<SimpleTouchJoystick>();
        m_emptyJoystick = GetComponent<EmptySimpleTouchJoystick>();
        m_touchZone = GetComponent<TouchZone>();

        UpdateInputControlProfile();
    }

    private void OnEnable()
    {
        // Reloading on enable picks up a profile changed while the object was inactive.
        UpdateInputControlProfile();
    }

    private void UpdateInputControlProfile()
    {
        m_saveDataProxy = m_saveDataProxy ?? DependencyInjector.Resolve<SaveDataProxy>();
        m_inputControlProfile = m_saveDataProxy.Get<InputControlSaveData>().GetSelectedProfile();
    }

    private void Update()
    {
        if(accelerationType != m_inputControlProfile.acceleration || RaceGameCtx.isCarsStarted)
        {
            return;
        }

        if(IsEnabled() && IsPressed())
        {
            DragRace.instance.TouchBegan();
            if(deactivateTime > 0f)
            {
                SetEnable(false);
                // Invoke finds the method by name, so renaming SetEmptyJoystickEnabled would stop
                // the re-enable without any compile error.
                Invoke("SetEmptyJoystickEnabled", deactivateTime);
            }
        }
    }

    private void SetEnable(bool value)
    {
        if(m_touchZone != null)
        {
            m_touchZone.enabled = value;
        }

        if(m_joystick != null)
        {
            m_joystick.enabled = value;
        }

        if(m_emptyJoystick != null)
        {
            m_emptyJoystick.enabled = value;
        }
    }

    private bool IsEnabled()
    {
        // True when any present control is enabled; missing components are ignored.
        return (m_touchZone != null && m_touchZone.enabled)
        || (m_joystick != null && m_joystick.enabled)
        || (m_emptyJoystick != null && m_emptyJoystick.enabled);
    }

    private bool IsPressed()
    {
        return (m_joystick != null && m_joystick.isPressed)
        || (m_emptyJoystick != null && m_emptyJoystick.isPressed);
    }

    private void SetEmptyJoystickEnabled()
    {
        SetEnable(true);
    }
}
