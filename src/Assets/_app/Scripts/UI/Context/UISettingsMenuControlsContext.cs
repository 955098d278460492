/*
 * Settings screen for steering mode and driving assists, which reads and writes the input-control
 * save data. On each activation it injects dependencies and then copies the stored values into the
 * toggles. The toggle handlers write back only on a change and mark the data invalid. When
 * countdownOnEscape is set, Escape closes this screen and pushes the race resume countdown instead
 * of doing normal back navigation.
 */
using DI;
using PelvaLix.InputControl.Enums;
using SaveData;
using UnityEngine;
using UnityEngine.UI;

public class UISettingsMenuControlsContext : BaseSettingsContext
{
    [Header("Steering")]
    public Toggle steeringTiltToggle;
    public Toggle steeringButtonsToggle;

    [Header("Assists")]
    public Toggle autoBrakeToggle;
    public Toggle tractionControlToggle;

    [Dependency]
    private SaveDataProxy m_saveDataProxy;

    // открыто из гонки: по Escape вернуться в гонку через отсчёт
    public bool countdownOnEscape { get; set; }

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    public override void OnActivate()
    {
        base.OnActivate();

        // This must run before UpdateToggles, which reads m_saveDataProxy.
        DependencyInjector.MakeDependenciesInjected(this);

        UpdateToggles();
    }

    private void UpdateToggles()
    {
        var saveData = m_saveDataProxy.Get<InputControlSaveData>();

        steeringTiltToggle.isOn = saveData.selectedInputControlType == SteeringType.DeviceTilt;
        steeringButtonsToggle.isOn = saveData.selectedInputControlType == SteeringType.Buttons;
        autoBrakeToggle.isOn = saveData.autoBrake;
        tractionControlToggle.isOn = saveData.tractionControl;
    }

    /// <summary>
    /// While countdownOnEscape is set this reports blocking, so generic back handling defers to
    /// OnEscape.
    /// </summary>
    public override bool IsBlockingGoingBack(bool isPhysicalKey)
    {
        return countdownOnEscape || base.IsBlockingGoingBack(isPhysicalKey);
    }

    public override bool OnEscape()
    {
        if (countdownOnEscape)
        {
            // The flag is one-shot and is cleared before the screen is swapped for the countdown.
            countdownOnEscape = false;

            owner.UnsafeRemove<UISettingsMenuControlsContext>();
            owner.Push<UIRaceResumeCounterContext>();
            return true;
        }

        return base.OnEscape();
    }

    public void OnToggleSteeringTilt(bool value)
    {
        // Only a switch to on selects a mode; an off event changes nothing.
        if (value)
        {
            SelectSteering(SteeringType.DeviceTilt);
        }
    }

    public void OnToggleSteeringButtons(bool value)
    {
        if (value)
        {
            SelectSteering(SteeringType.Buttons);
        }
    }

    public void OnToggleAutoBrake(bool value)
    {
        var saveData = m_saveDataProxy.Get<InputControlSaveData>();
        // The data is written and invalidated only when the value differs, so repeating the stored
        // value does nothing.
        if (saveData.autoBrake != value)
        {
            saveData.autoBrake = value;
            saveData.Invalidate();
        }
    }

    public void OnToggleTractionControl(bool value)
    {
        var saveData = m_saveDataProxy.Get<InputControlSaveData>();
        if (saveData.tractionControl != value)
        {
            saveData.tractionControl = value;
            saveData.Invalidate();
        }
    }

    public void OnEditLayoutClick()
    {
        owner.HideStackAndPush<UISettingsMenuFlexControlsContext>();
    }

    public void OnResetClick()
    {
        var saveData = m_saveDataProxy.Get<InputControlSaveData>();
        saveData.ResetToDefaults();

        // Pushes the reset values back into the toggles.
        UpdateToggles();
    }

    private void SelectSteering(SteeringType steeringType)
    {
        var saveData = m_saveDataProxy.Get<InputControlSaveData>();
        if (saveData.selectedInputControlType != steeringType)
        {
            saveData.SelectControlProfile(steeringType);
        }
    }
}
