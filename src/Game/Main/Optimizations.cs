/*
 * Hand-written vector and plane math for Unity types. Planes follow Unity's convention that a
 * point p lies on the plane when dot(normal, p) + distance = 0. BuildPlane and NormalizePlane
 * produce planes in that form; the FastRaycast overloads intersect rays with them.
 * CalculateFrustumPlanes reads a camera's matrices and fills six normalized planes.
 */
using System;
using UnityEngine;

public static class Optimizations
{
    /// <summary>
    /// No length check: a zero vector gives 1/0 = infinity, and each component becomes 0 × infinity
    /// = NaN.
    /// </summary>
    public static void FastNormalize(this ref Vector3 v)
    {
        float lengthSq = v.x * v.x + v.y * v.y + v.z * v.z;
        float length = (float)Math.Sqrt(lengthSq);
        length = 1.0f / length;
        v.x *= length;
        v.y *= length;
        v.z *= length;
    }

    public static void FastNormalizeSafe(this ref Vector3 v)
    {
        float lengthSq = v.x * v.x + v.y * v.y + v.z * v.z;
        float length = (float)Math.Sqrt(lengthSq);
        // Vectors with length 0.0001 or less are left unchanged, so (0,0,0) stays zero instead of
        // becoming NaN.
        if (length > 0.0001f)
        {
            length = 1.0f / length;
            v.x *= length;
            v.y *= length;
            v.z *= length;
        }
    }

    /// <summary>
    /// Solves dot(n, origin + t·dir) + distance = 0 for t. With normal (0,1,0), distance 0, origin
    /// (0,5,0) and dir (0,-1,0): dot = -1, numerator = 5, t = (-5 - 0) / -1 = 5.
    /// </summary>
    public static bool FastRaycast(Plane plane, Vector3 rayOrigin, Vector3 rayDirection, out float distance)
    {
        Vector3 normal = plane.normal;
        float dot = rayDirection.x * normal.x + rayDirection.y * normal.y + rayDirection.z * normal.z;
        // A ray nearly parallel to the plane is treated as a miss.
        if (Math.Abs(dot) < 0.0001f)
        {
            distance = 0f;
            return false;
        }
        float numerator = rayOrigin.x * normal.x + rayOrigin.y * normal.y + rayOrigin.z * normal.z;
        distance = (-numerator - plane.distance) / dot;
        // Hits behind the origin return false, but the negative distance is still written out.
        return distance > 0f;
    }

    public static bool FastRaycast(Vector3 planeNormal, Vector3 planePoint, Vector3 rayOrigin, Vector3 rayDirection, out float distance)
    {
        float dot = rayDirection.x * planeNormal.x + rayDirection.y * planeNormal.y + rayDirection.z * planeNormal.z;
        if (Math.Abs(dot) < 0.0001f)
        {
            distance = 0f;
            return false;
        }
        float numerator = rayOrigin.x * planeNormal.x + rayOrigin.y * planeNormal.y + rayOrigin.z * planeNormal.z;
        // Derives the plane's distance term from a point on it, as BuildPlane(normal, point) does.
        float planeD = -(planeNormal.x * planePoint.x + planeNormal.y * planePoint.y + planeNormal.z * planePoint.z);
        distance = (-numerator - planeD) / dot;
        return distance > 0f;
    }

    public static Plane BuildPlane(Vector3 normal, float distance)
    {
        return new Plane
        {
            normal = normal,
            distance = distance
        };
    }

    public static Plane BuildPlane(Vector3 normal, Vector3 point)
    {
        // Chosen so that dot(normal, point) + distance = 0. The normal is stored unnormalized.
        return new Plane
        {
            normal = normal,
            distance = -(normal.x * point.x + normal.y * point.y + normal.z * point.z)
        };
    }

    /// <summary>
    /// Scaling both the normal and the distance by 1/length leaves the set of points on the plane
    /// unchanged, and makes distance the signed distance from the origin. A zero normal gives
    /// infinities.
    /// </summary>
    public static void NormalizePlane(ref Plane plane)
    {
        Vector3 normal = plane.normal;
        float lengthSq = normal.x * normal.x + normal.y * normal.y + normal.z * normal.z;
        float length = (float)Math.Sqrt(lengthSq);
        length = 1.0f / length;
        normal.x *= length;
        normal.y *= length;
        normal.z *= length;
        plane.normal = normal;
        plane.distance *= length;
    }

    public static void CalculateFrustumPlanes(Plane[] planes, Camera camera)
    {
        // Each plane is the clip matrix's fourth row plus or minus its first, second or third row,
        // giving inward-facing planes.
        Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
        Plane left = new Plane(); left.normal = new Vector3(m.m30 + m.m00, m.m31 + m.m01, m.m32 + m.m02); left.distance = m.m33 + m.m03;
        Plane right = new Plane(); right.normal = new Vector3(m.m30 - m.m00, m.m31 - m.m01, m.m32 - m.m02); right.distance = m.m33 - m.m03;
        Plane bottom = new Plane(); bottom.normal = new Vector3(m.m30 + m.m10, m.m31 + m.m11, m.m32 + m.m12); bottom.distance = m.m33 + m.m13;
        Plane top = new Plane(); top.normal = new Vector3(m.m30 - m.m10, m.m31 - m.m11, m.m32 - m.m12); top.distance = m.m33 - m.m13;
        Plane near = new Plane(); near.normal = new Vector3(m.m30 + m.m20, m.m31 + m.m21, m.m32 + m.m22); near.distance = m.m33 + m.m23;
        Plane far = new Plane(); far.normal = new Vector3(m.m30 - m.m20, m.m31 - m.m21, m.m32 - m.m22); far.distance = m.m33 - m.m23;
        NormalizePlane(ref left);
        NormalizePlane(ref right);
        NormalizePlane(ref bottom);
        NormalizePlane(ref top);
        NormalizePlane(ref near);
        NormalizePlane(ref far);
        // Written in the order left, right, bottom, top, near, far, so planes needs at least six
        // slots.
        planes[0] = left;
        planes[1] = right;
        planes[2] = bottom;
        planes[3] = top;
        planes[4] = near;
        planes[5] = far;
    }
}
