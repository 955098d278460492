using System.Collections.Generic;
using UnityEngine;

/// <summary> Сплайн трека: ломаная по точкам (в локальных координатах объекта), выборка позиции и касательной по дистанции,
/// проекция точки на сплайн </summary>
public class TrackSpline : MonoBehaviour
{
    public enum Projection
    {
        Before,
        Inside,
        After
    }

    /// <summary> Кэш последнего участка выборки: ускоряет последовательные выборки по дистанции </summary>
    public struct SampleCache
    {
        public int index;
        public float dInv;

        public void Reset()
        {
            index = 0;
            dInv = 0f;
        }
    }

    [SerializeField]
    private Vector3[] m_points = new Vector3[0];

    private Vector3[] m_worldPoints = new Vector3[0];
    private float[] m_distances = new float[0];
    private Matrix4x4 m_builtMatrix;
    private bool m_built;
    private float m_length;

    public int pointCount { get { return m_points != null ? m_points.Length : 0; } }

    public float length
    {
        get
        {
            EnsureBuilt();
            return m_length;
        }
    }

    public void Build()
    {
        int count = pointCount;
        m_builtMatrix = transform.localToWorldMatrix;
        if (m_worldPoints.Length != count)
        {
            m_worldPoints = new Vector3[count];
            m_distances = new float[count];
        }
        float dist = 0f;
        for (int i = 0; i < count; i++)
        {
            m_worldPoints[i] = m_builtMatrix.MultiplyPoint(m_points[i]);
            if (i > 0)
            {
                dist += Vector3.Distance(m_worldPoints[i - 1], m_worldPoints[i]);
            }
            m_distances[i] = dist;
        }
        m_length = dist;
        m_built = true;
    }

    public void OnUpdateWorldTransform()
    {
        Build();
    }

    public void OnChangeWorldOrigin(Vector3 originOffset)
    {
        Build();
    }

    private void EnsureBuilt()
    {
        if (!m_built || m_worldPoints.Length != pointCount || !m_builtMatrix.Equals(transform.localToWorldMatrix))
        {
            Build();
        }
    }

    #region Points

    public Vector3 GetLocalPoint(int index)
    {
        return m_points[index];
    }

    public Vector3 GetWorldPoint(int index)
    {
        EnsureBuilt();
        return m_worldPoints[index];
    }

    public void GetLocalPoints(out Vector3[] points)
    {
        points = (Vector3[])m_points.Clone();
    }

    public void SetLocalPoints(Vector3[] points)
    {
        m_points = points != null ? (Vector3[])points.Clone() : new Vector3[0];
        Build();
    }

    public void GetWorldPoints(out Vector3[] points)
    {
        EnsureBuilt();
        points = (Vector3[])m_worldPoints.Clone();
    }

    public void SetWorldPoints(Vector3[] points)
    {
        var toLocal = transform.worldToLocalMatrix;
        var local = new Vector3[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            local[i] = toLocal.MultiplyPoint(points[i]);
        }
        SetLocalPoints(local);
    }

    public float GetDistanceAt(int index)
    {
        EnsureBuilt();
        if (m_distances.Length == 0)
        {
            return 0f;
        }
        return m_distances[Mathf.Clamp(index, 0, m_distances.Length - 1)];
    }

    /// <summary> Касательная (направление движения) в точке </summary>
    public Vector3 GetWorldVelocity(int index)
    {
        EnsureBuilt();
        int count = m_worldPoints.Length;
        if (count < 2)
        {
            return transform.forward;
        }
        int a = Mathf.Max(0, index - 1);
        int b = Mathf.Min(count - 1, index + 1);
        return m_worldPoints[b] - m_worldPoints[a];
    }

    public void Reverse()
    {
        System.Array.Reverse(m_points);
        Build();
    }

    public void FlipX()
    {
        for (int i = 0; i < m_points.Length; i++)
        {
            m_points[i].x = -m_points[i].x;
        }
        Build();
    }

    public void FlipZ(float length)
    {
        for (int i = 0; i < m_points.Length; i++)
        {
            m_points[i].z = length - m_points[i].z;
        }
        Build();
    }

    #endregion

    #region Sampling

    private int FindSegment(float distance, ref SampleCache cache)
    {
        int count = m_worldPoints.Length;
        int index = cache.index;
        if (index < 1 || index >= count)
        {
            index = 1;
        }
        while (index < count - 1 && distance > m_distances[index])
        {
            index++;
        }
        while (index > 1 && distance < m_distances[index - 1])
        {
            index--;
        }
        float segLength = m_distances[index] - m_distances[index - 1];
        cache.index = index;
        cache.dInv = segLength > 1e-6f ? 1f / segLength : 0f;
        return index;
    }

    public void SamplePoint(float distance, ref SampleCache cache, out Vector3 position)
    {
        EnsureBuilt();
        int count = m_worldPoints.Length;
        if (count == 0)
        {
            position = transform.position;
            cache.index = 0;
            return;
        }
        if (count == 1)
        {
            position = m_worldPoints[0];
            cache.index = 0;
            return;
        }
        int index = FindSegment(distance, ref cache);
        float t = Mathf.Clamp01((distance - m_distances[index - 1]) * cache.dInv);
        position = Vector3.Lerp(m_worldPoints[index - 1], m_worldPoints[index], t);
    }

    public void SamplePoint(float distance, out Vector3 position)
    {
        var cache = new SampleCache();
        SamplePoint(distance, ref cache, out position);
    }

    public void SamplePoint(float distance, out Vector3 position, out Vector3 direction)
    {
        Vector3 secondDerivative;
        SamplePoint(distance, out position, out direction, out secondDerivative);
    }

