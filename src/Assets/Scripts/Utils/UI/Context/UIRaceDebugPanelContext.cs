/*
 * Provides a debug overlay for races. Its panel is shown only while the showDebugInfo setting is
 * on, and then the score breakdown refreshes every frame. While active, a toggle and two sliders
 * write straight into the user box-scaling settings and Time.timeScale. Listeners are added in
 * OnActivate and removed in OnDeactivate. The race scores are fetched lazily and dropped on
 * deactivate. The public handlers are meant for buttons: triggering nitro, resetting the car to
 * the track, toggling the AI, switching the camera target's physics mode, camera shake and
 * collider rendering.
 */
using DynamicModels;
using UnityEngine;
using UnityEngine.UI;
using Utils.CustomEvents;

namespace Utils.UI.Context
{
    public class UIRaceDebugPanelContext : BaseContext
    {
        public GameObject commonParent;
        public GameObject topButtonsParent;
        public Text scoreBreakdown;
        public Slider customScalingSlider;
        public Toggle customScalingToggle;
        public Slider timeScaleSlider;
        public Text raceId;

        RaceScores m_raceScores;

        public Text txtNitro;

        public override void Preload()
        {
            base.Preload();
            ObtainRaceScores();
            // Syncs panel visibility with the debug setting before the first activation.
            ShowElements();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            DI.DependencyInjector.MakeDependenciesInjected(this);

            ObtainRaceScores();

            // The current values are assigned before the listeners are added, so the initial sync
            // does not write back.
            customScalingToggle.isOn = UserSettings.userCustomBoxScaling;
            customScalingToggle.onValueChanged.AddListener(value => { UserSettings.userCustomBoxScaling = value; });

            customScalingSlider.value = UserSettings.customBoxScalingValue;
            customScalingSlider.onValueChanged.AddListener(value => { UserSettings.customBoxScalingValue = value; });

            timeScaleSlider.value = Time.timeScale;
            // Changes the global time scale directly, and the change lasts after the panel closes.
            timeScaleSlider.onValueChanged.AddListener(value => { Time.timeScale = value; });

            topButtonsParent.SetActive(true);
        }

        public void OnSwitchTopButtonsPanel()
        {
            topButtonsParent.SetActive(!topButtonsParent.activeSelf);
        }

        public override void OnDeactivate()
        {
            // RemoveAllListeners removes only listeners added from code, matching the ones added
            // in OnActivate.
            customScalingToggle.onValueChanged.RemoveAllListeners();
            customScalingSlider.onValueChanged.RemoveAllListeners();
            timeScaleSlider.onValueChanged.RemoveAllListeners();

            base.OnDeactivate();

            // Cleared so that the next activation fetches the scores again.
            m_raceScores = null;
        }

        void ObtainRaceScores()
        {
            // Fetched once and reused until OnDeactivate clears it.
            if (m_raceScores == null)
            {
                m_raceScores = DynamicModelManager.Get<RaceScores>();
            }
        }

        /// <summary>
        /// The breakdown text is rebuilt every frame, but only while debug info is on.
        /// </summary>
        void Update()
        {
            if (ShowElements())
            {
                scoreBreakdown.text = m_raceScores.ToString();
            }
        }

        bool ShowElements()
        {
            var shouldShow = UserSettings.showDebugInfo;

            // SetActive is called only when the state differs from the setting; the setting is
            // returned for the caller.
            if (shouldShow != commonParent.activeSelf)
            {
                commonParent.SetActive(shouldShow);
            }

            return shouldShow;
        }

        public void SpentNitro()
        {
            // Does nothing when there is no player car or the car has no nitro.
            var nitro = (RaceGameCtx.instance.playerCar != null) ? RaceGameCtx.instance.playerCar.racerCar.nitro : null;
            if (nitro != null)
            {
                nitro.activated = true;
            }
        }

        public void OnResetToTrack()
        {
            RaceGameCtx.instance.playerCar.GetExistingComponent<CarResetToTrack>().MakeReset();
        }

        public void OnToggleAI()
        {
            var car = RaceGameCtx.instance.playerCar.baseCar;
            // Toggles the AI agent on the player's base car.
            car.aiAgent.enabled = !car.aiAgent.enabled;
        }

        public void OnResetAI()
        {
            CarXAIApi.ResetAI();
        }

        public void OnToggleAIDisplay()
        {
            RaceGameCtx.instance.aiManager.ToggleAIDisplay();
        }

        public void OnToggleTrafficDisplay()
        {
        }

        public void OnSetTrafficPhysicsMode()
        {
            // Each physics-mode handler needs both an existing CameraSwitch and a target;
            // otherwise it does nothing.
            if (CameraSwitch.instance)
            {
                var carTarget = CameraSwitch.instance.target;
                if (carTarget != null)
                {
                    CarUtils.SetTrafficPhysicsMode(carTarget);
                }
            }
        }

        public void OnSetSimplePhysicsMode()
        {
            if (CameraSwitch.instance)
            {
                var carTarget = CameraSwitch.instance.target;
                if (carTarget != null)
                {
                    CarUtils.SetSimplePhysicsMode(carTarget);
                }
            }
        }

        public void OnSetAdvancedPhysicsMode()
        {
            if (CameraSwitch.instance)
            {
                var carTarget = CameraSwitch.instance.target;
                if (carTarget != null)
                {
                    CarUtils.SetAdvancedPhysicsMode(carTarget);
                }
            }
        }

        public void OnCameraShake()
        {
            GlobalEventSystem.GlobalEventSystem<CameraShakeCauseHappenedEvent>.Raise(new CameraShakeCauseHappenedEvent());
        }

        public void OnDollyZoom()
        {
        }

        public void Render_Normal()
        {
            // None turns off collider visualization, and Road shows road colliders only.
            DebugRender.Instance.SetVisibleColliders(DebugRender.ColViewLayer.None);
        }

        public void Render_RoadCollision()
        {
            DebugRender.Instance.SetVisibleColliders(DebugRender.ColViewLayer.Road);
        }
    }
}
