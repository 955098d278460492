/*
 * Event payload carrying the result of an intro stage.
 */
using Tutors;

namespace Utils.CustomEvents
{
	public struct IntroStageResultEvent
	{
		public IntroStageResult result;
	}
}
