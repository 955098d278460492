/*
 * Adjusts a player camera's transform against the track around the car so the near clip plane
 * stays clear of the surroundings, provided a Camera is given. The first step, for a rear camera
 * whose view points across the road, pushes the camera forward toward the nearer road-side
 * boundary and tilts it about a point ahead. The second lifts it along the track normal until both
 * bottom near-plane corners are above the track surface. Both steps read the car's basis from
 * positionOnTrack.
 */
using UnityEngine;

public static class CameraLandsсapePositionFix
{
    public static void FixPosition(PlayerCar playerCar, Camera camera, 
        PELVALIXRearCamera pelvalixCamera, Transform transform, float roadsideOffset, float fixAngleDeg)
    {
        if (camera != null)
        {
            MakeSureNearClipPlaneIsAlmostInsideTheRoadBox(playerCar, camera, pelvalixCamera, 
                transform, roadsideOffset, fixAngleDeg);
            MakeSureNearClipPlaneIsOverTheRoad(playerCar, camera, transform);
        }
    }

    private static void MakeSureNearClipPlaneIsAlmostInsideTheRoadBox(PlayerCar car, Camera cam, 
        PELVALIXRearCamera camx, Transform tr, float roadsideOffset, float fixAngleDeg)
    {
        if (camx == null) return;
        
        var posOnTrack = car.baseCar.positionOnTrack;
        Vector3 basisRight = posOnTrack.basisRight;
        Vector3 basisOrigin = posOnTrack.basisOrigin;
        // The road sides lie half the road width plus roadsideOffset on either side of the track
        // origin, along basisRight.
        float distanceFromCenter = roadsideOffset +
                                   posOnTrack.trackItem.instance.GetRoadWidth() * 0.5f;
        var sidePos = basisOrigin + distanceFromCenter * basisRight;
        var sideNeg = basisOrigin - distanceFromCenter * basisRight;
        
        float dot = Vector3.Dot(tr.forward, basisRight);
        // The correction runs only when the view has a large sideways component relative to the
        // track.
        if (Mathf.Abs(dot) > 0.5235988f) // 30 deg
        {
            float distPos;
            Optimizations.FastRaycast(basisRight, sidePos, tr.position, tr.forward, out distPos);
            float distNeg;
            Optimizations.FastRaycast(basisRight, sideNeg, tr.position, tr.forward, out distNeg);
            
            // Acts only when both side distances share a sign; the nearer one, by absolute value,
            // is used.
            if (distPos * distNeg > 0.0f)
            {
                float sideDistance = Mathf.Min(Mathf.Abs(distPos), Mathf.Abs(distNeg));
                float farEnd = cam.nearClipPlane;
                if (sideDistance > farEnd)
                {
                    // Moving forward by the gap minus nearClipPlane puts the near plane right at
                    // that side: a side 5 units ahead with near 0.3 moves the camera 4.7.
                    float d = sideDistance - farEnd;
                    tr.position += d * tr.forward;
                    Vector3 rp = tr.position + ((PelvaLix.RearCamera)camx).distance * tr.forward;
                    // The pivot lies the rear camera's distance ahead along the new forward, and
                    // the rotation is fixAngleDeg around the camera's right axis.
                    tr.RotateAround(rp, tr.right, fixAngleDeg);
                }
            }
        }
    }

    private static void MakeSureNearClipPlaneIsOverTheRoad(PlayerCar car, Camera cam, Transform tr)
    {
        Vector3 origin = car.baseCar.positionOnTrack.basisOrigin;
        Vector3 normal = car.baseCar.positionOnTrack.basisNormal;
        float near = cam.nearClipPlane;
        // Half the near plane's height is near × tan(fov/2); the half width is that times aspect.
        float tanHalfFov = near * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float height = tanHalfFov;
        float width = height * cam.aspect;
        Vector3 bottom = tr.position + tr.forward * near - tr.up * height;
        Vector3 bl = bottom + tr.right * width;
        Vector3 br = bottom - tr.right * width;

        float notInside = Vector3.Dot(origin - bl, normal);
        float notInsideBr = Vector3.Dot(origin - br, normal);
        // A positive value means the corner lies below the track plane through the car's basis
        // origin.
        if (notInside > 0.0f || notInsideBr > 0)
        {
            // The deeper corner decides the lift: depths of 0.2 and -0.1 raise the camera 0.2
            // along the normal.
            Vector3 notInsideCorner = notInside > notInsideBr ? bl : br;
            float d = Vector3.Dot(origin - notInsideCorner, normal);
            Vector3 diff =  notInsideCorner +
                            d * (1.0f + Mathf.Epsilon) * normal
                            - notInsideCorner;
            tr.position += diff;
        }
    }
}
