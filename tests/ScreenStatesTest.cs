/*
 * Drives the game-state machine on the persistent core with real screens. StartWorldMap adds the
 * services to the keep-alive object, places the world map and garage states under a States object
 * and lets the machine enter the world map. The tests then push screens or change states and run
 * two engine frames after each step. They compare the shown screen names, the top screen and the
 * top garage row's back button with what they were before. Back presses the escape key, so each
 * back goes through the engine's input.
 */
using System.Linq;
using System.Collections.Generic;
using Ads;
using DI;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The state machine (States) with the world map and the garage on the persistent core: each state enters with its screens
    // and leaves with them; the back key goes through NavigationHistoryManager.
    public class ScreenStatesTest : CoreTest
    {
        /// <summary>
        /// IAPManager gets a PurchaseService on its own GameObject through the setup callback, and
        /// the States component is added last, after both states are in place under it.
        /// </summary>
        private static WorldMapState StartWorldMap()
        {
            StartCore(keepAlive =>
            {
                Example.Scenes.Add<FuelService>(keepAlive);
                Example.Scenes.Add<BoostersManager>(keepAlive);
                Example.Scenes.Add<Custom.ChapterManager>(keepAlive);
                Example.Scenes.Add<DifficultyCompensatorProxy>(keepAlive);
                Example.Scenes.Add<XRace>(keepAlive);
                Example.Scenes.Add<RandomRace>(keepAlive);
                Example.Scenes.Add<AdsManager>(keepAlive);
                Example.Scenes.Add<IAPManager>(keepAlive, m => m.gameObject.AddComponent<PurchaseService>());
                Example.Scenes.Add<NavigationHistoryManager>(keepAlive);
                var states = new GameObject("States");
                states.transform.SetParent(keepAlive.transform, false);
                Example.Scenes.Add<WorldMapState>(states);
                Example.Scenes.Add<GarageGUIState>(states);
                states.AddComponent<States>();
            });
            // the machine enters its first state on its own
            Assert.True(States.IsCurrent<WorldMapState>());
            return States.State<WorldMapState>();
        }

        // The shown screens of a state, bottom to top as they are drawn, with the top row's back button.
        private static List<string> Shown(BaseGameState state)
        {
            // Only the context's isActive flag decides here, not whether its GameObject is active;
            // the back button entry comes after every screen whenever the top row exists.
            var shown = new List<string>();
            foreach (Transform child in state.contextOwner.canvas.transform)
            {
                var context = child.GetComponent<BaseContext>();
                if (context != null && context.isActive)
                    shown.Add(child.name);
            }
            var topRow = state.contextOwner.Get<UITopGarageRowContext>();
            if (topRow != null)
                shown.Add("back button " + topRow.IsBackButtonVisible());
            return shown;
        }

        private static void Back()
        {
            // Two frames follow the key press, as after every other step in these tests.
            Engine.PressKey("escape");
            Engine.RunFrames(2);
        }

        [Fact]
        public void ModalWindowOpenedAndClosedLeavesTheStackAsItWas()
        {
            WorldMapState worldMap = StartWorldMap();
            ContextOwner owner = worldMap.contextOwner;
            owner.Push<UICampaignMapContext>();
            Engine.RunFrames(2);
            List<string> before = Shown(worldMap);
            BaseContext top = owner.GetTopContextItem();

            // ok records that the OK callback ran; it is checked two frames after the button.
            bool ok = false;
            UIModalWindowContext modal = UIModalWindowContext.Show(owner, "#ui_attention", "#ui_attention", "#ui_ok", () => ok = true);
            Engine.RunFrames(2);
            Assert.Same(modal, owner.GetTopContextItem());
            modal.OnOkButton();
            Engine.RunFrames(2);
            Assert.True(ok);
            Assert.Equal(before, Shown(worldMap));
            Assert.Same(top, owner.GetTopContextItem());

            // and closed by the back key
            UIModalWindowContext.Show(owner, "#ui_attention", "#ui_attention", "#ui_ok");
            Engine.RunFrames(2);
            Back();
            Assert.Equal(before, Shown(worldMap));
            Assert.Same(top, owner.GetTopContextItem());
        }

        [Fact]
        public void StatesChangeWithTheirScreensAndBackReturnsToThePreviousState()
        {
            WorldMapState worldMap = StartWorldMap();
            var garage = States.State<GarageGUIState>();
            Assert.Equal(new[] { "UIMapBackground", "UIMapContext", "UITopGarageRowContext", "back button False" }, Shown(worldMap));
            // the map refuses the back key: it is the root
            Back();
            Assert.True(worldMap.isCurrent);

            States.Change<GarageGUIState>();
            Engine.RunFrames(2);
            Assert.Same(garage, States.current);
            Assert.False(worldMap.isCurrent);
            // The map's context owner object is deactivated and its UIMapContext is gone, while
            // the garage has built its UISelectCarContext.
            Assert.False(worldMap.contextOwner.gameObject.activeSelf);
            Assert.Null(worldMap.contextOwner.Get<UIMapContext>());
            Assert.NotNull(garage.contextOwner.Get<UISelectCarContext>());

            // Back leaves the garage for the world map, and the garage's screen is gone with it.
            Back();
            Assert.Same(worldMap, States.current);
            Assert.False(garage.isCurrent);
            Assert.Null(garage.contextOwner.Get<UISelectCarContext>());
            Assert.Equal(new[] { "UIMapBackground", "UIMapContext", "UITopGarageRowContext", "back button False" }, Shown(worldMap));

            // the world map is a root: coming to it by a change (not by back) forgets the way there
            States.Change<GarageGUIState>();
            Engine.RunFrames(2);
            States.Change<WorldMapState>();
            Engine.RunFrames(2);
            // GoBack after returning to the map by a change leaves the map current: the garage
            // visit before it no longer counts as a way back.
            DependencyInjector.Resolve<NavigationHistoryManager>().GoBack();
            Engine.RunFrames(2);
            Assert.Same(worldMap, States.current);
        }

        // The top row's cheat button opens the cheat panel; its difficulty compensator editor applies a typed coefficient,
        // saves it and closes.
        [Fact]
        public void TheCheatPanelsCompensatorEditorAppliesAndSavesATypedCoefficient()
        {
            WorldMapState map = StartWorldMap();
            // The settings prefabs are registered before the top row's cheat button is pressed.
            Example.SettingsPrefabs.Register();
            map.contextOwner.Get<UITopGarageRowContext>().OnCheatPanel();
            map.contextOwner.Get<UICheatPanelContext>().OnDifficultyCompensatorButton();
            var cheat = map.contextOwner.Get<UICheatSetupDifficultyCompensatorContext>();
            // Exactly one editor in the panel must be for Duel, since Single throws otherwise;
            // -0.25 is typed into its text field.
            cheat.GetComponentsInChildren<UI.SmallComponents.DifficultyCompensatorCoeffEditor>().Single(e => e.stageType == DB.Meta.StageType.Duel).valueEditor.text = "-0.25";
            cheat.OnApply();

            Assert.Equal(-0.25f, DependencyInjector.Resolve<DifficultyCompensatorProxy>().compensator.GetCoeffValue(DB.Meta.StageType.Duel));
            // A fresh DifficultyCompensator built from the base model and loaded from the save
            // data shows that the value was saved, not only set on the live proxy.
            var saved = new DifficultyCompensator(DependencyInjector.Resolve<DB.BaseModel>());
            DependencyInjector.Resolve<SaveData.SaveDataProxy>().Get<SaveData.DifficultyCompensatorSaveData>().LoadCoeffs(saved.coeffs);
            Assert.Equal(-0.25f, saved.GetCoeffValue(DB.Meta.StageType.Duel));
            // Apply closes the editor but leaves the cheat panel open under it.
            Assert.False(cheat.isActive);
            Assert.True(map.contextOwner.Get<UICheatPanelContext>().isActive);
        }
    }
}
