/*
 * Event payload with a stage id and that stage's result type.
 */
namespace Utils.CustomEvents
{
	public struct StageCompletedEvent
	{
		public int stageId;

		public Statistics.StageResultType result;
	}
}
