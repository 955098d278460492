using System;
using System.Reflection;
using DI;
using PelvaLix.InputControl.Enums;
using SaveData;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Settings, controls and reset all, kept across launches: a launch quits, then a new one (new engine, the same
    // PlayerPrefs folder, the statics of a new process) reads them back.
    public class SettingsRulesTest : CoreTest
    {
        private static void StartSettings(GameObject keepAlive)
        {
            Example.Scenes.Add<UserSettings>(keepAlive);
            Example.Scenes.Add<MusicPlayer>(keepAlive);
            Example.Scenes.Add<SoundManager>(keepAlive);
        }

        private static void Relaunch()
        {
            Engine.Reset();
            foreach (FieldInfo f in typeof(UserSettings).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (Nullable.GetUnderlyingType(f.FieldType) != null)
                    f.SetValue(null, null);
            typeof(PlayerPrefs).GetField("s_values", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            StartCore(StartSettings);
        }

        [Fact]
        public void VolumesAndSpeedUnitHoldAfterARestart()
        {
            StartCore(StartSettings);
            UserSettings.musicVolume = 0.25f;
            UserSettings.soundFXVolume = 0.1f;
            UserSettings.speedUnit = UserSettings.isSpeedKmh ? SpeedUnit.MPH : SpeedUnit.KMH;
            SpeedUnit chosen = UserSettings.speedUnit.Value;
            Application.Quit();

            Relaunch();

            Assert.Equal(0.25f, UserSettings.musicVolume);
            Assert.Equal(0.1f, UserSettings.soundFXVolume);
            Assert.Equal(chosen, UserSettings.speedUnit);
        }

        [Fact]
        public void ControlSchemeAndAMovedControlHoldAfterARestart()
        {
            StartCore();
            var controls = DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>();
            controls.SelectControlProfile(SteeringType.Buttons);
            var throttle = new GameObject("throttle", typeof(RectTransform)).GetComponent<RectTransform>();
            throttle.anchoredPosition = new Vector2(120f, 40f);
            controls.SaveFlexControlState(FlexibleInputControlTag.Throttle, throttle, true);
            controls.SetUsingCustomFlexControls(true);
            Application.Quit();

            Relaunch();

            controls = DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>();
            Assert.Equal(SteeringType.Buttons, controls.selectedInputControlType);
            Assert.True(controls.IsUsingCustomFlexControls());
            InputControlProfile profile = controls.GetSelectedProfile();
            Assert.True(profile.HasFlexControlState(FlexibleInputControlTag.Throttle));
            Assert.Equal(new Vector3(120f, 40f, 0f), profile.flexControlStates[FlexibleInputControlTag.Throttle].anchoredPosition);
            Assert.False(controls.GetProfile(SteeringType.DeviceTilt).HasFlexControlState(FlexibleInputControlTag.Throttle));
        }

        [Fact]
        public void ResetAllRaisesItsEventQuitsAndTheNextLaunchIsAFreshProfile()
        {
            StartCore(keepAlive => Example.Scenes.Add<ResetAllController>(keepAlive));
            var money = DependencyInjector.Resolve<MoneyManager>();
            int startMoney = money.totalMoney;
            money.AddMoney(5000);
            DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>().SelectControlProfile(SteeringType.Buttons);
            Engine.RunFrames(400); // the batched saves are written
            int raised = 0;
            GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.ResetAllEvent>.EventHappened += e => raised++;

            UnityEngine.Object.FindObjectOfType<ResetAllController>().ResetAll();

            Assert.Equal(1, raised);
            Assert.True(Engine.quitRequested);
            Relaunch();
            Assert.Equal(startMoney, DependencyInjector.Resolve<MoneyManager>().totalMoney);
            Assert.NotEqual(SteeringType.Buttons, DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>().selectedInputControlType);
        }
    }
}
