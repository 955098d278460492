/*
 * Event struct with no fields, marking the moment before a race starts.
 */
namespace Utils.CustomEvents
{
	public struct BeforeRaceStartedEvent
	{
	}
}
