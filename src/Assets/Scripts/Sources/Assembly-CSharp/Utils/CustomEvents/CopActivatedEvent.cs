/*
 * Event payload pairing a cop car with its activated flag.
 */
namespace Utils.CustomEvents
{
	public struct CopActivatedEvent
	{
		public bool isActivated;

		public CopCar copCar;
	}
}
