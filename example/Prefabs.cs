using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    // What the prefabs hold beyond their serialized fields (prefab files are not written): the components the code looks up.
    public static class Prefabs
    {
        public static void Register()
        {
            Resources.RegisterPrefab(UIUtils.ResourcesPathToGuiPrefabs + nameof(UISelectCarContext), p => ((UISelectCarContext)p).carSlotsParent.gameObject.AddComponent<ToggleGroup>());
            // The player's cars: stock engine (the upgrades' lower bound) and fully upgraded engine (their upper bound).
            Car("car_01", 300f);
            Car("car_02", 380f);
            Car("car_03", 480f);
        }

        static void Car(string prefabName, float torque)
        {
            Resources.RegisterPrefab(CarFactory.PlayerCarsFolder + prefabName, p =>
                JsonUtility.FromJsonOverwrite("{\"m_minUpgrade\":{\"baseDesc\":{\"pelvaLixDesc\":{\"engine\":{\"maxTorque\":" + torque + ",\"rpmAtMaxTorque\":4500,\"revLimiter\":7000}}}},"
                    + "\"m_maxUpgrade\":{\"baseDesc\":{\"pelvaLixDesc\":{\"engine\":{\"maxTorque\":" + torque * 1.6f + ",\"rpmAtMaxTorque\":5500,\"revLimiter\":8500}}}}}",
                    ((Component)p).gameObject.AddComponent<CarUpgradeInfo>()));
        }
    }
}
