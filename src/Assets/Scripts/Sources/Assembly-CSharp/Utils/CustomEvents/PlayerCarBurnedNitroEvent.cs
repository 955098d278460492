/*
 * Event payload giving the amount of nitro the player's car burned.
 */
namespace Utils.CustomEvents
{
	public struct PlayerCarBurnedNitroEvent
	{
		public float burnedNitro;
	}
}
