/*
 * Supplies a curve's height function and transforms point and normal pairs against it.
 */
using Finite;
using UnityEngine;

namespace Curves
{
	public interface IHeightTransform
	{
		ISmoothFunction GetHeightFunction(ICurveFn curve);
		void Transform(ICurveFn curve, Vector3 p, Vector3 n, out Vector3 p2, out Vector3 n2);
	}
}