    /// <summary> Позиция, касательная (первая производная по дистанции) и вторая производная </summary>
    public void SamplePoint(float distance, out Vector3 position, out Vector3 tangent, out Vector3 secondDerivative)
    {
        var cache = new SampleCache();
        SamplePoint(distance, ref cache, out position);
        int count = m_worldPoints.Length;
        if (count < 2)
        {
            tangent = transform.forward;
            secondDerivative = Vector3.zero;
            return;
        }
        int index = cache.index;
        Vector3 seg = m_worldPoints[index] - m_worldPoints[index - 1];
        float t = Mathf.Clamp01((distance - m_distances[index - 1]) * cache.dInv);
        Vector3 dirHere = seg.normalized;
        // blend towards the neighbouring segments to get a smooth tangent and its change
        Vector3 dirPrev = index > 1 ? (m_worldPoints[index - 1] - m_worldPoints[index - 2]).normalized : dirHere;
        Vector3 dirNext = index < count - 1 ? (m_worldPoints[index + 1] - m_worldPoints[index]).normalized : dirHere;
        Vector3 a = Vector3.Lerp((dirPrev + dirHere).normalized, dirHere, Mathf.Clamp01(t * 2f));
        Vector3 b = Vector3.Lerp(dirHere, (dirHere + dirNext).normalized, Mathf.Clamp01(t * 2f - 1f));
        tangent = (t < 0.5f ? a : b).normalized;
        float span = 0.5f * (Vector3.Distance(m_worldPoints[index - 1], m_worldPoints[index]) + (index < count - 1 ? Vector3.Distance(m_worldPoints[index], m_worldPoints[index + 1]) : 0f));
        secondDerivative = span > 1e-4f ? (dirNext - dirPrev) / (2f * span) : Vector3.zero;
    }

    /// <summary> Радиусы кривизны (со знаком) с шагом step, начиная с startDistance. startDistance сдвигается к концу обхода </summary>
    public void Traverse(float step, int sampleCount, ref float startDistance, ref float[] radiusSamples, int offset, bool loop)
    {
        EnsureBuilt();
        if (radiusSamples == null || radiusSamples.Length < offset + sampleCount)
        {
            System.Array.Resize(ref radiusSamples, offset + sampleCount);
        }
        float len = m_length;
        float dist = startDistance;
        for (int i = 0; i < sampleCount; i++)
        {
            float d = dist;
            if (loop && len > 0f)
            {
                d = Mathf.Repeat(d, len);
            }
            radiusSamples[offset + i] = GetRadiusAt(d);
            dist += step;
        }
        startDistance = dist;
    }

    private float GetRadiusAt(float distance)
    {
        Vector3 p, t, t1;
        SamplePoint(distance, out p, out t, out t1);
        float k = t1.x * t.z - t1.z * t.x;
        if (Mathf.Abs(k) < 1e-5f)
        {
            return 1e5f;
        }
        return 1f / k;
    }

    #endregion

    #region Projection

    /// <summary> Ближайший участок ломаной к точке (в плоскости XZ): номер участка, параметр на нём и квадрат расстояния </summary>
    public void ProjectPointImpl(Vector3 point, out int curveIndex, out float curveParam, out float sqrDist)
    {
        EnsureBuilt();
        curveIndex = 0;
        curveParam = 0f;
        sqrDist = float.MaxValue;
        int count = m_worldPoints.Length;
        if (count == 0)
        {
            return;
        }
        if (count == 1)
        {
            sqrDist = (point - m_worldPoints[0]).sqrMagnitude;
            return;
        }
        for (int i = 1; i < count; i++)
        {
            Vector3 a = m_worldPoints[i - 1];
            Vector3 ab = m_worldPoints[i] - a;
            Vector3 ap = point - a;
            float abLen2 = ab.x * ab.x + ab.z * ab.z;
            float t = abLen2 > 1e-8f ? (ap.x * ab.x + ap.z * ab.z) / abLen2 : 0f;
            float tc = Mathf.Clamp01(t);
            Vector3 c = a + ab * tc;
            float dx = point.x - c.x, dz = point.z - c.z;
            float d2 = dx * dx + dz * dz;
            if (d2 < sqrDist)
            {
                sqrDist = d2;
                curveIndex = i - 1;
                curveParam = (i == 1 && t < 0f) || (i == count - 1 && t > 1f) ? t : tc;
            }
        }
    }

    public void GetAlongAcrossDistances(Vector3 point, int curveIndex, float curveParam, float sqrDist, out float along, out float across)
    {
        EnsureBuilt();
        int count = m_worldPoints.Length;
        if (count < 2)
        {
            along = 0f;
            across = 0f;
            return;
        }
        Vector3 a = m_worldPoints[curveIndex];
        Vector3 b = m_worldPoints[curveIndex + 1];
        Vector3 ab = b - a;
        float segLength = m_distances[curveIndex + 1] - m_distances[curveIndex];
        along = m_distances[curveIndex] + curveParam * segLength;
        Vector3 c = a + ab * curveParam;
        Vector3 right = new Vector3(ab.z, 0f, -ab.x);
        float rightLen = Mathf.Sqrt(right.x * right.x + right.z * right.z);
        across = rightLen > 1e-6f ? ((point.x - c.x) * right.x + (point.z - c.z) * right.z) / rightLen : 0f;
    }

    public Projection ProjectPoint(Vector3 point, out float along, out float across)
    {
        int curveIndex;
        float curveParam, sqrDist;
        ProjectPointImpl(point, out curveIndex, out curveParam, out sqrDist);
        GetAlongAcrossDistances(point, curveIndex, curveParam, sqrDist, out along, out across);
        if (along < 0f)
        {
            return Projection.Before;
        }
        if (along > length)
        {
            return Projection.After;
        }
        return Projection.Inside;
    }

    #endregion
}
