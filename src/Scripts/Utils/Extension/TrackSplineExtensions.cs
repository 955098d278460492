/*
 * Estimates the highest speed a car can carry at startDistance so that, by braking along the
 * spline ahead, it still meets every bend's lateral grip limit. It samples curvature radii over
 * the current stopping distance and walks back from the farthest sample. All calls share one
 * static buffer of 256 samples.
 */
using UnityEngine;

public static class TrackSplineExtensions
{
    private const int kMaxSampleCount = 256;

    private static float[] s_radiusSamples = new float[kMaxSampleCount];

    public static float GetMaxAllowedVelocity(
        this TrackSpline spline,
        float startDistance,
        float currentVelocity,
        BaseCar.DynoParams dynoParams,
        float minTraverseStepLength = 1.0f)
    {
        // Stopping distance is v² / (2a). For example, v = 20 and brakeAccelTyre = 5 give 40; with
        // a step of 1 that makes 41 intervals of about 0.976 each.
        float distBreak = (currentVelocity * currentVelocity) / (2.0f * dynoParams.brakeAccelTyre);
        int sampleCount = 1;
        float length = distBreak;
        if (distBreak > minTraverseStepLength)
        {
            sampleCount = Mathf.FloorToInt(distBreak / minTraverseStepLength) + 1;
            length = distBreak / sampleCount;
        }
        // One more sample than intervals, so the samples cover both ends of the braking distance:
        // 42 in the example.
        ++sampleCount;
        // When capped at 256 samples, the 255 intervals are stretched to still span the whole
        // braking distance.
        if (sampleCount > kMaxSampleCount)
        {
            sampleCount = kMaxSampleCount;
            length = distBreak / (sampleCount - 1);
        }

        spline.Traverse(length, sampleCount, ref startDistance, ref s_radiusSamples, 0, true);

        float maxVelocity = float.MaxValue;
        float maxFastInvSq = 1.0f / (dynoParams.sideAccel * dynoParams.sideAccel);
        // Walks from the far end back toward the car. Each sample first caps the speed at
        // sqrt(sideAccel·|r|).
        for (int i = sampleCount - 1; i > 0; i--)
        {
            float radiusNext = s_radiusSamples[i], radiusPrev = s_radiusSamples[i - 1];
            float radiusMid = (radiusNext + radiusPrev) * 0.5f;
            float velCurrentAllowed = Mathf.Sqrt(dynoParams.sideAccel * Mathf.Abs(radiusNext));
            if (maxVelocity > velCurrentAllowed)
            {
                maxVelocity = velCurrentAllowed;
            }
            float speedSideForceNeeded = maxVelocity * maxVelocity / Mathf.Abs(radiusMid);
            if (speedSideForceNeeded > dynoParams.sideAccel)
            {
                speedSideForceNeeded = dynoParams.sideAccel;
            }
            // Uses a friction circle: the grip left for braking shrinks as the lateral demand
            // approaches sideAccel, and it is capped by brakeAccelBrake plus the external front
            // term.
            float maxAvailFwdForce_m_s_s = Mathf.Sqrt(1.0f - speedSideForceNeeded * speedSideForceNeeded * maxFastInvSq) * dynoParams.brakeAccelTyre;
            if (maxAvailFwdForce_m_s_s > dynoParams.brakeAccelBrake)
            {
                maxAvailFwdForce_m_s_s = dynoParams.brakeAccelBrake;
            }

            maxAvailFwdForce_m_s_s += dynoParams.extAccelFront;

            if (maxAvailFwdForce_m_s_s > 0.001f)
            {
                // Solves length = v·t + ½·a·t² for t, so the new speed equals sqrt(v² +
                // 2·a·length), the fastest speed that can still brake down to the later limit over
                // one interval.
                float deltaTime = (-maxVelocity + Mathf.Sqrt(maxVelocity * maxVelocity + 2.0f * maxAvailFwdForce_m_s_s * length)) / maxAvailFwdForce_m_s_s;
                maxVelocity += maxAvailFwdForce_m_s_s * deltaTime;
            }
        }

        return maxVelocity;
    }
}
