/*
 * Precomputes a speed-limit profile for a track and car, and estimates lap time from it. Init
 * samples the track at roughly one-unit steps, storing a forward direction, a right direction and
 * a curvature vector for each sample. GetSpeedMap asks the car's pelvaLix for a cornering limit at
 * each sample, then sweeps backward so every point's limit can still be braked down to the next
 * one, wrapping past the start. GetLapTime replays that map forward, accelerating where possible
 * and clamping to the map. Init must succeed before either method returns a result, and Clear
 * drops the samples.
 */
using UnityEngine;

public class SpeedMapCalculator
{
    /// <summary>
    /// Read-only speed profile sampled at uniform steps over one lap, queried by distance with
    /// linear interpolation.
    /// </summary>
    private class SpeedMap : ISpeedMap
    {
        private float[] m_maxSpeeds;
        private int m_pointCount;
        private float m_invStep;
        private float m_totalLength;

        public SpeedMap(float[] maxSpeeds, float step, float totalLength)
        {
            m_maxSpeeds = maxSpeeds;
            m_pointCount = m_maxSpeeds.Length;
            m_invStep = 1f / step;
            m_totalLength = totalLength;
        }

        public float GetMaxSpeedAt(float distance)
        {
            // The distance wraps into one lap, then splits into an index and a fraction. With step
            // 1 and length 100, distance 250.5 becomes 50.5, which blends points 50 and 51
            // halfway.
            distance = Mathf.Repeat(distance, m_totalLength);
            float pos = distance * m_invStep;
            int i1 = Mathf.FloorToInt(pos);
            int i2 = i1 + 1;
            // Happens only when i1 is the last sample; i2 then wraps to 0 so the lap closes on
            // itself.
            if (i2 >= m_pointCount)
            {
                i2 -= m_pointCount;
            }
            return Mathf.Lerp(m_maxSpeeds[i1], m_maxSpeeds[i2], pos - i1);
        }
    }

    // ------------------------------------------------------------

    private TrackBuilder m_trackBuilder;
    private bool m_initialized = false;

    /// <summary>
    /// Parallel per-sample arrays filled by Init: the normalized spline tangent, the basis right
    /// vector, and the normalized second derivative divided by the signed radius.
    /// </summary>
    private Vector3[] m_cfront;
    private Vector3[] m_cright;
    private Vector3[] m_raccel;

    private int m_pointCount;
    private float m_stepLength;
    private float m_totalLength;

    public SpeedMapCalculator()
    {
    }

    public void Init(TrackBuilder trackBuilder)
    {
        if (trackBuilder == null)
            return;

        m_trackBuilder = trackBuilder;
        m_totalLength = m_trackBuilder.finishDistance;

        // calculate points
        m_pointCount = 2;
        // Tracks of length 1 or less keep two samples, one at each end.
        m_stepLength = m_totalLength;
        if (m_stepLength > 1)
        {
            // About one sample per unit of length, capped at 5000. For example, length 250.4 gives
            // 252 samples and a step of 250.4 / 251, about 0.998.
            m_pointCount = Mathf.CeilToInt(m_stepLength / 1f) + 1;
            if (m_pointCount > 5000)
                m_pointCount = 5000;
            m_stepLength = m_totalLength / (m_pointCount - 1);
        }

        // initialize matrix
        m_cfront = new Vector3[m_pointCount];
        m_cright = new Vector3[m_pointCount];
        m_raccel = new Vector3[m_pointCount];

        float dist = 0f;
        for (int i = 0; i < m_pointCount; i++)
        {
            // The last sample is pinned to the exact length so that accumulated float steps do not
            // drift past or short of the end.
            if (i == (m_pointCount - 1))
                dist = m_totalLength;

            Vector3 front, right, raccel;
            GetMagicVectors(dist, out front, out right, out raccel);
            m_cfront[i] = front;
            m_cright[i] = right;
            m_raccel[i] = raccel;

            dist += m_stepLength;
        }

        m_initialized = true;
    }

    public void Clear()
    {
        m_initialized = false;

        m_trackBuilder = null;
        m_cfront = null;
        m_cright = null;
        m_raccel = null;
    }

