/*
 * Event struct with no fields, marking that car upgrades are being hidden.
 */
namespace Utils.CustomEvents
{
	public struct HidingCarUpgradesEvent
	{
	}
}
