/*
 * Lets a tutorial lift a UI object, and optionally an attached one, out of its place and later put
 * it back. The constructor snapshots each object's parent, sibling index, active flag and the
 * parent's layout group state, then activates them. SetParent moves both under a new parent as
 * last siblings. Restore returns them to the snapshot and destroys the target if it started with
 * no parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tutors
{
	public struct TargetState
	{
		public readonly Transform parent;
		public readonly int index;
		public readonly bool active;
		public readonly bool layoutGroupEnabled;

		public TargetState(Transform target)
		{
			layoutGroupEnabled = false;
			// A null transform gives a snapshot with no parent, index 0 and inactive.
			parent = target ? target.parent : null;
			active = target && target.gameObject.activeSelf;
			index  = target ? target.GetSiblingIndex() : 0;
			if(target != null && target.parent != null)
			{
				var layoutGroup = target.parent.GetComponent<LayoutGroup>();
				layoutGroupEnabled = layoutGroup != null && layoutGroup.enabled;
			}
		}
	}

	public struct TargetViewState
	{
		public Transform target;
		public Transform attached;
		TargetState targetOriginal;
		readonly TargetState attachedOriginal;

		public TargetViewState(GameObject target, Transform attached = null) : this(target.transform, attached) { }

		public TargetViewState(Transform target, Transform attached = null)
		{
			this.target = target;
			targetOriginal = new TargetState(target);
			target.gameObject.SetActive(true);

			this.attached = attached;
			attachedOriginal = new TargetState(attached);
			if(attached != null)
			{
				attached.gameObject.SetActive(true);
			}
		}

		public Transform main => attached ?? target;

		public void SetParent(Transform parent)
		{
			bool hadParent = target.parent != null;
			bool hadAttached = attached != null && attached.parent != null;
			// Turns off the layout group on the attached object's old parent so it does not
			// rearrange the remaining children; Restore sets it back to its recorded state.
			if(hadAttached)
			{
				LayoutGroup attachedLg = attached.parent.GetComponent<LayoutGroup>();
				if(attachedLg != null)
				{
					attachedLg.enabled = false;
				}
			}
			// The target must carry a RectTransform. Its local values are saved because SetParent
			// keeps the world position and rewrites them.
			RectTransform targetRt = target.GetComponent<RectTransform>();
			Vector3 localScale = targetRt.localScale;
			Quaternion localRotation = targetRt.localRotation;
			Vector2 anchorMin = targetRt.anchorMin;
			Vector2 anchorMax = targetRt.anchorMax;
			Vector2 offsetMin = targetRt.offsetMin;
			Vector2 offsetMax = targetRt.offsetMax;
			SetParent(target, parent);
			SetParent(attached, parent);
			// A target with no previous parent gets its saved local layout back. When an attached
			// object exists, CopyRectTransformFrom is called with the target and the attached
			// object instead.
			if(!hadParent)
			{
				if(attached != null)
				{
					global::Utils.Math.LinearTransformUtils.CopyRectTransformFrom(targetRt, attached, true);
				}
				else
				{
					targetRt.localRotation = localRotation;
					targetRt.localScale = localScale;
					targetRt.anchorMin = anchorMin;
					targetRt.anchorMax = anchorMax;
					targetRt.offsetMin = offsetMin;
					targetRt.offsetMax = offsetMax;
				}
			}
		}

		public void Restore()
		{
			Restore(target, targetOriginal);
			Restore(attached, attachedOriginal);
			if(targetOriginal.parent == null)
			{
				UnityEngine.Object.Destroy(target.gameObject);
			}
		}

		static void Restore(Transform t, TargetState original)
		{
			if(t != null)
			{
				t.SetParent(original.parent);
				t.SetSiblingIndex(original.index);
				t.gameObject.SetActive(original.active);
				var layoutGroup = original.parent != null ? original.parent.GetComponent<LayoutGroup>() : null;
				if(layoutGroup != null)
				{
					layoutGroup.enabled = original.layoutGroupEnabled;
				}
			}
		}

		static void SetParent(Transform t, Transform parent)
		{
			if(t != null)
			{
				t.SetParent(parent);
				t.SetAsLastSibling();
			}
		}
	}
}