    public ISpeedMap GetSpeedMap(BaseCar car)
    {
        if (!m_initialized)
            return null;

        // Both passes cap speeds at 1.5 times this value.
        float maxCornerSpeedProvider = car.pelvaLix.CalcTopSpeed();

        float[] speeds = new float[m_pointCount];

        float dist = 0f;
        for (int i = 0; i < m_pointCount; i++)
        {
            if (i == (m_pointCount - 1))
                dist = m_totalLength;

            float maxCornerSpeed = 30f;
            // Three rounds feed the returned cornering speed back in as the input speed, starting
            // from 30, so the limit settles near a self-consistent value.
            for (int tryid = 0; tryid < 3; tryid++)
            {
                car.pelvaLix.CalcMaxAccel(1, maxCornerSpeed, m_cfront[i], m_cright[i], m_raccel[i], 
                    out float egear, out float epowerCapacity, out float epowerCapacityLat, out _, out _, out _, out float eresistance, out maxCornerSpeed);
                if (maxCornerSpeed > maxCornerSpeedProvider * 1.5f)
                {
                    maxCornerSpeed = maxCornerSpeedProvider * 1.5f;
                }
            }

            speeds[i] = maxCornerSpeed;

            dist += m_stepLength;
        }

        // backward calculation
        float prevSpeed = speeds[m_pointCount - 1];
        bool looped = false;
        for (int i = m_pointCount - 1; i >= 0; i--)
        {
            Vector3 p0 = m_cfront[i];
            Vector3 p1 = m_cright[i];
            Vector3 p = m_raccel[i];

            float maxCornerSpeed = 30f;
            car.pelvaLix.CalcMaxAccel(1, prevSpeed, p0, p1, p,
                    out float egear, out float epowerCapacity, out float epowerCapacityLat, out float ax, out float ay, out float az, out float eresistance, out maxCornerSpeed);
            if (maxCornerSpeed > maxCornerSpeedProvider * 1.5f)
            {
                maxCornerSpeed = maxCornerSpeedProvider * 1.5f;
            }
            if (prevSpeed > maxCornerSpeed)
                prevSpeed = maxCornerSpeed;

            if (prevSpeed < speeds[i])
                speeds[i] = prevSpeed;

            ay = Mathf.Abs(ay);
            // az is raised to at least |ay| so the square root below stays real; the usable amount
            // is ax scaled by sqrt(1 - (ay/az)²).
            if (ay > az)
                az = ay;

            float forceLat = Mathf.Sqrt(1 - (ay * ay) / (az * az)) * ax;
            if (forceLat > epowerCapacityLat)
                forceLat = epowerCapacityLat;

            forceLat -= eresistance;

            float speed1;

            if (forceLat > 0.001f)
            {
                float accel = forceLat;
                float dt = m_stepLength;
                // Kinematics over one step; the result equals sqrt(v² + 2ad). With prevSpeed 20,
                // accel 4 and step 1, tt is about 0.0498 and speed1 about 20.2.
                float tt = (-prevSpeed + Mathf.Sqrt(prevSpeed * prevSpeed + 2f * accel * dt)) / accel;
                speed1 = prevSpeed + accel * tt;
            }
            else
            {
                // With no usable force left, the limit carries over unchanged.
                speed1 = prevSpeed;
            }

            prevSpeed = speed1;

            // After reaching sample 0 once, the index jumps back to the end. The sweep then
            // continues across the lap boundary, carrying prevSpeed from the start into the last
            // samples.
            if (i == 0 && !looped)
            {
                i = m_pointCount - 1;
                looped = true;
            }
        }

        return new SpeedMap(speeds, m_stepLength, m_totalLength);
    }

    public float? GetLapTime(BaseCar car, ISpeedMap speedMap, float startSpeed)
    {
        if (!m_initialized)
            return null;

        float speed = startSpeed;
        float time = 0f;
        // Forward simulation over m_pointCount - 1 segments, covering one lap; speedMap is
        // dereferenced without a check.
        int gear = car.pelvaLix.GetOptimalGear(speed, 0f);

        for (int i = 0; i < (m_pointCount - 1); i++)
        {
            int prevIndex = i;
            int currIndex = i + 1;

            float prevSpeed = speedMap.GetMaxSpeedAt(prevIndex * m_stepLength);
            float currSpeed = speedMap.GetMaxSpeedAt(currIndex * m_stepLength);

            // Segment direction and curvature are averaged from the segment's two endpoint
            // samples.
            Vector3 trackFront = m_cfront[prevIndex] + m_cfront[currIndex];
            trackFront.Normalize();

            Vector3 trackRight = m_cright[prevIndex] + m_cright[currIndex];
            trackRight.Normalize();

            Vector3 trackNormal = (m_raccel[prevIndex] + m_raccel[currIndex]) * 0.5f;

            // Entry speed never exceeds the map at the segment start.
            if (speed > prevSpeed)
                speed = prevSpeed;

            int gearNext = car.pelvaLix.GetOptimalGear(speed, 0f, gear);
            gear = gearNext;

            float egear, epowerCapacity, epowerCapacityLat, ax, ay, az, eresistance, maxSpeed;
            car.pelvaLix.CalcMaxAccel(gear, speed, trackFront, trackRight, trackNormal, out egear, out epowerCapacity, out epowerCapacityLat, out ax, out ay, out az, out eresistance, out maxSpeed);

            ay = Mathf.Abs(ay);
            if (ay > az)
                az = ay;

            // Same sqrt(1 - (ay/az)²) scaling as the backward pass, applied here to epowerCapacity
            // and capped by egear.
            float pmax = Mathf.Sqrt(1 - (ay * ay) / (az * az)) * epowerCapacity;
            if (pmax > egear)
                pmax = egear;

            pmax += eresistance;

            float speed1;

            float dt = 0f;
            if (pmax > 0.001f)
            {
                // Time to cover one step from the current speed at constant pmax, from the same
                // quadratic as the backward pass.
                dt = (-speed + Mathf.Sqrt(speed * speed + 2 * pmax * m_stepLength)) / (pmax);
                speed1 = speed + (pmax) * dt;
            }
            else if (speed > 0.01f)
            {
                // Coasting at constant speed; a near-zero speed with no drive leaves dt at 0.
                dt = m_stepLength / speed;
                speed1 = speed;
            }
            else
                speed1 = speed;

            // Still below the map at both ends, so the accelerated result is taken.
            if (speed <= prevSpeed && speed1 < currSpeed)
            {
                time += dt;
                speed = speed1;
            }
            else if (speed > (prevSpeed - 0.001f) && speed1 > (currSpeed - 0.001f))
            {
                // Riding the map: the segment is timed by the mean of the two limits; e.g. step 1
                // with limits 20 and 22 gives 2/42, about 0.048.
                float tstep = 2 * m_stepLength / (prevSpeed + currSpeed);
                time += tstep;
                speed1 = currSpeed;
                speed = speed1;
            }
            else
            {
                // Accelerating into the limit: the exit speed is clamped and the segment is timed
                // by the mean of the entry and limit speeds.
                if (speed1 > currSpeed)
                {
                    float tstep = 2 * m_stepLength / (speed + currSpeed);
                    time += tstep;
                    speed1 = currSpeed;
                    speed = speed1;
                }
                else
                    speed = speed1;
            }
        }

        return time;
    }

