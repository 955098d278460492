/*
 * A modal tutorial overlay that fades in, pulls target transforms under itself, draws a highlight
 * around the main one and waits for the player to press it. The static Highlight and Tip helpers
 * push this context onto a ContextOwner and start SetTargetCoroutine, which reparents the targets,
 * highlights them and then rewires their buttons so that a click closes the overlay before the
 * button's own persistent handlers run. The tap and fader close paths restore the parents, hand
 * the buttons back, remove the context, fire OnCloseEvent and then clear it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PelvaLix.InputControl;
using DG.Tweening;
using TMPro;
using UI.Context;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.UI;

namespace Tutors
{
	public class UITutorFadeContext : BaseContext
	{
		[Header("Tip Boxes")]
		public Transform tipBox_Top;
		public Transform tipBox_Center;
		public Transform tipBox_Custom1;
		[Header("Highlights")]
		public Image highlightBox;
		public Image highlightCircle;
		[Header("Input tutors")]
		public UI.SmallComponents.InputTutorialScreens inputTutorScreens;
		[Header("Misc")]
		public GameObject tapZone;

		TutorialTargetView m_target;
		SimpleTouchJoystick m_touchJoystick;
		TutorialComponentHighlighter m_highlighter;

		[Header("Fade")]
		public float fadeInDuration = 0.6f;
		public float fadeOutDuration = 0.05f;
		public Ease fadeInEase = Ease.OutExpo;
		/// <summary>
		/// Maps each rewired button to its original persistent click handlers, so they can be put
		/// back by RestoreButtonClickEvent or run once the overlay has closed.
		/// </summary>
		Dictionary<Button, PersistentMethodList> m_storedMethods = new Dictionary<Button, PersistentMethodList>();

		public event System.Action OnCloseEvent;

		public override ContextPreferredOrder preferredDisplayOrder { get { return ContextPreferredOrder.ModalWindow; } }

		CanvasGroup AsCanvasGroup()
		{
			return GetComponent<CanvasGroup>();
		}

		/// <summary>
		/// Only a physical back key is blocked; other back requests pass through.
		/// </summary>
		public override bool IsBlockingGoingBack(bool isPhysicalKey)
		{
			return isPhysicalKey;
		}

		public void ResetCloseEvent()
		{
			OnCloseEvent = null;
		}

		void Awake()
		{
			m_highlighter = new TutorialComponentHighlighter(highlightBox, highlightCircle);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			m_touchJoystick = null;
			tipBox_Top.gameObject.SetActive(false);
			tipBox_Center.gameObject.SetActive(false);
			tipBox_Custom1.gameObject.SetActive(false);
			tapZone.SetActive(false);

			inputTutorScreens.Init(this);

			m_highlighter.HideAll();

			if (!TutorialHelper.IsSkipAnimations())
			{
				// Alpha starts at 0 and tweens to 1; SetUpdate(true) makes the tween ignore
				// Time.timeScale, so it still plays while the game is paused.
				AsCanvasGroup().alpha = 0;
				AsCanvasGroup().DOFade(1, fadeInDuration).SetEase(fadeInEase).SetUpdate(true);
			}
		}

		public override void OnDeactivate()
		{
			m_touchJoystick = null;
			// In Parenting mode the highlight images sit under the target, so they are moved back
			// under this context before it is deactivated.
			m_highlighter.Restore(transform);
			base.OnDeactivate();
		}

		void ShowTip(string tip, TutorTipPreset preset)
		{
			TextMeshProUGUI message = null;

			// Bottom uses tipBox_Center. Any other preset value leaves message null, so no text is
			// set.
			if (preset == TutorTipPreset.Bottom)
				message = ChoosePreset(tipBox_Center);
			else if (preset == TutorTipPreset.Top)
				message = ChoosePreset(tipBox_Top);
			else if (preset == TutorTipPreset.Custom1)
				message = ChoosePreset(tipBox_Custom1);

			if (message != null)
				message.text = tip;
		}

		static TextMeshProUGUI ChoosePreset(Transform preset)
		{
			preset.gameObject.SetActive(true);
			return preset.GetComponentInChildren<TextMeshProUGUI>();
		}

		void SetTarget(TipTargetList targets, TutorHighlightShape highlightType, TutorHighlightMethod method, bool handleInput = true)
		{
			// The setup runs as a coroutine, so in Tip the ShowTip call runs before the targets
			// have been reparented.
			StartCoroutine(SetTargetCoroutine(targets, highlightType, method, handleInput));
		}

		/// <summary>
		/// Acts only once a target has been set, and neither hands back stored buttons nor fires
		/// OnCloseEvent.
		/// </summary>
		public void ForceClose()
		{
			if (m_target != null)
			{
				m_target.Restore();
				owner.UnsafeRemove<UITutorFadeContext>();
			}
		}

		public void ShowTapZone()
		{
			tapZone.SetActive(true);
		}

		IEnumerator SetTargetCoroutine(TipTargetList targets, TutorHighlightShape highlightType, TutorHighlightMethod method, bool handleInput)
		{
			// Reparenting happens at the end of the current frame; highlighting follows one frame
			// later and button rewiring one frame after that.
			yield return new WaitForEndOfFrame();

			m_target = new TutorialTargetView(targets);
			m_target.SetParent(transform);

			yield return null;
			m_highlighter.Highlight(m_target.transform, highlightType, method);

			// With handleInput false the buttons are left as they are, and only OnCloseFader or
			// ForceClose end the overlay.
			if (!handleInput)
				yield break;

			yield return null;
			// Hands back buttons from an earlier target before AddTargetButtons replaces the
			// dictionary.
			RemoveTargetButtons();
			int intractableButtons = AddTargetButtons(m_target.GetAllTargetButtons());
			m_touchJoystick = m_target.transform.GetComponent<SimpleTouchJoystick>();

			//Did we get a component the user can interact with?
			var hasControl = intractableButtons > 0 || m_touchJoystick != null;

			//If the tutorial has no other way of closing, we add a temporary button to the host component itself
			if (!hasControl)
			{
				// Nothing on the target can be pressed, so the target itself is given a click that
				// closes the overlay.
				m_target.AddTemporaryButton(() => CloseFaderOnHighlightedComponentTap());
			}
		}

		void RemoveTargetButtons()
		{
			foreach (KeyValuePair<Button, PersistentMethodList> el in m_storedMethods)
				RestoreButtonClickEvent(el.Key, el.Value);
		}

		/// <summary>
		/// Counts only buttons with at least one persistent onClick handler; for three child
		/// buttons where one has an inspector-assigned handler the result is 1. Each counted
		/// button's handlers are saved and its onClick replaced with a single listener that closes
		/// the overlay. EventTrigger components are destroyed on every found button.
		/// </summary>
		int AddTargetButtons(Button[] targetButtons)
		{
			if (targetButtons == null)
				return 0;

			int ret = 0;
			m_storedMethods = new Dictionary<Button, PersistentMethodList>();
			foreach (Button button in targetButtons)
			{
				EventTrigger eventTriggerComponent = button.GetComponent<EventTrigger>();
				if (eventTriggerComponent != null)
					Destroy(eventTriggerComponent);

				if (button.onClick.GetPersistentEventCount() > 0)
				{
					++ret;
					Button localButton = button;
					m_storedMethods[localButton] = new PersistentMethodList(localButton.onClick);
					localButton.onClick = new Button.ButtonClickedEvent();
					localButton.onClick.AddListener(() => CloseFaderOnHighlightedComponentTap(localButton));
				}
			}

			return ret;
		}

		void Update()
		{
			if (m_touchJoystick != null && m_touchJoystick.isPressed)
			{
				CloseFaderOnHighlightedComponentTap();
			}
		}

		/// <summary>
		/// button is the rewired button that was pressed, or null when the joystick or the
		/// temporary button closed the overlay.
		/// </summary>
		void CloseFaderOnHighlightedComponentTap(Button button = null)
		{
			if (!TutorialHelper.IsSkipAnimations())
			{
				AsCanvasGroup().DOFade(0, fadeOutDuration)
					.SetUpdate(true)
					.OnComplete(() => CloseFaderOnHighlightedComponentTapComplete(button));
			}
			else
			{
				CloseFaderOnHighlightedComponentTapComplete(button);
			}
		}



		void CloseFaderOnHighlightedComponentTapComplete(Button button = null)
		{
			if (m_target != null)
			{
				m_target.Restore();
				m_target = null;
				owner.UnsafeRemove<UITutorFadeContext>();
			}

			if (button != null)
			{
				if (m_storedMethods.ContainsKey(button))
				{
					// The pressed button's saved handlers are fetched before RemoveTargetButtons
					// puts every original event back; they are then run once, so the click still
					// reaches its handlers after the overlay is gone.
					PersistentMethodList list = m_storedMethods[button];
					RemoveTargetButtons();
					list.InvokeAll();
				}
				m_storedMethods = new Dictionary<Button, PersistentMethodList>();
			}

			OnCloseEvent.Call();
			// Cleared after firing so a callback set for one tip runs only once.
			OnCloseEvent = null;
		}

		public void OnCloseFader()
		{
			if (!TutorialHelper.IsSkipAnimations())
			{
				AsCanvasGroup()
					.DOFade(0, fadeOutDuration)
					.SetUpdate(true)
					.OnComplete(OnCloseFaderComplete);
			}
			else
			{
				OnCloseFaderComplete();
			}
		}

		void OnCloseFaderComplete()
		{
			if (m_target != null)
			{
				m_target.Restore();
				m_target = null;
			}
			// Unlike the tap path, this removes the context even when no target was ever set.
			RemoveTargetButtons();
			m_storedMethods = new Dictionary<Button, PersistentMethodList>();
			owner.UnsafeRemove<UITutorFadeContext>();
			OnCloseEvent.Call();
			OnCloseEvent = null;
		}

		public static void Highlight(ContextOwner owner, Transform target, TutorHighlightShape type,
		                             TutorHighlightMethod? method = null, bool handleInput = true)
		{
			var list = new TipTargetList(target);
			Highlight(owner, list, type, method, handleInput);
		}

		public static void Highlight(ContextOwner owner, TipTargetList targets, TutorHighlightShape type,
		                             TutorHighlightMethod? method = null, bool handleInput = true)
		{
			UITutorFadeContext context = owner.Push<UITutorFadeContext>();
			// Highlight defaults to the Move method, while Tip always uses Parenting.
			context.SetTarget(targets, type, method ?? TutorHighlightMethod.Move, handleInput);
		}

		public static void Tip(ContextOwner owner, TipTargetList targets, string tip, Action onClose, TutorHighlightShape type,
		                       TutorTipPreset preset)
		{
			UITutorFadeContext context = owner.Push<UITutorFadeContext>();
			context.OnCloseEvent = onClose;
			context.SetTarget(targets, type, TutorHighlightMethod.Parenting);
			context.ShowTip(tip, preset);
		}

		public static void Tip(ContextOwner owner, Transform target, string tip, Action onClose, TutorHighlightShape type,
		                       TutorTipPreset preset)
		{
			var list = new TipTargetList(target);
			Tip(owner, list, tip, onClose, type, preset);
		}

		static void RestoreButtonClickEvent(Button button, PersistentMethodList methodList)
		{
			// A destroyed Unity object also compares equal to null here, so buttons destroyed in
			// the meantime are skipped.
			if (button != null && methodList != null)
			{
				button.onClick.RemoveAllListeners();
				button.onClick = methodList.RestoreButtonClickEvent();
			}
		}
	}
}
