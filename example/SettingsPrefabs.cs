using UnityEngine;

namespace Example
{
    // The flexible controls editor's prefab content: the race's on-screen controls it reads (the controls carry their flex
    // tags), the workspace the size of the screen, and the editable control's template with its drag area and four corners;
    // the settings menu's sync badge and the sync page's Facebook name panel; the difficulty compensator cheat's editors.
    public static class SettingsPrefabs
    {
        public static void Register()
        {
            Prefabs.Screen<UISettingsMenuFlexControlsContext>(FlexControlsEditor);
            // The settings menu's sync button carries the badge that asks for a Facebook sign-in or a sync conflict's choice.
            Prefabs.Screen<UISettingsMenuContext>(menu => Scenes.Add<UI.SmallComponents.SyncStateNotifier>(menu.syncButton, n => { n.needFBLogin = true; n.needSync = true; }));
            // The sync page's Facebook name sits in its own panel (the page hides the panel until Facebook is signed in).
            Prefabs.Screen<UISettingsMenuSyncContext>(sync =>
            {
                var panel = new GameObject("fbPanel", typeof(RectTransform));
                panel.transform.SetParent(sync.transform, false);
                sync.fbName.transform.SetParent(panel.transform, false);
            });
            // The difficulty compensator cheat: an editor for each stage type that the compensator keeps a coefficient for.
            Prefabs.Screen<UICheatSetupDifficultyCompensatorContext>(cheat =>
            {
                foreach (DB.Meta.StageType type in new[] { DB.Meta.StageType.SoloRace, DB.Meta.StageType.Race, DB.Meta.StageType.Knockout, DB.Meta.StageType.Duel, DB.Meta.StageType.CleanRide, DB.Meta.StageType.Points })
                    Scenes.Add<UI.SmallComponents.DifficultyCompensatorCoeffEditor>(cheat.gameObject, e => { e.stageType = type; e.name = type.ToString(); });
            });
        }

        static void FlexControlsEditor(UISettingsMenuFlexControlsContext editor)
        {
            Object.DestroyImmediate(editor.inputPrefab);
            editor.inputPrefab = new GameObject("inputPrefab", typeof(RectTransform));
            editor.inputPrefab.SetActive(false);
            editor.inputPrefab.transform.SetParent(editor.transform, false);
            Scenes.InputViews(editor.inputPrefab.AddComponent<UIInputControl>());
            editor.flexWorkspace.sizeDelta = new Vector2(Screen.width, Screen.height);

            // a prefab of its own, not a part of the screen
            Object.DestroyImmediate(editor.flexObjectTemplate.gameObject);
            FlexibleInputControlEditor template = new GameObject("flexObjectTemplate", typeof(RectTransform)).AddComponent<FlexibleInputControlEditor>();
            editor.flexObjectTemplate = template;
            var corners = new[] { FlexResizeType.DownLeft, FlexResizeType.DownRight, FlexResizeType.UpLeft, FlexResizeType.UpRight };
            template.resizeAreas = System.Array.ConvertAll(corners, corner =>
            {
                var area = new GameObject(corner.ToString(), typeof(RectTransform)).AddComponent<FlexResizeArea>();
                area.transform.SetParent(template.transform, false);
                area.resizeType = corner;
                ((RectTransform)area.transform).sizeDelta = new Vector2(40f, 40f);
                return area;
            });
        }

        static RectTransform Rect(Component c)
        {
            return c.transform as RectTransform ?? c.gameObject.AddComponent<RectTransform>();
        }

        // The on-screen controls' places and their flex tags.
        internal static void FlexTags(OnScreenControlScheme scheme)
        {
            var controls = new (Component, FlexibleInputControlTag, Vector2)[]
            {
                (scheme.throttle, FlexibleInputControlTag.Throttle, new Vector2(800f, -400f)),
                (scheme.brake, FlexibleInputControlTag.Brake, new Vector2(600f, -400f)),
                (scheme.handbrake, FlexibleInputControlTag.Handbrake, new Vector2(600f, -200f)),
                (scheme.nitro, FlexibleInputControlTag.Nitro, new Vector2(800f, -200f)),
                (scheme.leftSteeringJoystick, FlexibleInputControlTag.SteeringLeft, new Vector2(-800f, -400f)),
                (scheme.rightSteeringJoystick, FlexibleInputControlTag.SteeringRight, new Vector2(-600f, -400f)),
                (scheme.gearUp, FlexibleInputControlTag.GearUp, new Vector2(400f, -200f)),
                (scheme.gearDown, FlexibleInputControlTag.GearDown, new Vector2(400f, -400f)),
            };
            foreach (var (control, tag, place) in controls)
            {
                RectTransform rect = Rect(control);
                rect.sizeDelta = new Vector2(160f, 160f);
                rect.anchoredPosition = place;
                FlexibleInputControl flex = control.gameObject.AddComponent<FlexibleInputControl>();
                flex.flexTag = tag;
                flex.minSizeRect.sizeDelta = new Vector2(120f, 120f);
            }
        }
    }
}
