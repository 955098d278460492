/*
 * Coroutine that captures the screen pixels under a UI element into a new texture and hands that
 * texture to a callback. It waits for the end of the frame so the rendered image is complete,
 * projects the element's four rect corners to screen space, takes their integer bounding box,
 * reads that region and, when a height is requested, shrinks the result if it is taller.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Linq;

namespace Utils.UI
{
	public static class GUIComponentScreenshotUtility
	{
		public static IEnumerator TakeComponentScreenshot( RectTransform component, Camera camera, Action<Texture2D> onComplete
			, int? desiredHeight = null
			   ) 
		{
			// ReadPixels copies from the current render target, so the capture waits until the
			// frame has finished rendering.
			yield return new WaitForEndOfFrame();

			var corners = GetCorners(component, camera);
			var screenBox = BoxCorners(corners);
			Texture2D screenshot = new Texture2D((int) screenBox.width, (int) screenBox.height, TextureFormat.RGB24, false);
			screenshot.ReadPixels(screenBox, 0, 0);
			screenshot.Apply();

			yield return null;
            // Only downscales; a capture shorter than desiredHeight is kept at its size.
            if (desiredHeight != null && screenBox.height > desiredHeight)
            {
                TextureHelper.ResizeByHeightAndApply(screenshot, (int) desiredHeight);
            }

            yield return null;
            onComplete(screenshot);
        }

		private static Vector3[] GetCorners( RectTransform transform, Camera camera )
		{
			Vector3[] corners = new Vector3[4];
			Vector2 min = transform.rect.min;
			Vector2 max = transform.rect.max;
			corners[0] = RectTransformUtility.WorldToScreenPoint(camera, transform.TransformPoint(min));
			corners[1] = RectTransformUtility.WorldToScreenPoint(camera, transform.TransformPoint(new Vector2(min.x, max.y)));
			corners[2] = RectTransformUtility.WorldToScreenPoint(camera, transform.TransformPoint(max));
			corners[3] = RectTransformUtility.WorldToScreenPoint(camera, transform.TransformPoint(new Vector2(max.x, min.y)));
			return corners;
		}

		private static Rect BoxCorners( Vector3[] corners )
		{
	        float left = 0f;
			float bottom = 0f;
			int width = 0;
			int height = 0;
		    // Floor the minimum and ceil the span so every partly covered pixel is included;
		    // corners with x from 10.4 to 210.6 give left 10 and width ceil(200.6) = 201.
		    left = Mathf.FloorToInt(corners.Select(v => v.x).Min());
		    bottom = Mathf.FloorToInt(corners.Select(v => v.y).Min());
		    width = Mathf.CeilToInt(corners.Select(v => v.x).Max() - left);
		    height = Mathf.CeilToInt(corners.Select(v => v.y).Max() - bottom);
		    return new Rect(left, bottom, width, height);
        }
	}
}
