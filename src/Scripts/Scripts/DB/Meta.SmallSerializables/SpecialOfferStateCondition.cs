/*
 * Serializable special offer condition: a condition type with one float value.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class SpecialOfferStateCondition
	{
		public Enums.SpecialOfferStateConditionType conditionType;
		public float conditionValue;
    }
}
