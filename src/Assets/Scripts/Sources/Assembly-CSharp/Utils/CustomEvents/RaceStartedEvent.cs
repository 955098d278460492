/*
 * Event struct with no fields, marking the start of a race.
 */
namespace Utils.CustomEvents
{
	public struct RaceStartedEvent
	{
	}
}
