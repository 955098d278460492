/*
 * Event payload wrapping the PurchaseInfo of a requested purchase.
 */
namespace Utils.CustomEvents
{
	public struct PurchaseRequestedEvent
	{
		public PurchaseInfo info;
	}
}
