/*
 * Contract for a curve reporting its length, bend and curvature values and transforming point and
 * normal pairs.
 */
using UnityEngine;

namespace Curves
{
	public interface ICurveFn
	{
		float GetLength();
		float GetBendDirection();
		bool IsConstantCurvature();
		float GetConnectionAngleXZ(float stepBack = 1f);
		float GetNormalizedCurvature(float z);
		float GetNormalizedCurvatureXZ(float z);
		void Transform(Vector3 p, Vector3 n, out Vector3 p2, out Vector3 n2);
	}
}
