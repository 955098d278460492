/*
 * Event payload pairing drift trick info with the drift data.
 */
namespace Utils.CustomEvents
{
	public struct PlayerCarDriftTrickEvent
	{
		public TrickDetector.TrickInfo trickInfo;

		public DriftController.DriftData data;
	}
}
