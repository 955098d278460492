/*
 * Replaces a car's wheel effects once, in Awake. When a CarResourceProvider instance exists and a
 * parent Car is found, it destroys every WheelsParticles and WheelBurnout under the car. It then
 * adds one WheelsParticles per data asset from the provider and one WheelBurnout per wheel
 * accessor, all on this GameObject, and initialises each one.
 */
using UnityEngine;
using PelvaLix;

public class WheelsParticlesInstantiator : MonoBehaviour
{
    private void Awake()
    {
        if (CarResourceProvider.instance)
        {
            var car = GetComponentInParent<Car>();
            if (car)
            {
                var provider = CarResourceProvider.instance;

                foreach (var old in car.GetComponentsInChildren<WheelsParticles>())
                {
                    Destroy(old);
                }

                foreach (var old in car.GetComponentsInChildren<WheelBurnout>())
                {
                    Destroy(old);
                }

                foreach (var data in provider.GetWheelsParticlesData())
                {
                    var obj = gameObject.AddComponent<WheelsParticles>();
                    obj.Init(data, car);
                }

                foreach (var accessor in car.GetComponentsInChildren<PELVALIXWheelAccessor>())
                {
                    var obj = gameObject.AddComponent<WheelBurnout>();
                    obj.Init(provider.wheelBurnoutData, accessor);
                }

            }
        }

        // The component removes itself whether or not setup ran, so it acts only once.
        Destroy(this);
    }
}
