/*
 * Fieldless event struct; its type alone tells subscribers a chapter completed.
 */
namespace Utils.CustomEvents
{
	public struct ChapterCompletedEvent
	{
	}
}
