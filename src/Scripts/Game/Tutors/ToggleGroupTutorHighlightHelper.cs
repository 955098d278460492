/*
 * Puts a toggle strip into tutorial mode and back. PrepareGroup lets every toggle be off and stops
 * horizontal scrolling, HideGroupItem dims and disables one item, and Cleanup undoes both for the
 * group and all of its items.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tutors {
    public static class ToggleGroupTutorHighlightHelper {
        private static void SetGroupActive(Transform toggleGroup, bool active) {
            var allowSwitchOffGroup = toggleGroup.GetComponentInChildren<ToggleGroup>();
            allowSwitchOffGroup.allowSwitchOff = !active;

            var scrollRect = toggleGroup.GetComponentInChildren<ScrollRect>();
            scrollRect.horizontal = active;
        }

        public static void Cleanup(Transform toggleGroup, Transform content) {
            SetGroupActive(toggleGroup, true);
            
            // Every direct child of content must have a Toggle or this loop throws, while a
            // missing CanvasGroup is skipped.
            for (int i = 0; i < content.childCount; i++) {
                var child = content.GetChild(i);
           
                var canvasGroup = child.GetComponent<CanvasGroup>();
                if (canvasGroup != null) canvasGroup.alpha = 1;

                var toggle = child.GetComponent<Toggle>();
                toggle.interactable = true;
            }
        }

        public static void PrepareGroup(Transform toggleGroup) {
            SetGroupActive(toggleGroup, false);
        }

        public static void HideGroupItem(Transform item) {
            var canvasGroup = item.GetOrAddComponent<CanvasGroup>();
            canvasGroup.alpha = 0.3f;

            var toggle = item.GetComponent<Toggle>();
            toggle.interactable = false;
            // Call PrepareGroup first so the group allows every toggle to be off.
            toggle.isOn = false;
        }
    }
}
