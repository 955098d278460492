/*
 * Event payload wrapping the PurchaseInfo of a successful purchase.
 */
namespace Utils.CustomEvents
{
	public struct PurchaseSuccessfulEvent
	{
		public PurchaseInfo info;
	}
}
