/*
 * Event payload carrying whether the game is now paused.
 */
namespace Utils.CustomEvents
{
	public struct GamePausedEvent
	{
		public bool isPaused;
	}
}
