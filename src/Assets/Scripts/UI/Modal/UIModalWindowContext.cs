/*
 * Shows a modal dialog on a ContextOwner's context stack. Each static Show helper except the
 * three-argument one logs and returns null for a null owner, resolves localization keys through
 * LocDB or takes ready text, and then pushes a new context and calls Initialize. Initialize fills
 * the labels, picks the ok/cancel panel or the single close panel from which button texts are
 * non-null, stores the callbacks and turns cancel-only mode off. The ok and cancel handlers call
 * Back() and then run their stored callback, and OnDeactivate runs deactivateCallbackAction.
 * Initialize resets these settings, so calls such as SetCancelableByButtonOnly,
 * HideCrossCloseButton or assigning deactivateCallbackAction must come after Show.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System;
using SimpleUI;
using TMPro;
using PelvaLix.Profile.Bugs;
using EnumExtensions;
using UI.Context;

public class UIModalWindowContext : BaseContext
{
	[SerializeField][FormerlySerializedAs("windowTitleLabel")] private TextMeshProUGUI titleLabel;
	[SerializeField] private TextMeshProUGUI messageLabel;
	[SerializeField] private TextMeshProUGUI okButtonLabel;
	[SerializeField] private TextMeshProUGUI cancelButtonLabel;
	[SerializeField] private TextMeshProUGUI closeButtonLabel;
	[SerializeField] private GameObject okCancelPanel;
	[SerializeField] private GameObject closePanel;
	[SerializeField] private Button closeBgButton;
	[SerializeField] private GameObject crossCloseButton;

	/// <summary>
	/// Initialize hides this button on every show. Only ShowBugReportingButton turns it back on.
	/// </summary>
	public GameObject bugRepportButton;

	protected Action m_okCallbackAction;
	protected Action m_cancelCallbackAction;
	/// <summary>
	/// IsBlockingGoingBack returns this flag, and OnCancelButton also reads it.
	/// </summary>
	protected bool m_cancelableByButtonOnly;

	public override ContextPreferredOrder preferredDisplayOrder { get { return ContextPreferredOrder.ModalWindow; } }
	public override bool shouldPauseMainRender { get { return true; } }
	/// <summary>
	/// While cancel-only mode is on, every back request is reported as blocked, whether or not it
	/// came from a physical key.
	/// </summary>
	public override bool IsBlockingGoingBack(bool isPhysicalKey) { return m_cancelableByButtonOnly; }

	/// <summary>
	/// Turning the mode on disables the background close button and hides the cross, so the window
	/// can only close through its buttons. The method returns this for chaining, for example
	/// Show(...).SetCancelableByButtonOnly(true).
	/// </summary>
	public UIModalWindowContext SetCancelableByButtonOnly(bool on) {
		m_cancelableByButtonOnly = on;
		if(closeBgButton != null) {
			closeBgButton.interactable = !on;
		}
		UIUtils.SetActive(crossCloseButton, !on);
		return this;
	}

	public UIModalWindowContext HideCrossCloseButton() {
		UIUtils.SetActive(crossCloseButton, false);
		return this;
	}

	/// <summary>
	/// The localized message text is used as a String.Format pattern with a single argument. For
	/// example, "{0} coins" with 50 gives "50 coins".
	/// </summary>
	public static UIModalWindowContext ShowFormat(ContextOwner owner, string windowTitleLocKey,
					string messageFormatLocKey, string okButtonContentsLocKey, string cancelButtonContentsLocKey,
					object formatArgument, Action okCallbackAction = null, Action cancelCallbackAction = null)
	{
		if(owner == null) {
			UIUtils.LogNullReference("UIModalWindowContext.Show", "owner");
			return null;
		}
		string message = String.Format(LocDB.Get(messageFormatLocKey), formatArgument);
		return PushAndInitialize(owner, LocDB.Get(windowTitleLocKey), message,
			LocDB.Get(okButtonContentsLocKey), LocDB.Get(cancelButtonContentsLocKey), okCallbackAction, cancelCallbackAction);
	}

	/// <summary>
	/// The message is shown exactly as given. Only the title and button texts go through LocDB.
	/// </summary>
	public static UIModalWindowContext ShowPreformattedMessage(ContextOwner owner, string windowTitleLocKey, string preformattedMessage,
		string okButtonContentsLocKey, string cancelButtonContentsLocKey, Action okCallbackAction, Action cancelCallbackAction = null)
	{
		if(owner == null) {
			UIUtils.LogNullReference("UIModalWindowContext.Show", "owner");
			return null;
		}
		return PushAndInitialize(owner, LocDB.Get(windowTitleLocKey), preformattedMessage,
			LocDB.Get(okButtonContentsLocKey), LocDB.Get(cancelButtonContentsLocKey), okCallbackAction, cancelCallbackAction);
	}

	/// <summary>
	/// The title is the literal "DEBUG" and both button texts come from fixed keys, so the
	/// ok/cancel panel is always the one shown.
	/// </summary>
	public static UIModalWindowContext ShowDebug(ContextOwner owner, string debugMessage, Action okCallbackAction = null, Action cancelCallbackAction = null) {
		if(owner == null) {
			UIUtils.LogNullReference("UIModalWindowContext.Show", "owner");
			return null;
		}
		return PushAndInitialize(owner, "DEBUG", debugMessage, LocDB.Get("#ui_ok"), LocDB.Get("#ui_cancel"), okCallbackAction, cancelCallbackAction);
	}

	/// <summary>
	/// All four keys are resolved here. The null-owner check happens in ShowLocalized.
	/// </summary>
	public static UIModalWindowContext Show(ContextOwner owner, string windowTitleLocKey, string messageLocKey,
					string okButtonContentsLocKey, string cancelButtonContentsLocKey, Action okCallbackAction, Action cancelCallbackAction = null)
	{
		return ShowLocalized(owner, LocDB.Get(windowTitleLocKey), LocDB.Get(messageLocKey), LocDB.Get(okButtonContentsLocKey), LocDB.Get(cancelButtonContentsLocKey), okCallbackAction, cancelCallbackAction);
	}

	/// <summary>
	/// When cancelButtonContents is null and okButtonContents is not, Initialize shows the single
	/// close panel labelled with the ok text.
	/// </summary>
	public static UIModalWindowContext ShowLocalized(ContextOwner owner, string windowTitle, string message,
		string okButtonContents, string cancelButtonContents = null, Action okCallbackAction = null, Action cancelCallbackAction = null) {
		if(owner == null) {
			UIUtils.LogNullReference("UIModalWindowContext.Show", "owner");
			return null;
		}
		return PushAndInitialize(owner, windowTitle, message, okButtonContents, cancelButtonContents, okCallbackAction, cancelCallbackAction);
	}

	/// <summary>
	/// Passes a null cancel key and a null cancel callback.
	/// </summary>
	public static UIModalWindowContext Show(ContextOwner owner, string windowTitleLocKey, string messageLocKey, string okButtonContentsLocKey, Action okCallbackAction = null) {
		return Show(owner, windowTitleLocKey, messageLocKey, okButtonContentsLocKey, null, okCallbackAction, null);
	}

	/// <summary>
	/// Both button texts are null, so Initialize shows neither button panel.
	/// </summary>
	public static UIModalWindowContext Show(ContextOwner owner, string windowTitleLocKey, string messageLocKey) {
		UIModalWindowContext context = owner.Push<UIModalWindowContext>();
		context.Initialize(LocDB.Get(windowTitleLocKey), LocDB.Get(messageLocKey), null, null, null, null, false);
		return context;
	}


	/// <summary>
	/// Every show path that checks for a null owner ends here.
	/// </summary>
	private static UIModalWindowContext PushAndInitialize(ContextOwner owner, string windowTitle, string windowMessage,
		string okButtonContents, string cancelButtonContents, Action okCallbackAction, Action cancelCallbackAction)
	{
		UIModalWindowContext context = owner.Push<UIModalWindowContext>();
		context.Initialize(windowTitle, windowMessage, okButtonContents, cancelButtonContents, okCallbackAction, cancelCallbackAction, true);
		return context;
	}

	/// <summary>
	/// Initialize clears this callback, so it has to be assigned after the window is shown.
	/// OnDeactivate invokes it.
	/// </summary>
	public Action deactivateCallbackAction;

	protected virtual void Initialize(string windowTitle, string windowMessage, string okButtonContents, string cancelButtonContents,
			Action okCallbackAction, Action cancelCallbackAction, bool showHideCross = true)
	{
		deactivateCallbackAction = null;

		UIUtils.SetText(titleLabel, windowTitle, true);
		UIUtils.SetText(messageLabel, windowMessage, true);
		// A title or message that is null or empty hides its label entirely.
		UIUtils.SetActive(titleLabel, !windowTitle.IsNullOrEmtpy());
		UIUtils.SetActive(messageLabel, !windowMessage.IsNullOrEmtpy());

		// Both panels are switched off first, so at most one of the branches below turns a panel
		// on. When the ok text is null, neither panel is shown.
		UIUtils.SetActive(okCancelPanel, false);
		UIUtils.SetActive(closePanel, false);

		UIUtils.SetActive(bugRepportButton, false);

		if(okButtonContents != null && cancelButtonContents != null) {
			UIUtils.SetActive(okCancelPanel, true);
			UIUtils.SetText(okButtonLabel, okButtonContents, false);
			UIUtils.SetText(cancelButtonLabel, cancelButtonContents, false);
		} else if(okButtonContents != null) {
			UIUtils.SetActive(closePanel, true);
			UIUtils.SetText(closeButtonLabel, okButtonContents, false);
		}

		UIUtils.SetActive(crossCloseButton, showHideCross);
		m_okCallbackAction = okCallbackAction;
		m_cancelCallbackAction = cancelCallbackAction;

		BringForwardByDepth();

		// This also re-enables the background close button and shows the cross, which overrides
		// any earlier cancel-only setting.
		SetCancelableByButtonOnly(false);
	}

	private BugReportingManager.Source m_bugReportSource;

	/// <summary>
	/// The source is stored so that OnBugReportClick can pass it to the bug report screen.
	/// </summary>
	public void ShowBugReportingButton(BugReportingManager.Source source) {
		m_bugReportSource = source;
		UIUtils.SetActive(bugRepportButton, true);
	}

	public void OnBugReportClick() {
		UIBugReportContext.Show(owner, false, null, m_bugReportSource);
	}

	/// <summary>
	/// The window is dismissed before the ok callback runs.
	/// </summary>
	public virtual void OnOkButton()
	{
		Back();
		m_okCallbackAction.Call();
	}

	public virtual void OnCancelButton()
	{
		// Cancel runs only in cancel-only mode or when the cross exists and is active. For
		// example, after HideCrossCloseButton with the mode off, this handler does nothing. With
		// the mode on, it proceeds even though the cross is hidden.
		if(m_cancelableByButtonOnly || crossCloseButton != null && crossCloseButton.activeSelf) {
			Back();
			m_cancelCallbackAction.Call();
		}
	}

	public override void OnDeactivate() {
		base.OnDeactivate();
		// This runs after the base deactivation, on every deactivation, not just on button
		// presses.
		deactivateCallbackAction.Call();
	}

	/// <summary>
	/// Closes the modal that the given owner returns, if there is one. Otherwise it does nothing.
	/// </summary>
	public static void Hide(ContextOwner contextOwner) {
		UIModalWindowContext context = contextOwner.Get<UIModalWindowContext>();
		if(context != null) {
			context.Back();
		}
	}

	public static void CloseCurrentModalWindow() {
		var historyManager = DI.DependencyInjector.Resolve<NavigationHistoryManager>();
		ContextOwner owner = historyManager.contextOwner;
		UIModalWindowContext context = owner.Get<UIModalWindowContext>();
		if(context != null) {
			// Cancel-only mode is cleared first so that the window no longer reports itself as
			// blocking back navigation before Back() is called.
			context.SetCancelableByButtonOnly(false);
			context.Back();
		}
	}
}
