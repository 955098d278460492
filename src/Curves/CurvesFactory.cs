/*
 * Turns a segment type into a configured curve. The enum range selects the shape, ChooseBanking
 * picks a banking angle in degrees from the advanced parameters, and a BankingTransform is
 * attached before the curve is returned. Every range check depends on the declaration order of
 * SegmentType.
 */
using UnityEngine;

namespace Curves
{
	public static class CurvesFactory
	{
		/// <summary>
		/// Fixed turns run from CL1 up to but not including UL1. Advanced curves run from CL1 up to
		/// but not including ComplexSegment.
		/// </summary>
		public static bool IsFixedTurnCurve(LevelData.SegmentType type) => type >= LevelData.SegmentType.CL1 && type < LevelData.SegmentType.UL1;
		public static bool IsAdvancedCurve(LevelData.SegmentType type) => type >= LevelData.SegmentType.CL1 && type < LevelData.SegmentType.ComplexSegment;

		private static float ChooseBanking(LevelData.SegmentType type, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams)
		{
			switch (type)
			{
				case LevelData.SegmentType.Advanced:
				case LevelData.SegmentType.CR1:
				case LevelData.SegmentType.GL1:
				case LevelData.SegmentType.GR1:
				case LevelData.SegmentType.EL1:
				case LevelData.SegmentType.ER1:
				case LevelData.SegmentType.IL1:
				case LevelData.SegmentType.IR1:
					return advParams.banking1AngleDeg;
				case LevelData.SegmentType.CL2:
				case LevelData.SegmentType.CR2:
				case LevelData.SegmentType.GL2:
				case LevelData.SegmentType.GR2:
				case LevelData.SegmentType.EL2:
				case LevelData.SegmentType.ER2:
				case LevelData.SegmentType.IL2:
				case LevelData.SegmentType.IR2:
					return advParams.banking2AngleDeg;
				// Any unlisted type gets 0 degrees, which makes BankingTransform leave points
				// untouched.
				default:
					return 0f;
			}
		}

		private static ICurveFn SetupBankedCurve<T>(FlatXZCurveFn<T> curve, LevelData.SegmentType type, TrackSegmentMetrics metrics, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams, Finite.ISmoothFunction bumpFn = null) where T : ICurveFn
		{
			var bankingAngleDeg = ChooseBanking(type, advParams);
			var bankingAngleRad = bankingAngleDeg * Mathf.Deg2Rad;

			// The bump defaults to SinBumb. The flag true makes the tilt follow the bend sign
			// rather than the local curvature.
			curve.PrependHeightTransform(new Curves.BankingTransform(bankingAngleRad, metrics, bumpFn ?? Curves.BumpFunctions.SinBumb, true));
			return curve;
		}

		public static ICurveFn CreateCurve(LevelData.SegmentType type, TrackSegmentMetrics metrics, DB.Meta.SmallSerializables.AdvancedTrackSegmentsParams advParams, float angle = 1f, float raise = 1f)
		{
			//UL
			if (type >= LevelData.SegmentType.UL1 && type <= LevelData.SegmentType.UR3)
			{
				// U-shaped curves get no banking, and raise is used only in this branch.
				var curve = new ULCurve(metrics.length, angle, raise);
				return curve;
			}
			//C
			else if (type >= LevelData.SegmentType.CL1 && type <= LevelData.SegmentType.CR2)
			{
				var curve = new CCurveFn(metrics.length, angle);

				var bankingAngleDeg = ChooseBanking(type, advParams);
				var bankingAngleRad = bankingAngleDeg * Mathf.Deg2Rad;

				// C curves use the exponential bump and scale the tilt by normalized curvature,
				// unlike the other banked shapes.
				curve.PrependHeightTransform(new Curves.BankingTransform(bankingAngleRad, metrics, Curves.BumpFunctions.ExpBumb, false));
				return curve;
			}
			//G
			else if (type >= LevelData.SegmentType.GL1 && type <= LevelData.SegmentType.GR2)
			{
				var curve = SetupBankedCurve(new GCurveFn(metrics.length, angle), type, metrics, advParams);
				return curve;
			}
			//E
			else if (type >= LevelData.SegmentType.EL1 && type <= LevelData.SegmentType.ER2)
			{
				var curve = SetupBankedCurve(new ECurveFn(metrics.length, angle), type, metrics, advParams);
				return curve;
			}
			//I
			else if (type >= LevelData.SegmentType.IL1 && type <= LevelData.SegmentType.IR2)
			{
				var curve = SetupBankedCurve(new AlmostDirectCurveFn(metrics.length, angle), type, metrics, advParams);
				return curve;
			}

			// Types outside every range yield null.
			return null;
		}
	}
}
