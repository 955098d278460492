/*
 * Event struct with no fields, marking the end of a countdown.
 */
namespace Utils.CustomEvents
{
	public struct CountdownEndsEvent
	{
	}
}