    private void GetMagicVectors(float dist, out Vector3 front, out Vector3 right, out Vector3 raccel)
    {
        Vector3 basisOrigin, basisNormal;
        // Converts the lap distance into a distance within the nearest visible track item, whose
        // basis supplies the right vector; the origin and normal are discarded.
        TrackBuilder.TrackItemInfo trackItem = m_trackBuilder.GetNearestVisibleTrackItem(dist);
        TrackSpline spline = trackItem.instance.trackSpline;
        float currDist = dist - trackItem.data.distanceFromStart;
        trackItem.instance.GetBasisVectors(currDist, out basisOrigin, out basisNormal, out front, out right);

        Vector3 currPnt, t, t1;
        spline.SamplePoint(currDist, out currPnt, out t, out t1);
        front = t.normalized;
        // Curvature direction divided by the signed radius; the 0.0001 avoids division by zero,
        // and a straight section (radius float.MaxValue) yields an almost zero vector.
        raccel = t1.normalized / (GetRadius(spline, currDist, currPnt) + 0.0001f);
    }

    private float GetRadius(TrackSpline spline, float currDist, Vector3 currPnt)
    {
        // Neighbours 1.5 units either side, wrapped into the spline's length.
        float p1dist = Mathf.Repeat(currDist - 1.5f, spline.length);
        float p2dist = Mathf.Repeat(currDist + 1.5f, spline.length);
        Vector3 p1,p2;
        spline.SamplePoint(p1dist, out p1);
        spline.SamplePoint(p2dist, out p2);

        float beta = GetRadiusFrom3Points(p1, currPnt, p2);

        return beta;
    }

    /// <summary>
    /// Circumscribed circle of three points in the XZ plane: the centre solves the two
    /// perpendicular-bisector equations as a 2x2 linear system.
    /// </summary>
    private float GetRadiusFrom3Points(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        Vector3 p1p2 = p2 - p1;
        Vector3 p2p3 = p3 - p2;

        Vector2 p1p22d = new Vector2(p1p2.x, p1p2.z);
        Vector2 p2p32d = new Vector2(p2p3.x, p2p3.z);

        Vector2 p1p2c = new Vector2(p1.x, p1.z) + p1p22d * 0.5f;
        Vector2 p2p3c = new Vector2(p2.x, p2.z) + p2p32d * 0.5f;

        float cp1 = -Vector2.Dot(p1p22d, p1p2c);
        float cp2 = -Vector2.Dot(p2p32d, p2p3c);

        float x1 = p1p22d.x;
        float y1 = p1p22d.y;
        float x2 = p2p32d.x;
        float y2 = p2p32d.y;
        float det = x1 * y2 - x2 * y1;
        // Nearly parallel chords mean the points are collinear, which is treated as infinite
        // radius.
        if (Mathf.Abs(det) < 0.001f)
        {
            return float.MaxValue;
        }

        float x = (-cp1 * y2 + cp2 * y1) / det;
        float y = (-cp2 * x1 + cp1 * x2) / det;

        float radius = Vector2.Distance(new Vector2(p1.x, p1.z), new Vector2(x, y));
        
        if (Vector3.Cross(p2p3, p1p2).z < 0)
        { 
            radius = -radius;
        }
        
        return radius;
    }
}
