using Cinemachine;
using UnityEngine;

namespace Example
{
    // Rendering, effects and cameras: the car effects provider of the persistent core (with the cars' dynamic shadow projector),
    // the Race scene's camera rig, environment (sun, ambient, fog, with its sky), main render (the scene camera's image) and
    // floating origin (the world, cars included, shifts back under the camera), and the results screen's finish animations.
    public static class RenderPrefabs
    {
        public static void Register()
        {
            // A car's dynamic shadow: a projector that renders the car from the sun's direction into its shadow texture.
            Engine.RegisterPrefab(CarResources + "dynamicShadowProjector", () => new GameObject("DynamicShadowProjector",
                typeof(Projector), typeof(DynamicShadowProjector.ShadowTextureRenderer), typeof(DynamicShadowProjector.DrawTargetObject)));
            // The race's realtime reflections (RaceRootState creates them): a camera that renders the sky above the scene camera.
            Prefabs.Prefab<Rendering.RealtimeReflections>("RealtimeReflections", r => { });
            // The level-up and rank-up reward window animates through its RewardsAnimation.
            Prefabs.Screen<UIRewardContext>(s => s.gameObject.AddComponent<UI.Context.Finish.Animations.RewardsAnimation>());
        }

        const string CarResources = "Prefabs/CarResources/";

        // The persistent core's car effects provider: its fields point at prefabs (sparks, exhaust, nitro, shadows, driver, markers).
        public static void Start(GameObject keepAlive)
        {
            Scenes.Add<CarResourceProvider>(keepAlive, provider =>
            {
                foreach (System.Reflection.FieldInfo f in typeof(CarResourceProvider).GetFields())
                    if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))
                        Field(provider, f.Name, Resources.Load(CarResources + f.Name, f.FieldType));
            });
        }

        // Called while the Race scene is built (inactive): the objects are there before the first Awake runs.
        public static void Race(GameObject race)
        {
            // CameraSwitch's rear camera places its proxy (PelvaLixCamera on a virtual camera) behind the target car; the main
            // camera (tagged MainCamera, with its brain) shows the live virtual camera and is the floating origin's anchor.
            CameraSwitch cameraSwitch = race.GetComponentInChildren<CameraSwitch>(true);
            PELVALIXRearCamera rear = Child<PELVALIXRearCamera>(cameraSwitch.transform, "RearCamera");
            Field(rear, "target", null);
            // The virtual camera zooms out (and shakes) while the target car's nitro is on.
            Child<CinemachineVirtualCamera>(cameraSwitch.transform, "PelvaLixCamera").gameObject.AddComponent<PelvaLixCamera>().gameObject.AddComponent<CameraNitroZoom>();
            Field(cameraSwitch, "m_raceCameras", new PelvaLix.BaseCamera[] { rear });
            Camera main = Child<Camera>(race.transform, "Main Camera");
            main.tag = "MainCamera";
            Field(race.GetComponentInChildren<CutsceneManager>(true), "m_cinemachineBrain", main.gameObject.AddComponent<CinemachineBrain>());
            main.gameObject.AddComponent<FloatingAnchor>();
            main.gameObject.AddComponent<Rendering.CameraLayerCullDistances>();

            // The sun (the environment's sun transform) carries its lens flare; the vignette draws over the main render's image.
            Scenes.Add<Environment>(race, e =>
            {
                e.gameObject.AddComponent<Sky>();
                GameObject sun = e.transform.Find("m_sunTransform").gameObject;
                sun.AddComponent<ProFlares.SunProFlareRender>();
                sun.AddComponent<Rendering.SunLensFlare>();
            });
            Scenes.Add<Rendering.MainRender>(race, r => r.gameObject.AddComponent<Rendering.Vignette>());
            Scenes.Add<CameraMatrixManager>(race);
            // The cars carry a SimpleFloatingObject (their prefabs): they shift with the track.
            Scenes.Add<FloatingOrigin>(race, o => Field(o, "m_anchor", main.GetComponent<FloatingAnchor>()));
        }

        static T Child<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        // A field set in the scene: a link to another scene object (the blank placeholder made for it goes).
        static void Field(Component owner, string field, object value)
        {
            Transform placeholder = owner.transform.Find(field);
            if (placeholder != null) Object.DestroyImmediate(placeholder.gameObject);
            owner.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(owner, value);
        }
    }
}
