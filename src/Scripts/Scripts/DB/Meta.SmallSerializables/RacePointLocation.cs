/*
 * Serializable race point placement: a distance (default 300) and a horizontal distance (default
 * 0.5).
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class RacePointLocation
	{
		public float distance = 300f;
		public float horzDistance = 0.5f;
    }
}
