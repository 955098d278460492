/*
 * Event payload with slipstream trick info and this frame's nitro reward.
 */
namespace Utils.CustomEvents
{
	public struct PlayerCarSlipStreamTrickEvent
	{
		public TrickDetector.TrickInfo trickInfo;

		public float currentFrameNitroReward;
	}
}
