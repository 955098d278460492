/*
 * Event payload carrying whether a respawn suggestion is on.
 */
namespace Utils.CustomEvents
{
	public struct SuggestRespawnToPlayerEvent
	{
		public bool suggestOn;
	}
}
