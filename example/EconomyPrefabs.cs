using System.Linq;
using DB.Meta;
using UI.SmallComponents;
using UnityEngine;

namespace Example
{
    // What the UI prefabs hold beyond their blank placeholders: the parts that the code finds by array or by search.
    public static class EconomyPrefabs
    {
        public static void Register()
        {
            Prefabs.Screen<UIShopContext>(c => BuildShop(c.gameObject));
            Prefabs.Screen<UIContainersMenuContext>(c => BuildContainersMenu(c.gameObject));
            Prefabs.Screen<UIContainerOpeningContext>(c => BuildContainerOpening(c.gameObject));
            Prefabs.Screen<UIVIPInfoWindowContext>(c => BuildVipInfo(c.gameObject));
            Prefabs.Screen<UIVIPSelectWindowContext>(c => BuildVipSelect(c.gameObject));
            // The VIP gift window plays its sound from its own AudioSource.
            Prefabs.Screen<UIVIPGetWindowContext>(c => c.gameObject.AddComponent<AudioSource>());
            // The top row's fuel carries the time to the next unit while the tank is not full (the timer is in the body it hides).
            Prefabs.Screen<UITopGarageRowContext>(c => Scenes.Add<FuelTimer>(c.gameObject, t => t.timerText.transform.SetParent(t.body.transform, false)));
            // The mechanics workshop: the VIP mechanic's sprite per VIP level; the upgrade skip modal places its RectTransform.
            Prefabs.Screen<UIMechanicsWorkshopContext>(c => c.mechanicTemplate.vipSprites = Enumerable.Range(1, 3)
                .Select(level => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray());
            Prefabs.Screen<UIUpgradeSkipModal>(c => c.gameObject.AddComponent<RectTransform>());
        }

        // The VIP level window: an icon per VIP level, the real-money buttons with their images.
        static void BuildVipSelect(GameObject window)
        {
            var context = window.GetComponent<UIVIPSelectWindowContext>();
            context.iconSprites = Enumerable.Range(1, 3)
                .Select(level => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
            foreach (UnityEngine.UI.Button button in new[] { context.vip30RealButton, context.vipPermRealButton })
            {
                button.image = button.gameObject.AddComponent<UnityEngine.UI.Image>();
            }
        }

        // The VIP window: the level time in its own box.
        static void BuildVipInfo(GameObject window)
        {
            var timer = new GameObject("levelTimeBox", typeof(RectTransform));
            timer.transform.SetParent(window.transform, false);
            window.GetComponent<UIVIPInfoWindowContext>().levelTime.transform.SetParent(timer.transform, false);
        }

        // The container opening screen: the loot's slot template is a UI element, the loot card is animated.
        static void BuildContainerOpening(GameObject screen)
        {
            ContainerReceivingAnimator animator = screen.GetComponent<UIContainerOpeningContext>().containerAnimator;
            Object.DestroyImmediate(animator.slotTemplate.gameObject);
            var slot = new GameObject("slotTemplate", typeof(RectTransform));
            slot.transform.SetParent(animator.transform, false);
            animator.slotTemplate = slot.AddComponent<ItemSlot>();
            animator.itemCard.gameObject.AddComponent<InventoryItemReceivingAnimator>();
        }

        // The containers menu: its panels in a vertical scroll list (each panel's timer text in a timer box), an item scroll
        // in each side panel.
        static void BuildContainersMenu(GameObject menu)
        {
            var context = menu.GetComponent<UIContainersMenuContext>();
            var scroll = new GameObject("scroll", typeof(RectTransform)).AddComponent<UnityEngine.UI.ScrollRect>();
            scroll.transform.SetParent(menu.transform, false);
            scroll.transform.SetSiblingIndex(0);
            scroll.content = (RectTransform)new GameObject("content", typeof(RectTransform)).transform;
            scroll.content.SetParent(scroll.transform, false);
            scroll.content.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            Object.DestroyImmediate(context.panelTemplate.gameObject);
            var template = new GameObject("panelTemplate", typeof(RectTransform));
            template.transform.SetParent(scroll.content, false);
            context.panelTemplate = template.AddComponent<UIContainerShortPanel>();
            var timer = new GameObject("timer", typeof(RectTransform));
            timer.transform.SetParent(template.transform, false);
            context.panelTemplate.timerText.transform.SetParent(timer.transform, false);
            foreach (UIContainerAddPanel panel in new[] { context.descPanel, context.buyPanel })
            {
                var items = new GameObject("items", typeof(RectTransform));
                items.transform.SetParent(panel.transform, false);
                items.AddComponent<UnityEngine.UI.Extensions.UI_InfiniteScroll>();
            }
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
