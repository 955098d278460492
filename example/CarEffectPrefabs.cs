using UnityEngine;

namespace Example
{
    // The cars' effects: lights (flares that CarLights switches), nitro trails and flames, the blob shadow and the driver's hands,
    // on the car prefabs and on the prefabs that CarFactory instantiates from CarResourceProvider's fields.
    public static class CarEffectPrefabs
    {
        const string CarResources = "Prefabs/CarResources/";

        public static void Register()
        {
            // The blob shadow (CarFactory.AddBlobShadow puts it under each player car): a projector that BlobShadowSetup fits to the wheelbase.
            Engine.RegisterPrefab(CarResources + "blobShadowPrefab", () => new GameObject("BlobShadow", typeof(Projector), typeof(BlobShadowSetup)));
            // The driver (CarFactory.AddDriver attaches it to CustomizeCar's driver root): his hands' animation follows the steering.
            Engine.RegisterPrefab(CarResources + "driverPrefab", () => new GameObject("Driver", typeof(Animator), typeof(DriverHandsRotation)));
        }

        // The effects provider's nitro sounds: a start and an end clip for each nitro setup's clip index (NitroSetupMeta: 0 to 2).
        public static void Start(GameObject keepAlive)
        {
            CarResourceProvider provider = keepAlive.GetComponentInChildren<CarResourceProvider>(true);
            provider.nitroStartClips = new AudioClip[3];
            provider.nitroEndClips = new AudioClip[3];
            for (int i = 0; i < 3; i++)
            {
                provider.nitroStartClips[i] = Resources.Load<AudioClip>("Sounds/Nitro/nitro_start_" + i);
                provider.nitroEndClips[i] = Resources.Load<AudioClip>("Sounds/Nitro/nitro_end_" + i);
            }
        }

        // A car's lights: flares named as CarLights sorts them (head, tail, brake and reverse lights), switched by its brake and gear.
        public static void Car(GameObject car)
        {
            foreach (var light in new[] { ("headlight_l", -0.7f, 2.2f), ("headlight_r", 0.7f, 2.2f), ("taillight_l", -0.7f, -2.2f), ("taillight_r", 0.7f, -2.2f),
                ("brakelight_l", -0.6f, -2.2f), ("brakelight_r", 0.6f, -2.2f), ("reverselight", 0f, -2.2f) })
                Child(car.transform, light.Item1, new Vector3(light.Item2, 0.7f, light.Item3)).AddComponent<Flare>();
            car.AddComponent<CarLights>();
        }

        // A player car (its prefab carries RacerCar): lights, and the nitro effects on a child of the car, with trails at its
        // taillights and a flame at its exhaust.
        public static void PlayerCar(GameObject car)
        {
            Car(car);
            CarNitroEffects effects = Child(car.transform, "NitroEffects", Vector3.zero).AddComponent<CarNitroEffects>();
            typeof(CarNitroEffects).GetField("m_exhaustPoints", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(effects, new[] { Child(car.transform, "exhaust", new Vector3(0.5f, 0.3f, -2.3f)).transform });
        }

        static GameObject Child(Transform parent, string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }
    }
}
