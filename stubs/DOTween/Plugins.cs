// Stand-in for DOTween (DG.Tweening.Plugins): plug-in options and the value plug-ins that interpolate each tweened type.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }
    public struct FloatOptions { public bool snapping; }
    /// <summary>
    /// Holds only snapping here, whereas DOTween's VectorOptions also carries an axis constraint.
    /// </summary>
    public struct VectorOptions { public bool snapping; }
    public struct ColorOptions { public bool alphaOnly; }
    public struct QuaternionOptions { public RotateMode rotateMode; }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    public struct ControlPoint
    {
        public Vector3 a, b;
        public ControlPoint(Vector3 a, Vector3 b) { this.a = a; this.b = b; }
    }
}

namespace DG.Tweening.Plugins.Core
{
    internal abstract class TweenPlugin<T1, T2, TO> where TO : struct
    {
        internal abstract T2 ToStart(TweenerCore<T1, T2, TO> t, T1 value);
        internal abstract T2 Change(TweenerCore<T1, T2, TO> t, T2 start, T2 end);
        internal abstract T1 Evaluate(TweenerCore<T1, T2, TO> t, float eased, float timelinePosition);
    }

    internal sealed class FloatPlugin : TweenPlugin<float, float, FloatOptions>
    {
        internal static readonly FloatPlugin Instance = new FloatPlugin();
        internal override float ToStart(TweenerCore<float, float, FloatOptions> t, float value) { return value; }
        internal override float Change(TweenerCore<float, float, FloatOptions> t, float start, float end) { return end - start; }
        internal override float Evaluate(TweenerCore<float, float, FloatOptions> t, float eased, float p)
        {
            float v = t.startValue + t.changeValue * eased;
            return t.plugOptions.snapping ? (float)Math.Round(v) : v;
        }
    }

    internal sealed class IntPlugin : TweenPlugin<int, int, NoOptions>
    {
        internal static readonly IntPlugin Instance = new IntPlugin();
        internal override int ToStart(TweenerCore<int, int, NoOptions> t, int value) { return value; }
        internal override int Change(TweenerCore<int, int, NoOptions> t, int start, int end) { return end - start; }
        internal override int Evaluate(TweenerCore<int, int, NoOptions> t, float eased, float p) { return (int)Math.Round(t.startValue + t.changeValue * (double)eased); }
    }

    internal sealed class Vector2Plugin : TweenPlugin<Vector2, Vector2, VectorOptions>
    {
        internal static readonly Vector2Plugin Instance = new Vector2Plugin();
        internal override Vector2 ToStart(TweenerCore<Vector2, Vector2, VectorOptions> t, Vector2 value) { return value; }
        internal override Vector2 Change(TweenerCore<Vector2, Vector2, VectorOptions> t, Vector2 start, Vector2 end) { return end - start; }
        internal override Vector2 Evaluate(TweenerCore<Vector2, Vector2, VectorOptions> t, float eased, float p)
        {
            Vector2 v = new Vector2(t.startValue.x + t.changeValue.x * eased, t.startValue.y + t.changeValue.y * eased);
            if (t.plugOptions.snapping) { v.x = (float)Math.Round(v.x); v.y = (float)Math.Round(v.y); }
            return v;
        }
    }

    internal sealed class Vector3Plugin : TweenPlugin<Vector3, Vector3, VectorOptions>
    {
        internal static readonly Vector3Plugin Instance = new Vector3Plugin();
        internal override Vector3 ToStart(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 value) { return value; }
        internal override Vector3 Change(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 start, Vector3 end) { return end - start; }
        internal override Vector3 Evaluate(TweenerCore<Vector3, Vector3, VectorOptions> t, float eased, float p)
        {
            Vector3 v = t.startValue + t.changeValue * eased;
            return t.plugOptions.snapping ? Snap(v) : v;
        }
        internal static Vector3 Snap(Vector3 v) { return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)); }
    }

    internal sealed class ColorPlugin : TweenPlugin<Color, Color, ColorOptions>
    {
        internal static readonly ColorPlugin Instance = new ColorPlugin();
        internal override Color ToStart(TweenerCore<Color, Color, ColorOptions> t, Color value) { return value; }
        internal override Color Change(TweenerCore<Color, Color, ColorOptions> t, Color start, Color end)
        {
            if (t.plugOptions.alphaOnly) end = new Color(start.r, start.g, start.b, end.a);
            return end - start;
        }
        internal override Color Evaluate(TweenerCore<Color, Color, ColorOptions> t, float eased, float p)
        {
            if (!t.plugOptions.alphaOnly) return t.startValue + t.changeValue * eased;
            Color c = t.getter();
            c.a = t.startValue.a + t.changeValue.a * eased;
            return c;
        }
    }

    // Quaternion to quaternion (DORotateQuaternion): the change value holds the end rotation.
    internal sealed class QuaternionPlugin : TweenPlugin<Quaternion, Quaternion, NoOptions>
    {
        internal static readonly QuaternionPlugin Instance = new QuaternionPlugin();
        internal override Quaternion ToStart(TweenerCore<Quaternion, Quaternion, NoOptions> t, Quaternion value) { return value; }
        internal override Quaternion Change(TweenerCore<Quaternion, Quaternion, NoOptions> t, Quaternion start, Quaternion end) { return end; }
        internal override Quaternion Evaluate(TweenerCore<Quaternion, Quaternion, NoOptions> t, float eased, float p) { return Quaternion.SlerpUnclamped(t.startValue, t.changeValue, eased); }
    }

    // Euler-angle rotation (DORotate): Fast takes the shortest way per axis, FastBeyond360 turns the whole difference.
    internal sealed class EulerPlugin : TweenPlugin<Quaternion, Vector3, QuaternionOptions>
    {
        internal static readonly EulerPlugin Instance = new EulerPlugin();
        internal override Vector3 ToStart(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, Quaternion value) { return value.eulerAngles; }
        internal override Vector3 Change(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, Vector3 start, Vector3 end)
        {
            // In both Add modes this stub adds the offset to the start's Euler angles, so world
            // and local axes act alike, whereas DOTween composes the added rotation around world
            // or local axes.
            if (t.plugOptions.rotateMode == RotateMode.WorldAxisAdd || t.plugOptions.rotateMode == RotateMode.LocalAxisAdd) return end;
            Vector3 d = end - start;
            if (t.plugOptions.rotateMode == RotateMode.Fast) d = new Vector3(Shortest(d.x), Shortest(d.y), Shortest(d.z));
            return d;
        }
        internal override Quaternion Evaluate(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, float eased, float p) { return Quaternion.Euler(t.startValue + t.changeValue * eased); }
        private static float Shortest(float a)
        {
            a %= 360f;
            if (a > 180f) a -= 360f; else if (a < -180f) a += 360f;
            return a;
        }
    }
}

