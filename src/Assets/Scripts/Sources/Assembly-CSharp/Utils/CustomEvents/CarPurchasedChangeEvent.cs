/*
 * Event payload naming a car by id and giving its purchased flag.
 */
namespace Utils.CustomEvents
{
	public struct CarPurchasedChangeEvent
	{
		public int id;

		public bool isPurchased;
	}
}
