/*
 * Wraps a TipTargetList so a tutorial overlay can move its targets under itself and later put them
 * back. Restore runs only once: it removes Toggle or Button listeners of a stored selectable,
 * restores the original parents and drops the list, so later calls do nothing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Tutors
{
	public class TutorialTargetView
	{
		TipTargetList m_targets;
		Selectable m_selectable;


		public TutorialTargetView(TipTargetList targets)
		{
			m_targets = targets;
		}

		public Transform transform { get { return m_targets.main; } }

		public void SetParent(Transform parent)
		{
			m_targets.SetParent(parent);
		}


		public void Restore()
		{
			if (m_targets != null)
			{
				if (m_selectable != null)
				{
				    if (m_selectable is Toggle)
				    {
				        (m_selectable as Toggle).onValueChanged.RemoveAllListeners();
				    }
					else if (m_selectable is Button)
                    {
                        (m_selectable as Button).onClick.RemoveAllListeners();
                    }
					m_selectable = null;
				}

				m_targets.RestoreOriginalParents();
				m_targets = null;
			}
		}

		public Button[] GetAllTargetButtons()
		{
			return transform.GetComponentsInChildren<Button>();
		}
	}
}
