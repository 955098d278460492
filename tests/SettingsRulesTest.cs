/*
 * Tests that user settings, control layouts and a reset-all last across a relaunch. Each test
 * starts the core, changes something, calls `Application.Quit`, and then calls `Relaunch`.
 * `Relaunch` resets the engine, clears state held in memory and starts the core again, so that
 * only what was written out can be read back. The flex editor test drives drags through synthetic
 * pointer events and checks positions and sizes against the workspace's world corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DI;
using PelvaLix.InputControl.Enums;
using SaveData;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    // Settings, controls and reset all, kept across launches: a launch quits, then a new one (new engine, the same
    // PlayerPrefs folder, the statics of a new process) reads them back.
    public class SettingsRulesTest : CoreTest
    {
        private static void StartSettings(GameObject keepAlive)
        {
            // The settings, music and sound components go on the keep-alive object that
            // `StartCore` hands in.
            Example.Scenes.Add<UserSettings>(keepAlive);
            Example.Scenes.Add<MusicPlayer>(keepAlive);
            Example.Scenes.Add<SoundManager>(keepAlive);
        }

        private static void Relaunch()
        {
            Engine.Reset();
            // Every non-public static of a nullable type in `UserSettings` is set to null, as a
            // new process would start, so the settings must be read back rather than kept from
            // before the quit.
            foreach (FieldInfo f in typeof(UserSettings).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (Nullable.GetUnderlyingType(f.FieldType) != null)
                    f.SetValue(null, null);
            // Drops the PlayerPrefs values held in memory; only what reached the PlayerPrefs
            // folder can survive.
            typeof(PlayerPrefs).GetField("s_values", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            StartCore(StartSettings);
        }

        [Fact]
        public void VolumesAndSpeedUnitHoldAfterARestartAndTheVolumesApplyAtLaunch()
        {
            StartCore(StartSettings);
            UserSettings.musicVolume = 0.25f;
            UserSettings.soundFXVolume = 0.1f;
            // The opposite of the current unit is chosen, so a default coming back after the
            // relaunch cannot pass the check.
            UserSettings.speedUnit = UserSettings.isSpeedKmh ? SpeedUnit.MPH : SpeedUnit.KMH;
            // `speedUnit` is nullable; its value is kept for the comparison after the relaunch.
            SpeedUnit chosen = UserSettings.speedUnit.Value;
            Application.Quit();

            Relaunch();

            Assert.Equal(0.25f, UserSettings.musicVolume);
            Assert.Equal(0.1f, UserSettings.soundFXVolume);
            Assert.Equal(chosen, UserSettings.speedUnit);
            // applied at launch: the music's and the sounds' mixer levels
            Engine.RunFrames(3);
            var mixer = (UnityEngine.Audio.AudioMixer)typeof(SoundManager).GetField("m_audioMixer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<SoundManager>());
            float music, sounds;
            Assert.True(mixer.GetFloat("Music Volume", out music));
            Assert.True(mixer.GetFloat("Sound Volume", out sounds));
            // The mixer takes decibels: 20·log10(0.25) ≈ -12.041, compared to three decimals.
            Assert.Equal(20f * Mathf.Log10(0.25f), music, 3);
            // 20·log10(0.1) = -20.
            Assert.Equal(-20f, sounds, 3);
        }

        [Fact]
        public void ControlSchemeAndAMovedControlHoldAfterARestart()
        {
            StartCore();
            var controls = DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>();
            controls.SelectControlProfile(SteeringType.Buttons);
            var nitro = new GameObject("nitro", typeof(RectTransform)).GetComponent<RectTransform>();
            nitro.anchoredPosition = new Vector2(120f, 40f);
            // The position is saved into the selected profile, Buttons, only.
            controls.SaveFlexControlState(FlexibleInputControlTag.Nitro, nitro, true);
            controls.SetUsingCustomFlexControls(true);
            Application.Quit();

            Relaunch();

            controls = DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>();
            Assert.Equal(SteeringType.Buttons, controls.selectedInputControlType);
            Assert.True(controls.IsUsingCustomFlexControls());
            InputControlProfile profile = controls.GetSelectedProfile();
            Assert.True(profile.HasFlexControlState(FlexibleInputControlTag.Nitro));
            // The saved position comes back as a `Vector3` with z at 0.
            Assert.Equal(new Vector3(120f, 40f, 0f), profile.flexControlStates[FlexibleInputControlTag.Nitro].anchoredPosition);
            // The other profiles stay untouched, since the save went to Buttons alone.
            Assert.False(controls.GetProfile(SteeringType.DeviceTilt).HasFlexControlState(FlexibleInputControlTag.Nitro));

            // the next race's controls, shown, take the buttons' view with the moved control
            Example.Scenes.Add<UIInputControl>(new GameObject("Race", typeof(RectTransform)), Example.Scenes.InputViews);
            UIInputControl.Show(true);
            Assert.Equal("Buttons", UIInputControl.instance.currentView.name);
            var scheme = UIInputControl.instance.currentView.GetComponent<OnScreenControlScheme>();
            // Showing the race controls applies the saved position to the scheme's nitro button.
            Assert.Equal(new Vector2(120f, 40f), ((RectTransform)scheme.nitro.transform).anchoredPosition);
        }

        [Fact]
        public void ResetAllRaisesItsEventQuitsAndTheNextLaunchIsAFreshProfile()
        {
            StartCore(keepAlive => Example.Scenes.Add<ResetAllController>(keepAlive));
            var money = DependencyInjector.Resolve<MoneyManager>();
            // Read before the 5000 is added: this is what a fresh profile must have again.
            int startMoney = money.totalMoney;
            money.AddMoney(5000);
            DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>().SelectControlProfile(SteeringType.Buttons);
            // Without these frames the changes might never be written, and the fresh profile after
            // the reset would prove nothing.
            Engine.RunFrames(400); // the batched saves are written
            int raised = 0;
            GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.ResetAllEvent>.EventHappened += e => raised++;

            UnityEngine.Object.FindObjectOfType<ResetAllController>().ResetAll();

            Assert.Equal(1, raised);
            // The reset asks the engine to quit; the relaunch that follows stands for the next
            // launch.
            Assert.True(Engine.quitRequested);
            Relaunch();
            Assert.Equal(startMoney, DependencyInjector.Resolve<MoneyManager>().totalMoney);
            // The next launch no longer has Buttons selected, since the saved controls were
            // cleared.
            Assert.NotEqual(SteeringType.Buttons, DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>().selectedInputControlType);
        }

        private static FlexibleInputControlEditor Nitro(UISettingsMenuFlexControlsContext editor)
        {
            // `Single` throws unless exactly one nitro editor is in the workspace.
            return editor.flexWorkspace.GetComponentsInChildren<FlexibleInputControlEditor>().Single(e => e.flexTag == FlexibleInputControlTag.Nitro);
        }

        // The finger over the workspace drags the area by the offset, in ten steps (the overlay canvas: screen points are world points).
        private static void Drag(FlexDragArea area, RectTransform workspace, Vector2 offset)
        {
            // The drag starts where the area is; the workspace is listed as hovered so the drop
            // lands over it.
            var data = new PointerEventData(EventSystem.current) { position = area.transform.position, hovered = new List<GameObject> { workspace.gameObject } };
            area.OnBeginDrag(data);
            for (int i = 0; i < 10; i++)
            {
                // Each step moves by a tenth: an offset of (-300, 100) gives (-30, 10) per step.
                data.position += offset / 10f;
                area.OnDrag(data);
            }
            area.OnEndDrag(data);
        }

        // The flexible controls editor (the controls page's "edit layout"): a control (the nitro button, shown in every profile) dragged is kept when the editor opens again;
        // a corner dragged inward stops at the control's least size, outward at the workspace's border.
        [Fact]
        public void TheFlexEditorKeepsAMovedControlAndResizesWithinItsLeastSizeAndTheWorkspace()
        {
            StartCore();
            Example.SettingsPrefabs.Register();
            var owner = new GameObject("UI", typeof(RectTransform)).AddComponent<ContextOwner>();
            var editor = owner.Push<UISettingsMenuFlexControlsContext>();
            FlexibleInputControlEditor nitro = Nitro(editor);
            // The expected position is taken before the drag, from where the nitro button started.
            Vector2 moved = nitro.rectTransform.anchoredPosition + new Vector2(-300f, 100f);
            Drag(nitro.dragArea, editor.flexWorkspace, new Vector2(-300f, 100f));
            Assert.Equal(moved, nitro.rectTransform.anchoredPosition);
            owner.Pop();
            // A frame after closing lets the editor's save take effect before it is checked.
            Engine.Frame();
            Assert.True(DependencyInjector.Resolve<SaveDataProxy>().Get<InputControlSaveData>().IsUsingCustomFlexControls());

            editor = owner.Push<UISettingsMenuFlexControlsContext>();
            nitro = Nitro(editor);
            Assert.Equal(moved, nitro.rectTransform.anchoredPosition);

            // The top-right corner, so a drag toward the lower left shrinks the control.
            FlexResizeArea corner = nitro.resizeAreas.Single(a => a.resizeType == FlexResizeType.UpRight);
            Drag(corner, editor.flexWorkspace, new Vector2(-400f, -400f));
            // 400 inward is more than the control has; the size stops at its least size, between
            // 120 and 125.
            Assert.InRange(nitro.rectTransform.rect.width, 120f, 125f);
            Assert.InRange(nitro.rectTransform.rect.height, 120f, 125f);

            Drag(corner, editor.flexWorkspace, new Vector2(3000f, 3000f));
            var corners = new Vector3[4];
            var border = new Vector3[4];
            nitro.rectTransform.GetWorldCorners(corners);
            editor.flexWorkspace.GetWorldCorners(border);
            // the corner stops at the border (the code crops to within a unit of it), the opposite corner stays
            Assert.InRange(corners[2].x, border[2].x - 1.5f, border[2].x + 1.5f);
            Assert.InRange(corners[2].y, border[2].y - 1.5f, border[2].y + 1.5f);
            // Index 0, the bottom-left corner, stays where the moved control had it.
            Assert.InRange(corners[0].x, 419.5f, 420.5f);
            Assert.InRange(corners[0].y, -180.5f, -179.5f);
            owner.Pop(); // the editor closes (it leaves the race controls' prefab editing mode, a static, for the next launch)
        }
    }
}
