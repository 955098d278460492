/*
 * Event struct with no fields, signalling a reset of everything.
 */
namespace Utils.CustomEvents
{
	public struct ResetAllEvent
	{
	}
}
