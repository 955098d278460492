/*
 * Serializable condition for opening a story hint: a condition type with two string values, a
 * chance defaulting to 1 and a place defaulting to None.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class GameStoryHintOpenCondition
	{
		public Enums.GameStoryHintOpenConditionType conditionType;
		public string conditionValue1;
		public string conditionValue2;
		public float chance = 1.0f;
		public Enums.GameStoryHintAppearPlace place = Enums.GameStoryHintAppearPlace.None;
    }
}
