using System.Collections.Generic;
using System.Linq;
using DI;
using UI.Context;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The screen stack's rules (ContextOwner) with the game's own screens, on a bare engine: each screen comes from its
    // blank prefab under Prefabs/UI/ the first time it is pushed. The back key goes through NavigationHistoryManager.
    public class ScreenStackTest : EngineTest
    {
        private readonly ContextOwner m_owner;

        public ScreenStackTest()
        {
            m_owner = new GameObject("UI", typeof(RectTransform)).AddComponent<ContextOwner>();
        }

        // The shown screens, bottom to top as they are drawn.
        private string[] Shown()
        {
            var shown = new List<string>();
            // Sibling order under the canvas is draw order, with later children drawn on top.
            foreach (Transform child in m_owner.canvas.transform)
            {
                var context = child.GetComponent<BaseContext>();
                // Both checks must hold, so a screen whose object is switched off is not counted
                // even with an active context.
                if (context != null && context.isActive && child.gameObject.activeSelf)
                    shown.Add(child.name);
            }
            return shown.ToArray();
        }

        // Screens pushed in the frame that the stack is cleared are the base: back does not close them.
        private void PushBase()
        {
            m_owner.ClearAll();
            // Cleared and pushed in the same frame, so this screen is the base.
            m_owner.Push<UIMapBackground>();
        }

        [Fact]
        public void ScreensAreDrawnByPreferredOrderAndClosedInPushOrder()
        {
            m_owner.Push<UIMapBackground>();
            m_owner.Push<UIContainerOpeningContext>();
            m_owner.Push<UIModalWindowContext>();
            m_owner.Push<UIGradientPanelContext>();

            // always-on-top above the modal window, the modal window above the default screens, even those pushed after it
            Assert.Equal(new[] { "UIMapBackground", "UIGradientPanelContext", "UIModalWindowContext", "UIContainerOpeningContext" }, Shown());
            Assert.IsType<UIGradientPanelContext>(m_owner.GetTopContextItem());

            m_owner.Pop();
            Assert.Equal(new[] { "UIMapBackground", "UIModalWindowContext", "UIContainerOpeningContext" }, Shown());
            Assert.Null(m_owner.Get<UIGradientPanelContext>());
            m_owner.Pop();
            m_owner.Pop();
            Assert.Equal(new[] { "UIMapBackground" }, Shown());
            Assert.IsType<UIMapBackground>(m_owner.GetTopContextItem());
        }

        [Fact]
        public void BlockingScreenRefusesTheBackKey()
        {
            PushBase();
            // The frame ends the base frame, so the screens pushed after it can be closed by back.
            Engine.Frame();
            m_owner.Push<UIGradientPanelContext>();
            var navigation = new GameObject("Navigation").AddComponent<NavigationHistoryManager>();
            // Ties the back handling to this owner through the world map state.
            navigation.StateLoadedWithContext(new GameObject("WorldMap").AddComponent<WorldMapState>(), m_owner);

            // a modal window that only its buttons may close
            var modal = m_owner.Push<UIModalWindowContext>().SetCancelableByButtonOnly(true);
            // Neither the back key nor the navigation's GoBack closes it while it is cancelable by
            // button only.
            Back();
            Back(fromButton: true);
            Assert.True(modal.isActive);
            Assert.Same(modal, m_owner.GetTopContextItem());

            // the screen lock refuses the back key but not the top row's back button
            modal.SetCancelableByButtonOnly(false);
            Back();
            Assert.False(modal.isActive);
            var screenLock = m_owner.Push<UIScreenLock>();
            Back();
            Assert.True(screenLock.isActive);
            Back(fromButton: true);
            Assert.False(screenLock.isActive);

            // then the screen under it closes; the base stays
            Back();
            Assert.Equal(new[] { "UIMapBackground" }, Shown());
            // Nothing above the base is left to close.
            Assert.False(m_owner.CanGoBack());
            Back();
            Assert.Equal(new[] { "UIMapBackground" }, Shown());
        }

        private static void Back(bool fromButton = false)
        {
            if (fromButton)
                DependencyInjector.Resolve<NavigationHistoryManager>().GoBack();
            else
                Engine.PressKey("escape");
            // The key press and the back it causes are handled within this frame.
            Engine.Frame();
        }

        [Fact]
        public void SubstitutedScreenReturnsToItsPlaceWhenItsSubstituteCloses()
        {
            m_owner.Push<UIMapBackground>();
            m_owner.Push<UIGradientPanelContext>();
            m_owner.Push<UICampaignMapContext>();

            // The gradient panel leaves the stack while the paint panel is open and comes back at
            // its old place, under the campaign map.
            var paint = m_owner.SubstitutePush<UIGradientPanelContext, UICarPaintPanelContext>();
            Assert.Equal(new[] { "UIMapBackground", "UICampaignMapContext", "UICarPaintPanelContext" }, Shown());
            Assert.Null(m_owner.Get<UIGradientPanelContext>());
            Assert.Same(paint, m_owner.GetTopContextItem());

            m_owner.Pop();
            Assert.Equal(new[] { "UIMapBackground", "UIGradientPanelContext", "UICampaignMapContext" }, Shown());
            Assert.IsType<UICampaignMapContext>(m_owner.GetTopContextItem());
            m_owner.Pop();
            Assert.IsType<UIGradientPanelContext>(m_owner.GetTopContextItem());

            // the top one
            m_owner.SubstituteTopAndPush<UICarTunningPanelContext>();
            Assert.Equal(new[] { "UIMapBackground", "UICarTunningPanelContext" }, Shown());
            m_owner.Pop();
            Assert.Equal(new[] { "UIMapBackground", "UIGradientPanelContext" }, Shown());

            // several at once, as the garage does for its upgrade list; a type not in the stack is passed over
            m_owner.Push<UICampaignMapContext>();
            // UIShopContext is not in the stack and is skipped. The gradient panel is not listed,
            // so it is the only screen left shown under the paint panel.
            m_owner.SubstituteMultipleAndPush<UICarPaintPanelContext>(typeof(UICampaignMapContext), typeof(UIMapBackground), typeof(UIShopContext));
            Assert.Equal(new[] { "UIGradientPanelContext", "UICarPaintPanelContext" }, Shown());
            m_owner.Pop();
            Assert.Equal(new[] { "UIMapBackground", "UIGradientPanelContext", "UICampaignMapContext" }, Shown());
            Assert.IsType<UICampaignMapContext>(m_owner.GetTopContextItem());
        }

        [Fact]
        public void HiddenStackShowsAgainWhenTheScreenOverItCloses()
        {
            m_owner.Push<UIMapBackground>();
            m_owner.Push<UIGradientPanelContext>();

            m_owner.HideStackAndPush<UICampaignMapContext>();
            Assert.Equal(new[] { "UICampaignMapContext" }, Shown());
            // Each hiding push remembers only what it hid, so the second one hides the campaign
            // map alone.
            m_owner.HideStackAndPush<UICarPaintPanelContext>();
            Assert.Equal(new[] { "UICarPaintPanelContext" }, Shown());

            // each close shows again only what that push hid
            m_owner.Pop();
            Assert.Equal(new[] { "UICampaignMapContext" }, Shown());
            m_owner.Pop();
            Assert.Equal(new[] { "UIMapBackground", "UIGradientPanelContext" }, Shown());
            Assert.IsType<UIGradientPanelContext>(m_owner.GetTopContextItem());
        }
    }
}