namespace DG.Tweening
{
    // Punch and shake tweens: a chain of offsets from the start value, each segment eased on its own (as DOTween's Vector3Array plug-in).
    internal sealed class OffsetsTweener : Tweener
    {
        private readonly DG.Tweening.Core.DOGetter<Vector3> m_getter;
        private readonly DG.Tweening.Core.DOSetter<Vector3> m_setter;
        private readonly Vector3[] m_offsets;
        private readonly float[] m_durations;
        private readonly bool m_snapping;
        private Vector3 m_start;

        internal OffsetsTweener(DG.Tweening.Core.DOGetter<Vector3> getter, DG.Tweening.Core.DOSetter<Vector3> setter, Vector3[] offsets, float[] durations, bool snapping)
        {
            m_getter = getter; m_setter = setter; m_offsets = offsets; m_durations = durations; m_snapping = snapping;
            foreach (float d in durations) m_duration += d;
        }

        internal override bool Startup()
        {
            try { m_start = m_getter(); return true; }
            catch (Exception e) { Debug.LogWarning("DOTween: a tween's target or getter failed and the tween was killed (" + e.Message + ")"); return false; }
        }

        internal override bool ApplyValue(float easedValue, float p)
        {
            int i = 0;
            float acc = 0f;
            while (i < m_offsets.Length - 1 && p > acc + m_durations[i]) { acc += m_durations[i]; i++; }
            float seg = Math.Min(Math.Max(p - acc, 0f), m_durations[i]);
            float e = m_durations[i] <= 0f ? 1f : EaseManager.Evaluate(m_easeType, seg, m_durations[i], m_easeOvershootOrAmplitude, m_easePeriod);
            Vector3 from = i == 0 ? Vector3.zero : m_offsets[i - 1];
            Vector3 v = m_start + from + (m_offsets[i] - from) * e;
            m_setter(m_snapping ? DG.Tweening.Plugins.Core.Vector3Plugin.Snap(v) : v);
            return true;
        }

        private static float[] Durations(int count, float duration, bool growing)
        {
            float[] d = new float[count];
            float sum = 0f;
            for (int i = 0; i < count; i++) { d[i] = growing ? duration * (i + 1) / count : duration / count; sum += d[i]; }
            for (int i = 0; i < count; i++) d[i] *= duration / sum;
            return d;
        }

        private static Vector3 ClampMagnitude(Vector3 v, float max)
        {
            float m = v.magnitude;
            return m > max && m > 0f ? v * (max / m) : v;
        }

        internal static Tweener Punch(DG.Tweening.Core.DOGetter<Vector3> getter, DG.Tweening.Core.DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity, bool snapping)
        {
            elasticity = Math.Min(1f, Math.Max(0f, elasticity));
            float strength = punch.magnitude;
            int count = Math.Max(2, (int)(vibrato * duration));
            float decay = strength / count;
            Vector3[] offsets = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                if (i == count - 1) { offsets[i] = Vector3.zero; break; }
                if (i == 0) offsets[i] = punch;
                else if (i % 2 != 0) offsets[i] = -ClampMagnitude(punch, strength * elasticity);
                else offsets[i] = ClampMagnitude(punch, strength);
                strength -= decay;
            }
            return new OffsetsTweener(getter, setter, offsets, Durations(count, Math.Max(duration, 0f), true), snapping);
        }

        internal static Tweener Shake(DG.Tweening.Core.DOGetter<Vector3> getter, DG.Tweening.Core.DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            Vector3[] offsets = new Vector3[count];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 0; i < count - 1; i++)
            {
                if (i > 0) angle = angle - 180f + UnityEngine.Random.Range(-randomness, randomness);
                float rad = angle * (float)(Math.PI / 180.0);
                float fade = fadeOut ? 1f - (float)i / count : 1f;
                float zDir = UnityEngine.Random.Range(-1f, 1f);
                offsets[i] = new Vector3((float)Math.Cos(rad) * strength.x, (float)Math.Sin(rad) * strength.y, zDir * strength.z) * fade;
            }
            offsets[count - 1] = Vector3.zero;
            Tweener t = new OffsetsTweener(getter, setter, offsets, Durations(count, Math.Max(duration, 0f), fadeOut), snapping);
            t.m_easeType = Ease.Linear;
            return t;
        }
    }
}
