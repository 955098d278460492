using UnityEngine;

namespace Utils.Math
{
	public static class LinearTransformUtils
	{
		// n-th of count items centered in a viewport that shows 2*min items: <0 before the start, >1 past the end
		public static float ToScaledNegSpace(int n, int count, float min)
		{
			float range = count - 2f * min;
			if (range <= 0f)
				return 0f;
			return (n + 0.5f - min) / range;
		}

		public static void PerpVectorXZ(Vector3 a, Vector3 b, float halfThickness, ref Vector3 perp)
		{
			float dx = b.x - a.x;
			float dz = b.z - a.z;
			float length = Mathf.Sqrt(dx * dx + dz * dz);
			if (length < 1e-6f)
			{
				perp = Vector3.zero;
				return;
			}
			float k = halfThickness / length;
			perp.x = -dz * k;
			perp.y = 0f;
			perp.z = dx * k;
		}

		public static void CopyFrom(this Transform dst, Transform src)
		{
			dst.position = src.position;
			dst.rotation = src.rotation;
		}

		public static void CopyFrom(this Transform dst, GameObject src)
		{
			dst.CopyFrom(src.transform);
		}

		public static void CopyRectTransformFrom(this Transform dst, Transform src, bool withRotationAndScale = false)
		{
			RectTransform dstRt = dst as RectTransform;
			RectTransform srcRt = src as RectTransform;
			if (dstRt == null || srcRt == null)
			{
				dst.CopyFrom(src);
				if (withRotationAndScale)
					dst.localScale = src.localScale;
				return;
			}

			if (withRotationAndScale)
			{
				dstRt.localRotation = srcRt.localRotation;
				dstRt.localScale = srcRt.localScale;
			}

			if (dstRt.parent == srcRt.parent)
			{
				dstRt.anchorMin = srcRt.anchorMin;
				dstRt.anchorMax = srcRt.anchorMax;
				dstRt.pivot = srcRt.pivot;
				dstRt.sizeDelta = srcRt.sizeDelta;
				dstRt.anchoredPosition3D = srcRt.anchoredPosition3D;
			}
			else
			{
				dstRt.pivot = srcRt.pivot;
				Vector2 size = WorldSizeIn(srcRt, dstRt.parent);
				dstRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
				dstRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
				dstRt.position = srcRt.position;
			}
		}

		public static void ResetRectTransform(this Transform transform)
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
			RectTransform rt = transform as RectTransform;
			if (rt != null)
			{
				rt.anchorMin = Vector2.zero;
				rt.anchorMax = Vector2.one;
				rt.pivot = new Vector2(0.5f, 0.5f);
				rt.offsetMin = Vector2.zero;
				rt.offsetMax = Vector2.zero;
			}
		}

		// the rect gets the size of target's rect plus the offsets (in its own parent's units)
		public static void ScaleRectBy(this Transform transform, Transform target, float offsetX, float offsetY)
		{
			RectTransform rt = transform as RectTransform;
			RectTransform targetRt = target as RectTransform;
			if (rt == null || targetRt == null)
				return;

			Vector2 size = WorldSizeIn(targetRt, rt.parent);
			Vector3 scale = rt.localScale;
			float sx = Mathf.Approximately(scale.x, 0f) ? 1f : Mathf.Abs(scale.x);
			float sy = Mathf.Approximately(scale.y, 0f) ? 1f : Mathf.Abs(scale.y);
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x / sx + offsetX);
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y / sy + offsetY);
		}

		public static Vector2 LocalToLocalPoint(this RectTransform from, RectTransform to, Vector2 point)
		{
			Vector3 world = from.TransformPoint(point);
			return to.InverseTransformPoint(world);
		}

		private static Vector2 WorldSizeIn(RectTransform rt, Transform space)
		{
			Vector2 size = rt.rect.size;
			Vector3 lossy = rt.lossyScale;
			size = new Vector2(size.x * Mathf.Abs(lossy.x), size.y * Mathf.Abs(lossy.y));
			if (space != null)
			{
				Vector3 spaceScale = space.lossyScale;
				if (!Mathf.Approximately(spaceScale.x, 0f))
					size.x /= Mathf.Abs(spaceScale.x);
				if (!Mathf.Approximately(spaceScale.y, 0f))
					size.y /= Mathf.Abs(spaceScale.y);
			}
			return size;
		}
	}
}
