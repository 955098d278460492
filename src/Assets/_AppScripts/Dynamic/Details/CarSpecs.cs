/*
 * Serializable value type carrying one car's id, performance figures and rating; CarSelection
 * caches a copy filled by UpgradeService.GetCarSpecs, and ToString lists every field.
 */
using System;

namespace DynamicModels.Details
{
	[Serializable]
	public struct CarSpecs
	{
		public int carId;
		public float topSpeed;
		public float accel100;
		public float horsePower;
		public float sideAccel;
		public int rating;

		public override string ToString()
		{
			return string.Format("CarSpecs: car: {0}, topSpeed: {1}, accel100: {2}, horsePower: {3}, sideAccel: {4}, rating: {5}",
				carId, topSpeed, accel100, horsePower, sideAccel, rating);
		}
	}
}
