// Stand-in for DOTween (DG.Tweening.Core.Easing.EaseManager): the Penner ease equations as DOTween computes them.
using System;

namespace DG.Tweening.Core
{
    internal static class EaseManager
    {
        private const float c_piOver2 = (float)(Math.PI * 0.5);
        private const float c_twoPi = (float)(Math.PI * 2);

        internal static float Evaluate(Ease ease, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (duration <= 0f) return 1f;
            if (time <= 0f && ease != Ease.INTERNAL_Zero) time = 0f;
            if (time > duration) time = duration;
            float t = time / duration;
            float s = overshootOrAmplitude;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return -(float)Math.Cos(t * c_piOver2) + 1f;
                case Ease.OutSine: return (float)Math.Sin(t * c_piOver2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: t *= 2f; if (t < 1f) return 0.5f * t * t; t -= 1f; return -0.5f * (t * (t - 2f) - 1f);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: t -= 1f; return t * t * t + 1f;
                case Ease.InOutCubic: t *= 2f; if (t < 1f) return 0.5f * t * t * t; t -= 2f; return 0.5f * (t * t * t + 2f);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: t -= 1f; return -(t * t * t * t - 1f);
                case Ease.InOutQuart: t *= 2f; if (t < 1f) return 0.5f * t * t * t * t; t -= 2f; return -0.5f * (t * t * t * t - 2f);
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: t -= 1f; return t * t * t * t * t + 1f;
                case Ease.InOutQuint: t *= 2f; if (t < 1f) return 0.5f * t * t * t * t * t; t -= 2f; return 0.5f * (t * t * t * t * t + 2f);
                case Ease.InExpo: return t == 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return t == 1f ? 1f : -(float)Math.Pow(2, -10 * t) + 1f;
                case Ease.InOutExpo:
                    if (t == 0f) return 0f;
                    if (t == 1f) return 1f;
                    t *= 2f;
                    if (t < 1f) return 0.5f * (float)Math.Pow(2, 10 * (t - 1f));
                    return 0.5f * (-(float)Math.Pow(2, -10 * (t - 1f)) + 2f);
                case Ease.InCirc: return -((float)Math.Sqrt(1f - t * t) - 1f);
                case Ease.OutCirc: t -= 1f; return (float)Math.Sqrt(1f - t * t);
                case Ease.InOutCirc: t *= 2f; if (t < 1f) return -0.5f * ((float)Math.Sqrt(1f - t * t) - 1f); t -= 2f; return 0.5f * ((float)Math.Sqrt(1f - t * t) + 1f);
                case Ease.InElastic: return Elastic(t, duration, s, period, -1);
                case Ease.OutElastic: return Elastic(t, duration, s, period, 1);
                case Ease.InOutElastic: return Elastic(t, duration, s, period, 0);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack:
                    s *= 1.525f; t *= 2f;
                    if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
                    t -= 2f; return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
                case Ease.InBounce: return 1f - BounceOut(1f - t);
                case Ease.OutBounce: return BounceOut(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - BounceOut(1f - t * 2f)) * 0.5f : BounceOut(t * 2f - 1f) * 0.5f + 0.5f;
                case Ease.Flash: return Flash(time, duration, s, period, 0);
                case Ease.InFlash: return Flash(time, duration, s, period, -1);
                case Ease.OutFlash: return Flash(time, duration, s, period, 1);
                case Ease.InOutFlash: return Flash(time, duration, s, period, 2);
                case Ease.INTERNAL_Zero: return 1f;
                default: return -t * (t - 2f); // Unset/INTERNAL_Custom fall back to DOTween's default OutQuad
            }
        }

        private static float Elastic(float t, float duration, float amplitude, float period, int mode)
        {
            if (t == 0f) return 0f;
            if (mode != 0 && t == 1f) return 1f;
            float s;
            if (mode == 0)
            {
                t *= 2f;
                if (t == 2f) return 1f;
                if (period == 0f) period = duration * (0.3f * 1.5f);
            }
            else if (period == 0f) period = duration * 0.3f;
            if (amplitude < 1f) { amplitude = 1f; s = period / 4f; }
            else s = period / c_twoPi * (float)Math.Asin(1f / amplitude);
            if (mode < 0) { t -= 1f; return -(amplitude * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t * duration - s) * c_twoPi / period)); }
            if (mode > 0) return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * duration - s) * c_twoPi / period) + 1f;
            if (t < 1f) { t -= 1f; return -0.5f * (amplitude * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t * duration - s) * c_twoPi / period)); }
            t -= 1f;
            return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * duration - s) * c_twoPi / period) * 0.5f + 1f;
        }

        private static float BounceOut(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }

        // Flash: overshootOrAmplitude is the number of flashes (odd ends on the end value, even back on the start);
        // period in [-1, 1] weakens the flashes over time (positive) or strengthens them toward the end (negative).
        private static float Flash(float time, float duration, float flashes, float period, int mode)
        {
            int steps = Math.Max(1, (int)Math.Round(flashes));
            float stepDuration = duration / steps;
            int stepIndex = Math.Min(steps - 1, (int)(time / stepDuration));
            float local = Math.Min(1f, (time - stepIndex * stepDuration) / stepDuration);
            float tri = stepIndex % 2 == 0 ? local : 1f - local;
            float res;
            switch (mode)
            {
                case -1: res = tri * tri; break;
                case 1: res = 1f - (1f - tri) * (1f - tri); break;
                case 2: res = tri < 0.5f ? 2f * tri * tri : 1f - 2f * (1f - tri) * (1f - tri); break;
                default: res = tri; break;
            }
            float p = Math.Max(-1f, Math.Min(1f, period));
            float weight = p >= 0f ? 1f - p * stepIndex / steps : 1f + p * (1f - (float)(stepIndex + 1) / steps);
            return res * weight;
        }
    }
}
