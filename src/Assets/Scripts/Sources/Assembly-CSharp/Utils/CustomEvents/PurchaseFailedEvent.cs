/*
 * Event payload wrapping the PurchaseInfo of a failed purchase.
 */
namespace Utils.CustomEvents
{
	public struct PurchaseFailedEvent
	{
		public PurchaseInfo info;
	}
}
