/*
 * Serializable track-segment shape: three turn radii, three raise angles and two banking angles,
 * in degrees. Clone copies every field and can mirror the raise angles.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class AdvancedTrackSegmentsParams
	{
		public float turn1Radius = 1000f;
		public float turn2Radius = 500f;
		public float turn3Radius = 250f;
		public float raise1AngleDeg = 3f;
		public float raise2AngleDeg = -3f;
		public float raise3AngleDeg = 5f;
		public float banking1AngleDeg = 10f;
        public float banking2AngleDeg = 15f;
        /// <summary>
        /// Reversal runs on the new copy, so Clone(true) leaves this instance unchanged.
        /// </summary>
        public AdvancedTrackSegmentsParams Clone(bool reversed)
        {
            AdvancedTrackSegmentsParams advancedTrackSegmentsParams = new AdvancedTrackSegmentsParams();
            advancedTrackSegmentsParams.turn1Radius = turn1Radius;
            advancedTrackSegmentsParams.turn2Radius = turn2Radius;
            advancedTrackSegmentsParams.turn3Radius = turn3Radius;
            advancedTrackSegmentsParams.raise1AngleDeg = raise1AngleDeg;
            advancedTrackSegmentsParams.raise2AngleDeg = raise2AngleDeg;
            advancedTrackSegmentsParams.raise3AngleDeg = raise3AngleDeg;
            advancedTrackSegmentsParams.banking1AngleDeg = banking1AngleDeg;
            advancedTrackSegmentsParams.banking2AngleDeg = banking2AngleDeg;
            if (reversed)
            {
                advancedTrackSegmentsParams.Reverse();
            }

            return advancedTrackSegmentsParams;
        }

        /// <summary>
        /// Negates only the raise angles, so raise1 3 becomes -3 and raise2 -3 becomes 3. Radii and
        /// banking stay the same, and calling it twice restores the original values.
        /// </summary>
        public void Reverse()
        {
            raise1AngleDeg *= -1;
            raise2AngleDeg *= -1;
            raise3AngleDeg *= -1;
        }
    }
}
