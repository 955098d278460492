// Stand-in for the PelvaLix vehicle physics SDK: its race cameras, plain state holders that follow a target car.
using UnityEngine;

namespace PelvaLix
{
    public class BaseCamera : MonoBehaviour
    {
        public interface ICameraProxy
        {
            float fieldOfView { get; set; }
            Transform GetTransform();
        }

        public Car target;
        public float fieldOfView = 60f;
        protected ICameraProxy m_camera;

        public void SetTarget(Car car)
        {
            target = car;
        }

        public void SetCamera(ICameraProxy camera)
        {
            m_camera = camera;
        }

        protected virtual void PlaceCamera(Transform cameraTransform, Transform targetTransform)
        {
            cameraTransform.position = targetTransform.position;
            cameraTransform.rotation = targetTransform.rotation;
        }

        protected virtual void LateUpdate()
        {
            if (target == null || m_camera == null)
                return;

            var cameraTransform = m_camera.GetTransform();
            if (cameraTransform != null)
                PlaceCamera(cameraTransform, target.transform);
        }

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
        public bool effectIsOn;

        protected override void PlaceCamera(Transform cameraTransform, Transform targetTransform)
        {
            cameraTransform.position = targetTransform.position - targetTransform.forward * distance + Vector3.up * height;
            cameraTransform.rotation = Quaternion.LookRotation(targetTransform.position - cameraTransform.position, Vector3.up);
        }
    }

    public class CockpitCamera : BaseCamera
    {
    }
}

public class PELVALIXRearCamera : PelvaLix.RearCamera
{
}
