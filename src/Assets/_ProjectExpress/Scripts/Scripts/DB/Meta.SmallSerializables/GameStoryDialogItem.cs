/*
 * Serializable story dialog line: the speaking character and its orientation, localization keys
 * for message and answer, message format parameters and a reward.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class GameStoryDialogItem
	{
		public int characterId;
        public MonologueCharacterOrientation orientation;
        public string messageLocKey;
        public string answerLocKey;
        public string[] locMessageParams;
        public GameStoryReward reward;
    }
}
