/*
 * Builds a minimap polyline from the generated track. PrepareTrackScheme chains every segment's
 * local spline points end to end, turning each by the accumulated connect-point rotations. It
 * records where driven distance passes zero (start) and the finish distance, and stops about 250
 * units past the finish. FitTrack gathers height statistics, scales heights into the range -1 to
 * 1, and scales and centres the XZ shape inside the viewport's world rectangle with padding.
 * SetHeightColor maps a normalized height onto a two-step color gradient. Build must run before
 * trackPoints, the indices and the statistics have meaning; Reset returns to the empty state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Funicular;
using UnityEngine;
using Curves;

namespace Minimap
{
    public class TrackMinimapBuilder
    {
        public Color zeroHeightColor            = Color.white;
        public Color avgNegativeHeightColor     = Color.yellow;
        public Color maxNegativeHeightColor     = Color.red;
        public Color avgPositiveHeightColor     = Color.green;
        public Color maxPositiveHeightColor     = Color.blue;

        const           int   AVG_POINTS_PER_SEGMENT = 20;


        /// <summary>
        /// Normalized height at which each gradient switches from zero-to-average to
        /// average-to-maximum; the setter's clamp to 0.05 through 0.95 keeps both divisions in
        /// BoundHeightColor away from zero.
        /// </summary>
        float                     m_heightColorChangeBorder = 0.25f;
        TrackBuilder              m_trackBuilder;
        Vector3[]                 m_fittedTrack;
        float                     m_trackLength;
        int                       m_startPointIndex;
        int                       m_finishPointIndex;


        /// <summary>
        /// Reset leaves an empty point array and indices of -1 until Build runs.
        /// </summary>
        public TrackMinimapBuilder(TrackBuilder trackBuilder)
        {
            m_trackBuilder = trackBuilder;
            Reset();
        }

        public float heightColorChangeBorder
        {
            set { m_heightColorChangeBorder = Mathf.Clamp(value, 0.05f, 0.95f); }
        }

        public float             minHeight          { get; private set; }
        public float             maxHeight          { get; private set; }
        public float             avgHeight          { get; private set; }
        public float             finishHeight       { get; private set; }
        public float             heightVariance     { get; private set; }
        public float             trackLength        { get { return m_trackLength; } }
        public Vector3[]         trackPoints        { get { return m_fittedTrack; } }
        public int               startPointIndex    { get { return m_startPointIndex; } }
        public int               finishPointIndex   { get { return m_finishPointIndex; } }
        public float             backTrackLength    { get { return m_trackBuilder.backTrackLength; } }
        public float             finishDistance     { get { return m_trackBuilder.stageMeta.finishDistance; } }

        public void Build(RectTransform viewport, float padding = 0.0f)
        {
            FitTrack(PrepareTrackScheme(), viewport, padding);
        }

        public void Reset()
        {
            m_fittedTrack      = new Vector3[0];
            m_startPointIndex  = -1;
            m_finishPointIndex = -1;
            m_trackLength      = 0;
        }

        List<Vector3> PrepareTrackScheme()
        {
            List<Vector3> trackScheme = new List<Vector3>(m_trackBuilder.track.track.Count * AVG_POINTS_PER_SEGMENT);

            // Each segment is laid from the last point already in the list, so the scheme starts
            // at the origin and is never empty.
            trackScheme.Add(Vector3.zero);

            GeneratedTrack.TrackItemData prevSegment = null;

            m_startPointIndex  = -1;
            m_finishPointIndex = -1;
            // Distance starts at minus the back-track length, so zero is reached only after the
            // back track. Example: a back track of 100 and segments of 60 give -40 after the first
            // segment, so the start index falls inside the second segment.
            m_trackLength      = -backTrackLength;

            var trackRotation = Quaternion.identity;
            foreach (var segment in m_trackBuilder.track.track)
            {
                Vector3[] splinePoints;
                segment.prefab.trackSpline.GetLocalPoints(out splinePoints);
                // The first local point is dropped; the segment is anchored at the scheme's last
                // point instead.
                splinePoints = splinePoints.Skip(1).ToArray();

                if (prevSegment != null)
                {
                    // Only rotation accumulates here; position comes from the last scheme point,
                    // so each connect rotation turns all later segments.
                    trackRotation = trackRotation * prevSegment.prefab.connectPoint.localRotation;
                }

                var origin = trackScheme.Last();
                
                int splinePointsCounter = 0;
                float segmentLengthApprox = 0;

                trackScheme.AddRange(splinePoints.Map(v =>
                    {
                        // Once both indices are known, the counter stops and no more distance is
                        // summed for this segment.
                        if (m_finishPointIndex < 0 || m_startPointIndex < 0)
                        {
                            if (splinePointsCounter > 0)
                            {
                                var p1 = splinePoints[splinePointsCounter - 1];
                                var p2 = splinePoints[splinePointsCounter];
                                // Flat XZ distance between consecutive kept points, summed within
                                // the segment and added to the length of all earlier segments.
                                segmentLengthApprox += CurvesTransformHelper.FlatDistanceXZ(p1, p2);
                                
                                if (m_startPointIndex < 0 && m_trackLength + segmentLengthApprox >= 0)
                                {
                                    // The index is the scheme count plus this point's position
                                    // among the segment's kept points.
                                    m_startPointIndex = trackScheme.Count + splinePointsCounter;
                                }

                                if (m_finishPointIndex < 0 && m_trackLength + segmentLengthApprox > finishDistance)
                                {
                                    m_finishPointIndex = trackScheme.Count + splinePointsCounter;
                                }
                            }

                            ++splinePointsCounter;
                        }

                        // Rotates the local point into track orientation and offsets it from the
                        // segment's origin.
                        return origin + trackRotation * v;
                    }));

                // The running total uses the prefab spline length, not the flat sum, so the next
                // segment's tests start from that length.
                m_trackLength += segment.segmentLength;

                if (m_trackLength > finishDistance + 250)
                {
                    break;
                }

                prevSegment = segment;
            }

            // These fallbacks put the start at the first point and the finish at the last when the
            // track never reached zero or the finish distance.
            if (trackScheme.Count > 0)
            {
                if (m_startPointIndex < 0)
                {
                    m_startPointIndex = 0;
                }

                if (m_finishPointIndex < 0)
                {
                    m_finishPointIndex = trackScheme.Count - 1;
                }
            }

            return trackScheme;
        }

        static Vector3[] s_viewportCorners = new Vector3[4];
        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Corner 3 minus
        /// corner 0 therefore gives the width, and corner 1 minus corner 0 gives the height. The
        /// static corner buffer is shared by every call.
        /// </summary>
        public Rect GetViewportRect(RectTransform viewport)
        {
            viewport.GetWorldCorners(s_viewportCorners);
            return new Rect(s_viewportCorners[0].x, 
                            s_viewportCorners[0].y,
                            s_viewportCorners[3].x - s_viewportCorners[0].x,
                            s_viewportCorners[1].y - s_viewportCorners[0].y);
        }

        void FitTrack(List<Vector3> trackScheme, RectTransform viewport, float padding)
        {
            // Bounds are taken before heights are normalized; normalizing changes only y, so the
            // XZ extents still hold.
            var bounds = DetermineTrackBounds(trackScheme);
            trackScheme = NormalizeHights(trackScheme, bounds);

            var width = bounds.max.x - bounds.min.x;
            var height = bounds.max.z - bounds.min.z;

            // A shape with no extent on either axis, such as a straight run along one axis, gives
            // an empty result.
            if (width < Mathf.Epsilon || height < Mathf.Epsilon)
            {
                m_fittedTrack = new Vector3[0];
                return;
            }

            var viewportRect = GetViewportRect(viewport);
            var paddedVpWidth  = viewportRect.width - padding * 2;
            var paddedVpHeight = viewportRect.height - padding * 2;

            // compute multiplier by width and height respectively
            var dw = width  / paddedVpWidth;
            var dh = height / paddedVpHeight;
            // The larger ratio decides the scale so the whole track fits, and the other axis is
            // centred. Example: a 200 by 100 track in a 300 by 300 viewport with padding 10 is
            // padded to 280 by 280, giving dw 0.714, dh 0.357 and fitFactor 1.4, so dx is 10 and
            // dz is 10 + (280 - 140) / 2 = 80.
            var fitFactor  = 1 / Mathf.Max(dw, dh);

            var dx = padding + (paddedVpWidth  - fitFactor * width) * 0.5f;
            var dz = padding + (paddedVpHeight - fitFactor * height) * 0.5f;

            // x and z become viewport world coordinates, while y keeps the normalized height.
            m_fittedTrack = trackScheme.Map(p => new Vector3(
                dx + (p.x - bounds.min.x) * fitFactor,
                p.y,
                dz + (p.z - bounds.min.z) * fitFactor
                )).ToArray();
        }

        /// <summary>
        /// t is expected in 0 to 1. Below the border it is rescaled to blend from the zero color
        /// toward the average color; above the border it blends from average toward maximum.
        /// Example: border 0.25 and t 0.625 give (0.625 - 0.25) / 0.75 = 0.5, halfway from average
        /// to maximum. Only r, g and b are written, so result keeps its alpha.
        /// </summary>
        void BoundHeightColor(float t, Color zeroColor, Color avgColor, Color maxColor, ref Color result)
        {
            Color min = zeroColor;
            Color max = zeroColor;

            if (t > m_heightColorChangeBorder)
            {
                t = 1 / (1 - m_heightColorChangeBorder) * (t - m_heightColorChangeBorder);
                min = avgColor;
                max = maxColor;
            }
            else
            {
                t = t * (1 / m_heightColorChangeBorder);
                min = zeroColor;
                max = avgColor;
            }

            result.r = Mathf.Lerp(min.r, max.r, t);
            result.g = Mathf.Lerp(min.g, max.g, t);
            result.b = Mathf.Lerp(min.b, max.b, t);
        }

        /// <summary>
        /// Positive heights use the positive gradient, and negative ones use the negative gradient
        /// on their absolute value. Exactly zero assigns zeroHeightColor whole, alpha included.
        /// </summary>
        public void SetHeightColor(ref Color color, float normalizedHeight)
        {
            if (normalizedHeight > 0.0f)
            {
                BoundHeightColor(normalizedHeight, zeroHeightColor, avgPositiveHeightColor, maxPositiveHeightColor, ref color);
            }
            else if (normalizedHeight < 0.0f)
            {
                BoundHeightColor(-normalizedHeight, zeroHeightColor, avgNegativeHeightColor, maxNegativeHeightColor, ref color);
            }
            else
            {
                color = zeroHeightColor;
            }
        }

        /// <summary>
        /// Meant for fitted points, whose y is the normalized height.
        /// </summary>
        public void SetHeightColor(ref Color color, Vector3 vertex)
        {
            SetHeightColor(ref color, vertex.y);
        }

        /// <summary>
        /// Negative heights are divided by the magnitude of the lowest point and positive ones by
        /// the highest, so the result lies in -1 to 1 with zero fixed. Example: with min -20 and
        /// max 50, -10 becomes -0.5 and 25 becomes 0.5.
        /// </summary>
        static List<Vector3> NormalizeHights(List<Vector3> vertices, Bounds bounds)
        {
            var minYInv = bounds.min.y >= 0 ? 1 : -1 / bounds.min.y;
            var maxYInv = bounds.max.y <= 0 ? 1 : 1 / bounds.max.y;

            return vertices.Map(v => new Vector3(v.x, v.y < 0 ? v.y * minYInv : v.y * maxYInv, v.z));
        }

        /// <summary>
        /// Besides the bounds, fills minHeight, maxHeight, avgHeight, finishHeight and
        /// heightVariance from raw heights. new Bounds() starts as a zero box at the origin, which
        /// the first scheme point matches. heightVariance ends as the root of the mean squared
        /// deviation, that is the standard deviation. With no vertices, the statistics keep their
        /// earlier values.
        /// </summary>
        Bounds DetermineTrackBounds(List<Vector3> vertices)
        {
            var bounds = new Bounds();

            if (vertices.Count > 0)
            {
                minHeight = float.MaxValue;
                maxHeight = float.MinValue;
                float sumHeights = 0;

                foreach (var vert in vertices)
                {
                    bounds.Encapsulate(vert);
                    sumHeights += vert.y;

                    if (vert.y < minHeight)
                    {
                        minHeight = vert.y;
                    }

                    if (vert.y > maxHeight)
                    {
                        maxHeight = vert.y;
                    }
                }

                avgHeight    = sumHeights / vertices.Count;
                // finishPointIndex is clamped to the last vertex.
                finishHeight = vertices[Math.Min(finishPointIndex, vertices.Count - 1)].y;

                heightVariance = 0;
                foreach (var vert in vertices)
                {
                    var heightDiff = vert.y - avgHeight;
                    heightVariance += heightDiff * heightDiff;
                }

                heightVariance = Mathf.Sqrt(heightVariance / vertices.Count);
            }

            return bounds;
        }
    }
}
