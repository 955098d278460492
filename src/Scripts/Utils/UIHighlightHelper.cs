/*
 * Names the tutorial highlights for individual screen buttons. Most methods pass a context type, a
 * pointer prefab name and the name of a child under that context to HighlightButton, which builds
 * the target list and shows a Custom-shaped highlight. The list-based methods instead highlight
 * the first item of a scroll content.
 */
using Tutors;
using Tutors.Utils;
using UI;
using UI.Garage;
using UnityEngine;


public static class UIHighlightHelper {
	/// <summary>
	/// There is no null check, so owner.Get&lt;T&gt;() must return a context that contains a child
	/// named buttonName, or the lookup throws.
	/// </summary>
	private static void HighlightButton<T>(ContextOwner owner, string prefabName, string buttonName) where T : BaseContext {
		TipTargetList targetList = TutorHighlightUtils.GetSingleTipTargetList<T>(prefabName, owner, buttonName);
		TutorHighlightUtils.Highlight(owner, targetList, TutorHighlightShape.Custom);
	}

	public static void Back(ContextOwner owner) {
		// The prefab name picks the pointer, and buttonName picks the child under
		// UITopGarageRowContext.
		HighlightButton<UITopGarageRowContext>(owner, "Point_Button_Top_L", "Back Button Main");
	}

	public static void UpgradeSkipWithGoldButton(ContextOwner owner) {
		HighlightButton<UIUpgradeSkipModal>(owner, "Rect_Button_Top_L", "SkipWithGold");
	}

	public static void FirstUpgrade(ContextOwner owner) {
		// Unlike the HighlightButton callers, this returns quietly when the panel is missing. It
		// targets the UpgradeStatePanel child of the first card.
		var panel = owner.Get<UICarUpgradeDetailsPanel>();
		if (panel != null) {
			// The cards content must have at least one child, or GetChild(0) throws.
			var child = panel.сardsScrollViewContent.GetChild(0);
			TipTargetList targetList = TutorHighlightUtils.GetSingleTipTargetList("Rect_Button_Bottom_L", child, "UpgradeStatePanel");
			TutorHighlightUtils.Highlight(owner, targetList, TutorHighlightShape.Custom);	
		}
	}

	public static void VIP(ContextOwner owner) {
		HighlightButton<UITopGarageRowContext>(owner, "Point_Button_Top_R", "VIP Button");
	}
	
	public static void HighlightRaceButton<T>(ContextOwner owner) where T : BaseContext {
		// Generic, so the same race-button prefab and child name work under any context type that
		// contains them.
		HighlightButton<T>(owner, "Map_RaceButton", "RaceButtonParent");
	}

	public static void Shop(ContextOwner owner) {
		HighlightButton<UITopGarageRowContext>(owner, "Point_Button_Top_R", "PlusHitbox");
	}

	public static void Campaign(ContextOwner owner) {
		HighlightButton<UIMapContext>(owner, "Rect_Button_Top_R", "Campaign");
	}

	public static void XRace(ContextOwner owner) {
		HighlightButton<UIMapContext>(owner, "Rect_Button_Bottom_L", "XRace");
	}

	public static void RandomRace(ContextOwner owner) {
		HighlightButton<UIMapContext>(owner, "Rect_Button_Bottom_R", "RandomRace");
	}

	public static void MonoRace(ContextOwner owner) {
		// MonoRace and XRace share the same prefab and differ only in the child name.
		HighlightButton<UIMapContext>(owner, "Rect_Button_Bottom_L", "MonoRace");
	}

	public static void Garage(ContextOwner owner) {
		HighlightButton<UIMapContext>(owner, "Rect_Button_Top_L", "Garage");
	}

	public static void CarDelivery(ContextOwner owner) {
		HighlightButton<UIBottomGarageRowContext>(owner, "Rect_Button_Bottom_L", "btnDelivery");
	}

	public static void CarDeliveryConfirmation(ContextOwner owner) {
		HighlightButton<UIDeliveryPanelContext>(owner, "Rect_Button_Top_L", "btnDeliveryParent");
	}

	public static void CarTiles(ContextOwner owner) {
		HighlightButton<UIBottomGarageRowContext>(owner, "Rect_Button_Bottom_L", "btnCarTiles");
	}

	public static void Upgrades(ContextOwner owner) {
		HighlightButton<UIBottomGarageRowContext>(owner, "Rect_Button_Bottom_L", "btnUpgrades");
	}

	public static void Inventory(ContextOwner owner) {
		HighlightButton<UIBottomGarageRowContext>(owner, "Rect_Button_Bottom_R", "btnInventory");
	}

	/// <summary>
	/// Index 0 targets the first car, and disableLayout is passed through to HighlightListItem,
	/// which switches off the list's layout until the fade closes.
	/// </summary>
	public static void HighlightRaceCarSelectionFirstItem(ContextOwner owner, bool disableLayout = false) {
		UIRaceCarSelectionPanelContext raceCarSelectionPanelContext = owner.Get<UIRaceCarSelectionPanelContext>();
		if (raceCarSelectionPanelContext != null) {
			TutorHighlightUtils.HighlightListItem(owner, raceCarSelectionPanelContext.scrollViewContents, 0, disableLayout);
		}
	}
	
	public static void RaceChainFirstItem(ContextOwner owner, bool disableLayout = false) {
		UIRaceChainContext raceChainContext = owner.Get<UIRaceChainContext>();
		if (raceChainContext != null) {
			TutorHighlightUtils.HighlightListItem(owner, raceChainContext.scrollViewContent, 0, disableLayout);
		}
	}
}
