using System.Collections.Generic;
using UnityEngine;

namespace Tutors
{
	/// <summary> Used to temporarily change parenting of a list multiple targets </summary>
	public class TipTargetList 
	{
		/// <summary>
		/// Entry 0 is always the main target, set by every constructor. main reads it, so it throws
		/// once the list has been cleared.
		/// </summary>
		readonly List<TargetViewState> m_targets;


		public TipTargetList(GameObject main)
			: this(main.transform)
		{ }

		public TipTargetList(Transform main)
			: this(new TargetViewState(main)) { }

		public TipTargetList(TargetViewState viewState)
		{
			m_targets = new List<TargetViewState>() { viewState };
		}

		public Transform main { get { return m_targets[0].main; } }

		public void Add(GameObject target, Transform targetView = null)
		{
			Add(target.transform, targetView);
		}


		public void Add(Transform target, Transform targetView = null)
		{
			m_targets.Add(new TargetViewState(target, targetView));
		}


		public void SetParent(Transform parent)
		{
			foreach (var target in m_targets)
			{
				target.SetParent(parent);
			}
		}


		/// <summary>
		/// This is single use. Targets are restored in the order they were added, then the list is
		/// emptied, so a second call does nothing.
		/// </summary>
		public void RestoreOriginalParents()
		{
			foreach (var target in m_targets)
			{
				target.Restore();
			}

			//We save the parents only once because we destroy the components afterwards
			m_targets.Clear();
		}
	}
}
