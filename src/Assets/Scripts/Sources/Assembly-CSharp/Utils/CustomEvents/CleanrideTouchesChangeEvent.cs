/*
 * Event payload holding how many clean-ride touches are left.
 */
namespace Utils.CustomEvents
{
	public struct CleanrideTouchesChangeEvent
	{
		public int touchesLeft;
	}
}
