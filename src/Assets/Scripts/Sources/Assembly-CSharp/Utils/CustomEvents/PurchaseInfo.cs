/*
 * Purchase data shared by purchase events: the store item and the reason the shop was entered.
 */
using DB.Meta;

namespace Utils.CustomEvents
{
	public struct PurchaseInfo
	{
		public StoreItemMetaMivatro storeItem;

		public UIShopContext.ShopEnteredReasonType reason;
	}
}
