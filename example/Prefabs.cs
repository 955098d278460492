using System.Linq;
using DB.Meta;
using UI.SmallComponents;
using UnityEngine;

namespace Example
{
    // What the UI prefabs hold beyond their blank placeholders: the parts that the code finds by array or by search.
    public static class Prefabs
    {
        public static void Register()
        {
            Engine.RegisterPrefab(UIUtils.ResourcesPathToGuiPrefabs + nameof(UIShopContext), BuildShop);
        }

        // The shop: one content per tab, its cards and description inside it; the fuel tab's cards are fuel cards,
        // the one for a rewarded ad fixed first.
        static void BuildShop(GameObject shop)
        {
            StoreItemType[] tabs = { StoreItemType.Soft, StoreItemType.Hard, StoreItemType.Fuel, StoreItemType.Special, StoreItemType.Reward };
            shop.GetComponent<UIShopContext>().contents = tabs.Select(type =>
            {
                var go = new GameObject(type + "Content", typeof(RectTransform));
                go.transform.SetParent(shop.transform, false);
                ShopContent content = go.AddComponent<ShopContent>();
                content.type = type;
                content.descriptionPanel.transform.SetParent(content.content.transform, false);
                content.itemsContentainer.SetParent(content.content.transform, false);
                if (type == StoreItemType.Fuel)
                {
                    Object.DestroyImmediate(content.itemCardTemplate.gameObject);
                    content.itemCardTemplate = Card<ShopItemFuelCard>(content.transform, "itemCardTemplate");
                    Card<ShopItemFuelCard>(content.itemsContentainer, "fuel_ads").fixedItemId = "fuel_ads";
                }
                return content;
            }).ToArray();
        }

        static T Card<T>(Transform parent, string name) where T : ShopItemCard
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }
    }
}
