// Stand-in for the PelvaLix vehicle physics SDK: its race cameras, plain state holders that follow a target car.
using UnityEngine;

namespace PelvaLix
{
    public class BaseCamera : MonoBehaviour
    {
        public interface ICameraProxy
        {
        }

        public Car target;
        public float fieldOfView = 60f;

        public virtual void Activate(Car car)
        {
            target = car;
            enabled = true;
        }

        public virtual void Deactivate()
        {
            enabled = false;
        }
    }

    public class RearCamera : BaseCamera
    {
        public float distance = 5f;
        public float height = 1.8f;
    }

    public class CockpitCamera : BaseCamera
    {
    }
}

public class PELVALIXRearCamera : PelvaLix.RearCamera
{
}
