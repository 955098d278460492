using UnityEngine;

namespace Example
{
    // The road's traffic: a car prefab per traffic group (its length and the speed it keeps), and the Race scene's TrafficData
    // asset that CarsManager spawns them from.
    public static class TrafficPrefabs
    {
        const string Folder = "Prefabs/TrafficCars/";

        static readonly (string name, float length, float speedKPH)[] s_cars =
        {
            ("traffic_small", 4.2f, 70f), ("traffic_fast", 4.6f, 100f), ("traffic_van", 5.5f, 60f), ("traffic_truck", 9f, 50f),
            ("traffic_police", 4.8f, 0f),
        };

        public static void Register()
        {
            foreach (var car in s_cars)
                Engine.RegisterPrefab(Folder + car.name, () => car.speedKPH > 0f ? BuildCar(car.name, car.length) : BuildCop(car.name, car.length));
        }

        // Called while the Race scene is built (inactive): CarsManager's TrafficData is set before its Awake runs.
        public static void Race(GameObject race)
        {
            CarsManager carsManager = race.GetComponentInChildren<CarsManager>(true);
            TrafficData data = ScriptableObject.CreateInstance<TrafficData>();
            data.name = "TrafficData";
            data.smallCars = new[] { Car(0, Color.white, Color.gray, Color.blue) };
            data.fastCars = new[] { Car(1, Color.red, Color.black) };
            data.lightTrucks = new[] { Car(2, Color.white) };
            data.heavyTrucks = new[] { Car(3) };
            data.policeCars = new[] { Car(4) }; // no speed of its own: TrafficData's police speed range
            carsManager.GetType().GetField("m_trafficData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(carsManager, data);
        }

        static TrafficData.CarData Car(int index, params Color[] colors)
        {
            return new TrafficData.CarData
            {
                prefab = Resources.Load<BaseCar>(Folder + s_cars[index].name), speedLimitKPH = s_cars[index].speedKPH, colors = colors,
            };
        }

        // A traffic car: the physics (BaseCar brings PelvaLix.Car, Rigidbody, BoxCollider) with its body's bounds; it shifts with
        // the floating origin as the other cars do.
        static GameObject BuildCar(string name, float length)
        {
            var car = new GameObject(name);
            BaseCar baseCar = car.AddComponent<BaseCar>();
            car.AddComponent<SimpleFloatingObject>();
            System.Reflection.FieldInfo field = typeof(BaseCar).GetField("m_baseDesc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var desc = new BaseCar.BaseDesc();
            field.SetValue(baseCar, desc);
            desc.pelvaLixDesc.weight.bounds = new Bounds(new Vector3(0f, 0.8f, 0f), new Vector3(1.9f, 1.6f, length));
            return car;
        }

        // A police car: a traffic car that races (CopCar brings RacerCar) and chases, its siren (sound from CarResourceProvider)
        // and the siren's lights (an animator that CopSirenLights triggers) on its roof.
        static GameObject BuildCop(string name, float length)
        {
            GameObject car = BuildCar(name, length);
            car.AddComponent<CopCar>();
            car.AddComponent<CopSirenControl>();
            var lights = new GameObject("sirenLights", typeof(Animator), typeof(CopSirenLights));
            lights.transform.SetParent(car.transform, false);
            lights.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            return car;
        }
    }
}
