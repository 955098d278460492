/*
 * Checks the curve functions that move a point on a straight segment (x across the road, y up, z
 * along it) to its place on a bent one. At and Heading call Transform with a forward direction and
 * return the moved point or direction. The tests compare these against circles, end angles,
 * heights and lengths worked out from L. CurvesFactory is checked for which segment types become
 * curves and how banking lifts them.
 */
using System;
using Curves;
using DB.Meta.SmallSerializables;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The track curves (src/Curves) that bend the straight segment meshes into turns, U-turns and banked corners.
    public class CurvesTest
    {
        /// <summary>
        /// Segment length for every curve here; 100 keeps the expected coordinates easy to follow.
        /// </summary>
        const float L = 100f;

        /// <summary>
        /// Lanes 8 wide on each side of the centre line; the banking test measures between these
        /// two edges.
        /// </summary>
        static readonly TrackSegmentMetrics Metrics = new TrackSegmentMetrics { length = L, fwdLanesWidth = 8f, revLanesWidth = 8f };

        static Vector3 At(ICurveFn curve, float x, float z, float y = 0f)
        {
            Vector3 p2, n2;
            curve.Transform(new Vector3(x, y, z), Vector3.forward, out p2, out n2);
            return p2;
        }

        static Vector3 Heading(ICurveFn curve, float z)
        {
            Vector3 p2, n2;
            curve.Transform(new Vector3(0f, 0f, z), Vector3.forward, out p2, out n2);
            return n2;
        }

        /// <summary>
        /// Estimates the flat path length with 400 chords from z = 1 to the curve's end, each
        /// (length - 1) / 400 long (0.2475 for length 100), then adds 1 for the unsampled first
        /// unit.
        /// </summary>
        static float FlatPathLength(ICurveFn curve)
        {
            float length = 0f;
            Vector3 prev = At(curve, 0f, 1f);
            for (int i = 1; i <= 400; i++)
            {
                Vector3 p = At(curve, 0f, 1f + (curve.GetLength() - 1f) * i / 400f);
                length += CurvesTransformHelper.FlatDistanceXZ(prev, p);
                prev = p;
            }
            return length + 1f;
        }

        [Theory]
        [InlineData(1f)]
        [InlineData(-1f)]
        public void CCurveIsAQuarterCircleWithConcentricLanes(float angle)
        {
            var curve = new CCurveFn(L, angle);
            // The turn's centre lies on the side opposite the angle's sign: angle 1 puts it at
            // (-100, 0, 0), so the road bends toward -x.
            float side = -Mathf.Sign(angle);
            var centre = new Vector3(side * L, 0f, 0f);

            for (float z = 5f; z <= L; z += 5f)
            {
                // Every centre-line point lies L from the centre. For angle 1, x = +6 is the outer
                // lane at radius 106 and x = -6 the inner lane at 94.
                Assert.Equal(L, Vector3.Distance(At(curve, 0f, z), centre), 2);
                // a lane on the outer side runs further from the centre, one on the inner side nearer
                Assert.Equal(L + 6f, Vector3.Distance(At(curve, -side * 6f, z), centre), 2);
                Assert.Equal(L - 6f, Vector3.Distance(At(curve, side * 6f, z), centre), 2);
            }
            Vector3 end = At(curve, 0f, L);
            // The quarter circle ends at (side * L, L), heading along ±x, which is a 90 degree
            // turn.
            Assert.Equal(side * L, end.x, 2);
            Assert.Equal(L, end.z, 2);
            Assert.Equal(90f, curve.GetConnectionAngleXZ(), 1);
            Vector3 heading = Heading(curve, L);
            Assert.Equal(side, heading.x, 3);
            Assert.Equal(0f, heading.z, 3);

            Assert.True(curve.IsConstantCurvature());
            // The curvature's sign follows the angle's (the opposite of side), and its normalized
            // size is 1 along the arc.
            Assert.Equal(-side, Mathf.Sign(curve.GetNormalizedCurvatureXZ(L * 0.3f)));
            Assert.Equal(1f, Mathf.Abs(curve.GetNormalizedCurvatureXZ(L * 0.7f)), 4);
        }

        // G, E and I turns are cubic Béziers: they leave straight ahead, end at the angle of their last control leg, and are
        // scaled so that the path is as long as the segment.
        [Theory]
        [InlineData("G", 1f, 84.70f)]
        [InlineData("E", 1f, 60.60f)]
        [InlineData("I", 1f, 41.17f)]
        [InlineData("G", -1f, 84.70f)]
        public void BezierTurnsKeepTheirLengthAndEndAngle(string type, float angle, float endAngleDeg)
        {
            // The cast gives the conditional expression a single type.
            ICurveFn curve = type == "G" ? new GCurveFn(L, angle) : type == "E" ? (ICurveFn)new ECurveFn(L, angle) : new AlmostDirectCurveFn(L, angle);
            float side = -Mathf.Sign(angle);

            // Precision 0 rounds both values, so GetLength must equal L to the nearest unit. The
            // sampled flat path must then fall between 99 and 101.
            Assert.Equal(L, curve.GetLength(), 0);
            Assert.InRange(FlatPathLength(curve), L * 0.99f, L * 1.01f);

            // The heading is sampled at z = 1 rather than 0, and its sideways part must stay below
            // 0.01.
            Vector3 start = Heading(curve, 1f);
            Assert.InRange(Mathf.Abs(start.x), 0f, 0.01f);
            Vector3 end = Heading(curve, curve.GetLength());
            // The end angle from straight ahead, atan2(|x|, z) in degrees, must match the type's
            // value to the nearest degree.
            Assert.Equal(endAngleDeg, Mathf.Atan2(Mathf.Abs(end.x), end.z) * Mathf.Rad2Deg, 0);
            Assert.Equal(side, Mathf.Sign(end.x));
            Assert.Equal(side, Mathf.Sign(At(curve, 0f, L * 0.8f).x));

            for (float z = 0f; z <= curve.GetLength(); z += 5f)
            {
                float k = curve.GetNormalizedCurvatureXZ(z);
                // Sampled every 5 units, the normalized curvature never leaves [-1, 1].
                Assert.InRange(k, -1f, 1f);
            }
        }

        [Fact]
        public void ULCurveRisesToItsHeightWhileTurningItsAngle()
        {
            float raise = 0.1f;
            // Angle π over length L bends the centre line into a half circle of radius L / π
            // (about 31.83), centred at (-L / π, 0, 0).
            var curve = new ULCurve(L, Mathf.PI, raise);

            Vector3 end = At(curve, 0f, L);
            // The end therefore sits a diameter away at x = -2L / π ≈ -63.66, back at z = 0 and
            // heading along -z. Raise 0.1 lifts it to L * sin(0.1) ≈ 9.98, yet the end heading
            // stays flat.
            Assert.Equal(-2f * L / Mathf.PI, end.x, 2);
            Assert.Equal(0f, end.z, 2);
            Assert.Equal(L * Mathf.Sin(raise), end.y, 2);
            Vector3 back = Heading(curve, L);
            Assert.Equal(-1f, back.z, 3);
            Assert.Equal(0f, back.y, 2);

            Assert.Equal(0f, At(curve, 0f, 0f).y, 4);
            float prevY = 0f;
            for (float z = 5f; z <= L; z += 5f)
            {
                Vector3 p = At(curve, 0f, z);
                Assert.True(p.y >= prevY, "the ramp never goes down");
                prevY = p.y;
                Assert.Equal(L / Mathf.PI, Vector3.Distance(new Vector3(p.x, 0f, p.z), new Vector3(-L / Mathf.PI, 0f, 0f)), 2);
            }
            // the flat curvature of an arc of angle a over length L is a / L, signed by the side it turns to
            Assert.Equal(Mathf.PI / 2f / L, new ULCurve(L, Mathf.PI / 2f, 0f).GetCurvatureXZ(L / 2f), 4);
            // π / 2 over 100 is about 0.0157, and the negative angle gives the same value negated.
            Assert.Equal(-Mathf.PI / 2f / L, new ULCurve(L, -Mathf.PI / 2f, 0f).GetCurvatureXZ(L / 2f), 4);
        }

        // The factory's banked corners tilt the road towards the inside of the turn: the outer edge rises by width * tan(banking)
        // at the middle of the corner, the ends stay flat to join the next segment, and what lies beyond the road is left alone.
        [Theory]
        [InlineData(LevelData.SegmentType.CL1, 1f, 10f)]
        [InlineData(LevelData.SegmentType.CR1, -1f, 10f)]
        [InlineData(LevelData.SegmentType.CL2, 1f, 15f)]
        [InlineData(LevelData.SegmentType.GL2, 1f, 15f)]
        [InlineData(LevelData.SegmentType.ER1, -1f, 10f)]
        public void BankedCornersRaiseTheOuterEdge(LevelData.SegmentType type, float angle, float bankingDeg)
        {
            ICurveFn curve = CurvesFactory.CreateCurve(type, Metrics, new AdvancedTrackSegmentsParams(), angle);
            // For a positive angle the road turns toward -x, so +x is the outside of the turn;
            // outer holds that side's sign.
            float outer = Mathf.Sign(angle);
            float mid = curve.GetLength() * 0.5f;

            // The height of the outer lane edge minus that of the inner edge, both at the middle
            // of the corner.
            float rise = At(curve, outer * Metrics.fwdLanesWidth, mid).y - At(curve, -outer * Metrics.revLanesWidth, mid).y;
            Assert.Equal(Metrics.width * Mathf.Tan(bankingDeg * Mathf.Deg2Rad), rise, 2);

            // One unit in from each end, the outer edge is within 0.05 of flat. A quarter of the
            // way in it is lower than at the middle, so the bank builds toward the middle.
            Assert.InRange(At(curve, outer * 8f, 1f).y, -0.05f, 0.05f);
            Assert.InRange(At(curve, outer * 8f, curve.GetLength() - 1f).y, -0.05f, 0.05f);
            Assert.True(At(curve, outer * 8f, curve.GetLength() * 0.25f).y < At(curve, outer * 8f, mid).y);
            // A point 30 across, beyond the 8-wide lanes, given height 3 keeps height 3.
            Assert.Equal(3f, At(curve, outer * 30f, mid, 3f).y, 4);
            Assert.False(curve.IsConstantCurvature());
        }

        [Fact]
        public void StraightSegmentsAndNoBankingAreNotCurves()
        {
            // A ComplexSegment gets no curve at all: CreateCurve returns null.
            Assert.Null(CurvesFactory.CreateCurve(LevelData.SegmentType.ComplexSegment, Metrics, new AdvancedTrackSegmentsParams()));
            // With banking1AngleDeg set to 0, a CL1 corner leaves its lane edge at height 0.
            var flat = new AdvancedTrackSegmentsParams { banking1AngleDeg = 0f };
            ICurveFn curve = CurvesFactory.CreateCurve(LevelData.SegmentType.CL1, Metrics, flat);
            Assert.Equal(0f, At(curve, 8f, L / 2f).y, 4);
            Assert.True(CurvesFactory.IsFixedTurnCurve(LevelData.SegmentType.CR2));
            Assert.False(CurvesFactory.IsFixedTurnCurve(LevelData.SegmentType.UL1));
        }

        [Theory]
        [InlineData(12f)]
        [InlineData(-7f)]
        public void SlopeClimbsToItsHeightAndJoinsTheFlatSmoothly(float height)
        {
            var curve = new CCurveFn(L, 1f);
            var slope = new SlopeTransform(height);
            Vector3 p2, n2;
            float prev = 0f;
            for (float z = 0f; z <= L; z += 5f)
            {
                // The point starts at height 2, so y is the slope's own lift.
                slope.Transform(curve, new Vector3(0f, 2f, z), Vector3.forward, out p2, out n2);
                float y = p2.y - 2f;
                // The lift's size never shrinks along the segment (allowing 1e-4 for rounding) and
                // its sign matches the height's. The 1e-6 nudge counts a lift of exactly 0, as at
                // z = 0, as being on the height's side.
                Assert.True(Mathf.Abs(y) >= Mathf.Abs(prev) - 1e-4f);
                Assert.Equal(Mathf.Sign(height), Mathf.Sign(y + Mathf.Sign(height) * 1e-6f));
                prev = y;
            }
            // The last sample, at z = L, has reached the full height.
            Assert.Equal(height, prev, 3);
            slope.Transform(curve, new Vector3(0f, 0f, L / 2f), Vector3.forward, out p2, out n2);
            // Halfway along, the lift is a quarter of the height: 3 for 12 and -1.75 for -7. So
            // the slope is not a straight ramp.
            Assert.Equal(height * 0.25f, p2.y, 3);
            slope.Transform(curve, new Vector3(0f, 0f, 0.01f), Vector3.forward, out p2, out n2);
            // Near the start the direction has no upward part, so the slope leaves the flat level.
            Assert.Equal(0f, n2.y, 3);
        }
    }
}
