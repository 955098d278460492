/*
 * Event payload giving the reason the shop was entered.
 */
namespace Utils.CustomEvents
{
	public struct ShopEnteredEvent
	{
		public UIShopContext.ShopEnteredReasonType reason;
	}
}
