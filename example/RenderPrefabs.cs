using Cinemachine;
using UnityEngine;

namespace Example
{
    // The Race scene's cameras, render and world objects: the race camera rig, the environment (sun, ambient, fog, with its
    // sky), the main render that draws the scene camera's image, and the floating origin that shifts the world back.
    public static class RenderPrefabs
    {
        // Called while the Race scene is built (inactive): the objects are there before the first Awake runs.
        public static void Race(GameObject race)
        {
            // CameraSwitch's rear camera places its proxy (PelvaLixCamera on a virtual camera) behind the target car; the main
            // camera (tagged MainCamera, with its brain) shows the live virtual camera and is the floating origin's anchor.
            CameraSwitch cameraSwitch = race.GetComponentInChildren<CameraSwitch>(true);
            PELVALIXRearCamera rear = Child<PELVALIXRearCamera>(cameraSwitch.transform, "RearCamera");
            Field(rear, "target", null);
            Child<CinemachineVirtualCamera>(cameraSwitch.transform, "PelvaLixCamera").gameObject.AddComponent<PelvaLixCamera>();
            Field(cameraSwitch, "m_raceCameras", new PelvaLix.BaseCamera[] { rear });
            Camera main = Child<Camera>(race.transform, "Main Camera");
            main.tag = "MainCamera";
            Field(race.GetComponentInChildren<CutsceneManager>(true), "m_cinemachineBrain", main.gameObject.AddComponent<CinemachineBrain>());
            main.gameObject.AddComponent<FloatingAnchor>();

            Scenes.Add<Environment>(race, e => e.gameObject.AddComponent<Sky>());
            Scenes.Add<Rendering.MainRender>(race);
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
