using UnityEngine;

namespace Utils.UI
{
	public static class ScrollingUtils {
        public static float NthItemVScrollFactor(int n, int numItems, float itemHeight, float viewportHeight)
        {
            if (numItems <= 0)
                return 0f;

            // Half the viewport measured in items. Example: viewport 500 with item height 100
            // gives 2.5.
            float minNegativeScrollOffsetItems = viewportHeight / (2 * itemHeight);    // How far beyond edges of canvas is a "viewport-middled" item?

            return 1f - Mathf.Clamp01(Math.LinearTransformUtils.ToScaledNegSpace(n, numItems, minNegativeScrollOffsetItems));   // Up is in negative space, hence 1 -
        }
	}
}
