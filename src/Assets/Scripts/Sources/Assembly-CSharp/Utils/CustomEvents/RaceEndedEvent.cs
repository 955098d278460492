/*
 * Fieldless event struct; RacePlayState moves to RaceEndState when it arrives.
 */
namespace Utils.CustomEvents
{
	public struct RaceEndedEvent
	{
	}
}
