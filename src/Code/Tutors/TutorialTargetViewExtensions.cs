/*
 * Makes a tutorial target run an action once, on the player's next interaction. A Toggle on the
 * target takes priority; otherwise a Button is used, and one is added temporarily if absent. Each
 * listener removes itself before calling the action, and a temporary Button is destroyed after its
 * click.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Tutors
{
	public static class TutorialTargetViewExtensions
	{
		public static void AddTemporaryButton(this TutorialTargetView view, UnityAction action)
		{
			Transform target = view.transform;
			if (target == null)
			{
				return;
			}

			var toggle = target.GetComponent<Toggle>();
			if (toggle != null)
			{
				// The variable is declared before it is assigned so the lambda can refer to itself
				// to unsubscribe.
				UnityAction<bool> onToggle = null;
				onToggle = isOn =>
				{
					toggle.onValueChanged.RemoveListener(onToggle);
					action();
				};
				toggle.onValueChanged.AddListener(onToggle);
				return;
			}

			var button = target.GetComponent<Button>();
			bool isTemporary = button == null;
			if (isTemporary)
			{
				button = target.gameObject.AddComponent<Button>();
				button.targetGraphic = target.GetComponent<Graphic>();
			}

			UnityAction onClick = null;
			onClick = () =>
			{
				button.onClick.RemoveListener(onClick);
				if (isTemporary)
				{
					Object.Destroy(button);
				}
				action();
			};
			button.onClick.AddListener(onClick);
		}
	}
}
