/*
 * Serializable hint action: an action type and its parameters in one string.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class GameStoryHintAction
	{
		public Enums.GameStoryHintActionType actionType;
		public string actionParams;
    }
}
