using PelvaLix.InputControl;
using PelvaLix.InputControl.Enums;
using DB.Globals;
using MivatroDevTools.CGizmos;
using System;
using System.Collections.Generic;
using UI.GUI.Menu.CarSettings;
using UnityEngine;


namespace SaveData
{
    #region InputControlProfile data model

    /// <summary>
    /// Control settings for one steering type. As a struct, its methods change only the copy they
    /// are called on.
    /// </summary>
    [Serializable]
    public struct InputControlProfile
    {
        public string name => steering.ToString();

        /// <summary>
        /// Linearity and sensitivity apply only to tilt steering.
        /// </summary>
        public bool isUsingLinearity => steering == SteeringType.DeviceTilt;
        public bool isUsingSensitivity => steering == SteeringType.DeviceTilt;

        public string deviceName;

        public bool isUsingCustomFlexControls;

        public AccelerationType acceleration;
        public BrakeType brake;
        public bool handbrakeOn;
        public TransmissionType transmissionType;
        public SteeringType steering;
        public bool horizonTiltOn;

        public float steeringLinearity;
        public float steeringSensitivity;

        public Dictionary<FlexibleInputControlTag, FlexControlStateData> flexControlStates;


        /// <summary>
        /// Called when we need to create new profile, i.e. there were no saved profile for this steering type before.
        /// </summary>
        /// <param name="s"></param>
        public void Init(SteeringType s)
        {
            this.steering = s;
            deviceName = SystemInfo.deviceName; // we need it to check if device was recognized correctly: if AvailableManeuverSetsPanel wasn't distinguish device type you can't control the car in any way so you'd have to uninstall/install app

            this.isUsingCustomFlexControls = false;
            ResetToDefaults(); //every new profile starts from defaults of default deviceModel.
        }


        public void Set(AccelerationType acceleration, BrakeType brake)
        {
            this.acceleration = acceleration;
            this.brake = brake;
        }

        public void Set(AccelerationType acceleration, BrakeType brake, bool handbrakeOn, TransmissionType transmissionType, bool horizonTiltOn)
        {
            // The full overload applies the two-argument Set first.
            this.Set(acceleration, brake);
            this.handbrakeOn = handbrakeOn;
            this.transmissionType = transmissionType;
            this.horizonTiltOn = horizonTiltOn;
        }

        public void ResetToDefaults()
        {
            //go with default values for everything except of steering
            //if we use DeviceTilt steering then we want to use device on the set of locators
            Set(AccelerationType.Auto, BrakeType.OnScreen, 
                steering == SteeringType.DeviceTilt ? true : false, 
                TransmissionType.Auto, true);

            if (GlobalParams.instance != null)
            { //Don't expect any difference from spec.
                steeringLinearity = GlobalParams.instance.general.defaultSteeringLinearity;
                steeringSensitivity = GlobalParams.instance.general.defaultSteeringSensitivity;
            }
            else
            { //Either tests, or debugging. MB.
                steeringLinearity = 2.5f;
                steeringSensitivity = 1f;
            }
        }

        /// <summary>
        /// The dictionary is created lazily, sized to the tag count. A repeated tag overwrites its
        /// stored state.
        /// </summary>
        public void SetFlexControlState(FlexibleInputControlTag flexTag, RectTransform tr)
        {
            if (flexControlStates == null)
                flexControlStates = new Dictionary<FlexibleInputControlTag, FlexControlStateData>(
                    ENUM<FlexibleInputControlTag>.COUNT);

            // Snapshots the RectTransform's anchors and position at call time.
            flexControlStates[flexTag] = FlexControlStateData.Create(tr);
        }

        public bool HasFlexControlState(FlexibleInputControlTag flexTag)
        {
            return this.flexControlStates != null && this.flexControlStates.ContainsKey(flexTag);
        }

        public FlexControlStateData GetFlexControlState(FlexibleInputControlTag flexTag)
        {
            // Returns Empty when nothing is stored. Use HasFlexControlState to tell that apart
            // from a stored all-zero layout.
            return HasFlexControlState(flexTag) ? this.flexControlStates[flexTag] : FlexControlStateData.Empty;
        }
    }
    #endregion
}

/// <summary>
/// Serializable snapshot of a RectTransform's anchor layout. Empty is the default value.
/// </summary>
[Serializable]
public struct FlexControlStateData
{
    public Vector2 anchorMin;
    public Vector2 anchorMax;
    public Vector3 anchoredPosition;

    public static readonly FlexControlStateData Empty = new FlexControlStateData();

    public static FlexControlStateData Create(RectTransform tr)
    {
        // RectTransform.anchoredPosition is a Vector2, so the stored Vector3 gets z = 0.
        return new FlexControlStateData()
        {
            anchorMin = tr.anchorMin,
            anchorMax = tr.anchorMax,
            anchoredPosition = tr.anchoredPosition,
        };
    }
}
