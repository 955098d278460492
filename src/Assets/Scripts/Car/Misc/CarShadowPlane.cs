/*
 * Keeps a flat shadow object under the car, lying on the track surface. Awake picks the shadow: a
 * child named ShadowPlane wrapped in a new parent, or else a prefab from CarResourceProvider. If
 * neither exists, Awake removes this component. After that, each car post-update event casts a ray
 * down the car's up axis against the track plane, then places and orients the shadow at the hit.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Car/Misc/CarShadowPlane")]
public class CarShadowPlane : MonoBehaviour
{
    private BaseCar m_baseCar;
    private Transform m_shadowPlaneTransform;

    private void Awake()
    {
        m_baseCar = GetComponent<BaseCar>();

        GameObject shadowPlaneObj = gameObject.FindChildWithName("ShadowPlane");
        if (shadowPlaneObj)
        {
            // The new wrapper is the transform moved and rotated each update. Passing
            // worldPositionStays true keeps the child's authored offset and rotation under it.
            m_shadowPlaneTransform = new GameObject("ShadowPlaneParent").transform;
            gameObject.AddChildResetPRS(m_shadowPlaneTransform);
            shadowPlaneObj.transform.SetParent(m_shadowPlaneTransform, true);
        }
        else if (CarResourceProvider.instance && CarResourceProvider.instance.shadowPlanePrefab)
        {
            var shadowPlanePrefab = CarResourceProvider.instance.shadowPlanePrefab;
            var shadowPlaneObjInst = Object.Instantiate(shadowPlanePrefab);
            m_shadowPlaneTransform = shadowPlaneObjInst.transform;
            m_baseCar.gameObject.AddChildResetPRS(shadowPlaneObjInst);
        }
        else
        {
            Object.DestroyImmediate(this);
        }
    }

    private void OnEnable()
    {
        // Subscribed on each enable and removed on disable, so a disabled component stops placing
        // the shadow.
        m_baseCar.PostUpdateEvent += OnPostUpdate;
    }

    void OnDisable()
    {
        if (m_baseCar != null)
        {
            m_baseCar.PostUpdateEvent -= OnPostUpdate;
        }
    }
    private void OnPostUpdate()
    {
        PositionOnTrack baseSurface = m_baseCar.positionOnTrack;
        Vector3 normal = baseSurface.basisNormal;
        Vector3 pivot = baseSurface.basisOrigin;

        Vector3 objectDown = -m_baseCar.state.up;
        // The ray starts 3 units up the car's up axis, so the surface is still hit when the car
        // sits on it or slightly into it.
        Vector3 rayOrigin = m_baseCar.state.position - objectDown * 3;

        float shortDistance;
        if (Optimizations.FastRaycast(normal, pivot, rayOrigin, objectDown, out shortDistance))
        {
            // Stopping 0.01 short of the hit lifts the shadow slightly off the surface, back along
            // the ray.
            shortDistance -= 0.01f;
            m_shadowPlaneTransform.position = rayOrigin + objectDown * shortDistance;

            Vector3 zeroAngleFront = m_baseCar.state.front;
            // Projects the car front onto the surface plane. Front × normal gives the right axis,
            // and right × normal gives the negated in-plane front, which is why LookRotation gets
            // the minus.
            Vector3 right = Vector3.Cross(zeroAngleFront, normal);
            Optimizations.FastNormalize(ref right);
            zeroAngleFront = Vector3.Cross(right, normal);
            m_shadowPlaneTransform.rotation = Quaternion.LookRotation(-zeroAngleFront, normal);
        }
    }
}
