/*
 * Stores the player's driving-control settings: the selected steering type, one control profile
 * per steering type (tilt and buttons), and the auto-brake and traction-control flags. Reads and
 * edits go through the selected profile, which selectedInputControlType picks. SetProfile writes
 * an edited profile back, routing it by the profile's own steering field. Most mutators end by
 * raising DataInvalidatedEvent through Invalidate, but the constructor and flex-layout saves can
 * skip it.
 */
using System;
using PelvaLix.InputControl;
using PelvaLix.InputControl.Enums;
using UnityEngine;

namespace SaveData
{
    public class InputControlSaveData : ISaveData
    {
        public SteeringType selectedInputControlType { get; private set; }

        public event Action<ISaveData> DataInvalidatedEvent;
        public InputControlProfile profileTilt;
        public InputControlProfile profileButtons;
        public bool autoBrake = true;
        public bool tractionControl = true;

        /// <summary>
        /// Defaults are set without notifying, since nothing can be subscribed during construction.
        /// Each profile is then initialised with its steering type, so SetProfile later routes it
        /// to the matching field.
        /// </summary>
        public InputControlSaveData()
        {
            ResetToDefaults(false);
            profileTilt.Init(SteeringType.DeviceTilt);
            profileButtons.Init(SteeringType.Buttons);
        }

        /// <summary>
        /// Buttons selects the buttons profile, and every other steering value falls back to the
        /// tilt profile, the same rule GetProfile uses.
        /// </summary>
        public float GetSteeringSensitivity()
        {
            return selectedInputControlType == SteeringType.Buttons ? profileButtons.steeringSensitivity : profileTilt.steeringSensitivity;
        }
        public InputControlProfile GetSelectedProfile()
        {
            return GetProfile(selectedInputControlType);
        }
        public InputControlProfile GetProfile(SteeringType steerType)
        {
            return steerType == SteeringType.Buttons ? profileButtons : profileTilt;
        }
        /// <summary>
        /// Routing uses profile.steering, not the selected type, so a profile always lands in the
        /// field for its own steering type.
        /// </summary>
        public void SetProfile(InputControlProfile profile, bool invalidate = true)
        {
            if (profile.steering == SteeringType.Buttons)
                profileButtons = profile;
            else
                profileTilt = profile;

            if (invalidate)
                Invalidate();
        }

        public bool IsUsingCustomFlexControls()
        {
            return GetSelectedProfile().isUsingCustomFlexControls;
        }
        /// <summary>
        /// The selected profile is fetched, changed and stored back through SetProfile, which also
        /// notifies subscribers.
        /// </summary>
        public void SetUsingCustomFlexControls(bool usingCustom)
        {
            var profile = GetSelectedProfile();
            profile.isUsingCustomFlexControls = usingCustom;
            SetProfile(profile);
        }

        public void SelectControlProfile(SteeringType steerType)
        {
            selectedInputControlType = steerType;
            Invalidate();
        }

        /// <summary>
        /// The acceleration and brake scheme is applied to both profiles, so switching steering
        /// type keeps the same pedal setup.
        /// </summary>
        public void SetControlScheme(AccelerationType accType, BrakeType brakeType)
        {
            profileTilt.Set(accType, brakeType);
            profileButtons.Set(accType, brakeType);
            Invalidate();
        }
        /// <summary>
        /// Resets the selected type, both flags and both profiles, and notifies subscribers unless
        /// invalidate is false.
        /// </summary>
        public void ResetToDefaults(bool invalidate = true)
        {
            selectedInputControlType = SteeringType.DeviceTilt;

            autoBrake = true;
            tractionControl = true;

            profileTilt.ResetToDefaults();
            profileButtons.ResetToDefaults();

            if (invalidate)
                Invalidate();
        }

        // Flex controls
        public void SaveFlexControlState(FlexibleInputControlTag flexTag, RectTransform rectTransform, bool invalidate = false)
        {
            // Stores the on-screen layout of one flexible control in the selected profile. By
            // default no notification is raised, so repeated layout updates stay silent until
            // invalidate is true or Invalidate is called.
            var profile = GetSelectedProfile();
            profile.SetFlexControlState(flexTag, rectTransform);
            SetProfile(profile, invalidate);
        }

        public void Invalidate()
        {
            DataInvalidatedEvent.Call(this);
        }

        /// <summary>
        /// Decides whether a flexible control applies to the selected profile. Gear buttons need a
        /// manual transmission, steering buttons need Buttons steering, and brake and throttle need
        /// their pedal types. Handbrake follows handbrakeOn, and nitro is always active.
        /// </summary>
        public bool IsControlActive(FlexibleInputControlTag tag)
        {
            var profile = GetSelectedProfile();
            switch (tag)
            {
                case FlexibleInputControlTag.GearUp:
                case FlexibleInputControlTag.GearDown:
                    return profile.transmissionType == TransmissionType.Manual;

                case FlexibleInputControlTag.SteeringLeft:
                case FlexibleInputControlTag.SteeringRight:
                    return profile.steering == SteeringType.Buttons;

                case FlexibleInputControlTag.Brake:
                    return profile.brake == BrakeType.Pedal;

                case FlexibleInputControlTag.Handbrake:
                    return profile.handbrakeOn;

                case FlexibleInputControlTag.Throttle:
                    return profile.acceleration == AccelerationType.Pedal;

                case FlexibleInputControlTag.Nitro:
                    return true;

                // Any tag not listed above is reported inactive.
                default:
                    return false;
            }
        }
    }
}
