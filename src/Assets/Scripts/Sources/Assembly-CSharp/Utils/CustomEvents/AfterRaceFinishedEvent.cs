/*
 * Event struct with no fields: its type alone signals that a race has finished.
 */
namespace Utils.CustomEvents
{
	public struct AfterRaceFinishedEvent
	{
	}
}
