/*
 * Builds the rubber-banding object named by a rival behaviour model, falling back to
 * NoneRubberBanding for any other type.
 */
using Races;

namespace DB.Meta
{
	public static class RivalsBehaviourModelMetaExt
	{
		public static IRubberBanding GetRubberBanding(this RivalsBehaviourModelMeta m, RacerCar car, UnityEngine.AnimationCurve modifiedTargetCurve)
		{
			IRubberBanding rubberBanding = null;
			if (m.rubberBanding == Enums.RubberBandingType.CurveBased)
			{
				rubberBanding = new CurveBasedRubberBanding(car);
			}
			else if (m.rubberBanding == Enums.RubberBandingType.TableBased)
			{
				rubberBanding = new TableBasedRubberBanding(car);
			}
			else
			{
				rubberBanding = new NoneRubberBanding(car);
			}
			// Init runs after every branch, so callers always receive an initialized object.
			rubberBanding.Init(m, modifiedTargetCurve);
			return rubberBanding;
		}
	}
}
