/*
 * Event payload with the free and the maximum count of mechanics.
 */
namespace Utils.CustomEvents
{
	public struct MechanicsCountChangedEvent
	{
		public int freeCount;

		public int maxCount;
	}
}
