/*
 * Sets the UI event system's drag threshold in pixels in proportion to screen DPI, so that
 * starting a drag needs about the same physical distance on any screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DPIDragThresholdFixer : MonoBehaviour {
	private const float MIN_PIXEL_DRAG_THRESOLD = 2f;
	private const float DEFAULT_PIXEL_DRAG_THRESOLD = 5f;
	private const float DEFAULT_DPI = 90f;

	public float fixerValueMultiplier = 1f;
	public float defaultDeviceDPI = 130;


	// Use this for initialization
	void Start () 
	{
		// Example: 180 dpi gives 180 / 90 * 5 = 10 pixels. The result is at least 2 and is rounded
		// up.
		EventSystem.current.pixelDragThreshold = Mathf.CeilToInt(Mathf.Max(MIN_PIXEL_DRAG_THRESOLD, fixerValueMultiplier * GetOptimalPixelDragThreshold()));
	}

	private float GetOptimalPixelDragThreshold()
	{
		float currentDPI = Screen.dpi;
		// Screen.dpi is 0 when unknown, and the defaultDeviceDPI field is used instead.
		if(currentDPI > 0)
			return currentDPI / DEFAULT_DPI * DEFAULT_PIXEL_DRAG_THRESOLD;

		return defaultDeviceDPI / DEFAULT_DPI * DEFAULT_PIXEL_DRAG_THRESOLD;
	}
}
