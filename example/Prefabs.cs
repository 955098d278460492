using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    // What the prefabs hold beyond their serialized fields (prefab files are not written): the components the code looks up.
    public static class Prefabs
    {
        public static void Register()
        {
            Screen<UISelectCarContext>(p => p.carSlotsParent.gameObject.AddComponent<ToggleGroup>());
            Screen<UIBottomGarageRowContext>(row =>
            {
                Cost(row.deliveryButton.costPanel);
                UnityEditor.Events.UnityEventTools.AddPersistentListener(Child<Button>(row.controlsPanel.transform, "btnCarTiles").onClick, row.OnCarTilesButton);
            });
            // The car tiles slide in by the screen's width (UI throughout); their template is a tile that takes a tap.
            Engine.RegisterPrefab(UIUtils.ResourcesPathToGuiPrefabs + nameof(UIGarageCarTilesContext), () =>
            {
                var tiles = new GameObject(nameof(UIGarageCarTilesContext), typeof(RectTransform)).AddComponent<UIGarageCarTilesContext>();
                Object.DestroyImmediate(tiles.carChoiceTemplate.gameObject);
                tiles.carChoiceTemplate = Child<UI.Templates.CarTileCard>(tiles, "carChoiceTemplate");
                return tiles.gameObject;
            });
            Screen<UICarUpgradeTypeListPanel>(panel =>
            {
                panel.upgradeTypeListToggle = panel.typesScrollViewContent.gameObject.AddComponent<ToggleGroup>();
                panel.upgradeTypeListToggle.allowSwitchOff = true;
                panel.itemUpgradeType.GetComponent<Toggle>().group = panel.upgradeTypeListToggle;
            });
            // An upgrade card's buy views (coins enough or not) show its price and setup time.
            Screen<UICarUpgradeDetailsPanel>(p =>
            {
                UpgradeStatePanel state = p.itemUpgradeModuleCard.upgradeStatePanel;
                foreach (GameObject view in new[] { state.stateBuy, state.stateNoMoney })
                {
                    state.costTexts.Add(Child<TMPro.TextMeshProUGUI>(view.transform, "costText"));
                    state.setupTimerTexts.Add(Child<TMPro.TextMeshProUGUI>(view.transform, "setupTimeText"));
                }
            });
            // The no-free-mechanics panel lists the upgrades in process from its item template.
            Screen<UINoFreeMechanicsPanelContext>(p => Child<CarUpgradeItem>(p.itemsPanel, "upgradeItem"));
            // The monologue panel fades itself in through its CanvasGroup; its parts animate.
            Screen<UITutorMonologuePanelContext>(p =>
            {
                p.gameObject.AddComponent<CanvasGroup>();
                p.tapBox.AddComponent<RectTransform>();
                p.tapBox.AddComponent<UI.Animation.TweenedComponents.TapToContinueBarAnimator>();
                foreach (var panel in new[] { p.monologuePanelLeft, p.monologuePanelRight })
                {
                    panel.characterAvatar.gameObject.AddComponent<UI.Animation.TweenedComponents.MonologueCharacterAnimator>();
                    panel.messageBox.AddComponent<RectTransform>();
                    panel.messageBox.AddComponent<UI.Animation.TweenedComponents.MonologueMessageAnimator>();
                }
            });
            // Item lists lay out their cards in a UI container.
            Screen<UIRaceChainContext>(UIContainers);
            Screen<UIInventoryContext>(UIContainers);
            // A free race's checkpoint reward pops up in its canvas group.
            Screen<UIFreeRaceContext>(p =>
            {
                UIContainers(p);
                p.checkpointRewardPanel.transform.SetParent(p.checkpointRewardCanvasGroup.transform, false);
            });
            // The results screen is UI throughout (its lines and animations move their RectTransforms); its bonus lines stack in a layout group.
            Engine.RegisterPrefab(UIUtils.ResourcesPathToGuiPrefabs + nameof(UI.Context.UIRaceResultsDetailed), () =>
            {
                var results = new GameObject(nameof(UI.Context.UIRaceResultsDetailed), typeof(RectTransform)).AddComponent<UI.Context.UIRaceResultsDetailed>();
                UIContainers(results);
                results.bonusPanelTransform.gameObject.AddComponent<VerticalLayoutGroup>();
                return results.gameObject;
            });
            // The player's cars: stock engine (the upgrades' lower bound) and fully upgraded engine (their upper bound);
            // each drives by the player's input (PlayerCarControl pointing at its own PlayerCar).
            Car("car_01", 300f);
            Car("car_02", 380f);
            Car("car_03", 480f);
        }

        // A prefab: a blank GameObject carrying the component, set up as the prefab file would have it.
        internal static void Prefab<T>(string path, System.Action<T> setup) where T : Component
        {
            Engine.RegisterPrefab(path, () =>
            {
                T component = new GameObject(System.IO.Path.GetFileName(path)).AddComponent<T>();
                setup(component);
                return component.gameObject;
            });
        }

        internal static void Screen<T>(System.Action<T> setup) where T : Component
        {
            Prefab(UIUtils.ResourcesPathToGuiPrefabs + typeof(T).Name, setup);
        }

        static void UIContainers(Component screen)
        {
            foreach (ItemsViewer viewer in screen.GetComponentsInChildren<ItemsViewer>(true))
            {
                viewer.container.gameObject.AddComponent<RectTransform>();
                viewer.container = viewer.container.gameObject.transform;
            }
        }

        // A price panel nested deeper than the blank placeholders reach.
        static void Cost(UICost cost)
        {
            cost.costText = Child<TMPro.TextMeshProUGUI>(cost, "costText");
            cost.moneyIcon = Child<Image>(cost, "moneyIcon");
        }

        static T Child<T>(Component parent, string name) where T : Component
        {
            return Child<T>(parent.transform, name);
        }

        static T Child<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        // Points a car component's m_car at the car itself, in place of the blank car that the field got (a second body in the car).
        static void Own(Component component, Component car)
        {
            System.Reflection.FieldInfo field = component.GetType().GetField("m_car", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Object.DestroyImmediate(((Component)field.GetValue(component)).gameObject);
            field.SetValue(component, car);
        }

        // The car's body carries the paint material (named by the customizer's pattern) that it colours and reads back.
        static void Paint(CustomizeCar customize)
        {
            var body = (GameObject)typeof(CustomizeCar).GetField("m_carBodyGO", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(customize);
            body.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Car/Body")) { name = customize.BodyColorMaterialPattern };
        }

        static void Car(string prefabName, float torque)
        {
            Prefab<BaseCar>(CarFactory.PlayerCarsFolder + prefabName, p =>
            {
                p.gameObject.tag = "Player"; // what the cars it rams (CarHealth) know it by
                Paint(p.gameObject.AddComponent<CustomizeCar>());
                p.gameObject.AddComponent<SimpleFloatingObject>();
                p.gameObject.AddComponent<CarCameraSwitchHandler>();
                Own(p.gameObject.AddComponent<PlayerCarControl>(), p.gameObject.AddComponent<PlayerCar>());
                Own(p.gameObject.AddComponent<DriftController>(), p.GetComponent<RacerCar>());
                JsonUtility.FromJsonOverwrite("{\"m_minUpgrade\":{\"baseDesc\":{\"pelvaLixDesc\":{\"engine\":{\"maxTorque\":" + torque + ",\"rpmAtMaxTorque\":4500,\"revLimiter\":7000}}}},"
                    + "\"m_maxUpgrade\":{\"baseDesc\":{\"pelvaLixDesc\":{\"engine\":{\"maxTorque\":" + torque * 1.6f + ",\"rpmAtMaxTorque\":5500,\"revLimiter\":8500}}}}}",
                    p.gameObject.AddComponent<CarUpgradeInfo>());
                p.gameObject.AddComponent<CarCollideEffects>();
                CarEffectPrefabs.PlayerCar(p.gameObject);
            });
        }
    }
}
