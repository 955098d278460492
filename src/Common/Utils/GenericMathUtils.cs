/*
 * Float and integer math helpers: rounding up to a multiple, mapping a value to a 0..1 ratio
 * within a range, and optional km/h to mph conversion.
 */
using UnityEngine;

public static class GenericMathUtils
{
    public const float KMH_TO_MPH = 0.621371f;

    public static int CeilingToNearestX(int value, int x)
    {
        return value.CeilingToNearestX(x);
    }

    public static float CeilingToNearestX(float value, int x)
    {
        if (x <= 0)
        {
            return value;
        }
        // Example: 7.2 with x = 5 gives Ceil(1.44) * 5 = 10; a non-positive x returns the value
        // unchanged.
        return Mathf.Ceil(value / x) * x;
    }

    public static float GetRatioByCurrentMinMax(float current, float min, float max)
    {
        if (Mathf.Approximately(max, min))
        {
            // An empty range has no slope, so the ratio becomes a step at max.
            return current >= max ? 1f : 0f;
        }
        return Mathf.Clamp01((current - min) / (max - min));
    }

    public static float ConvertToMphIfNeeded(this float kmh, bool isMph)
    {
        return isMph ? kmh * KMH_TO_MPH : kmh;
    }
}
