/*
 * Base context for story and tutorial monologue popups. The static ShowMonologue overloads push
 * the context, hiding the stack first if asked, and Setup then picks the left or right panel,
 * builds the animator, starts the canvas fade-in, and fills the panel with the localized message,
 * optional answer and character. A tap closes the popup through Back only once the fade and the
 * animator sequence have finished. OnDeactivate unsubscribes from pause events, records the
 * monologue as viewed when its id is non-negative, runs and clears the close callback, and kills
 * the fade tween. The id overload skips monologues already viewed unless forced, calling the
 * callback at once.
 */
using UI.Animation.TweenedComponents;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UI.Context;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI.SmallComponents;
using DI;
using SaveData;
using DB;
using DB.Meta;
using DB.Meta.SmallSerializables;
using GlobalEventSystem;
using Utils.CustomEvents;
using DB.Enums;

/// <summary>
/// Basic base includes window activation behaviour, animated window rendering (separate module) 
/// View instance setup, closing
/// </summary>

public class MonologueContextBaseImpl : BaseContext
{
    /// <summary>
    /// Character used when the requested character id has no meta entry.
    /// </summary>
    private const int DEFAULT_CHARACTER_ID = 101;

    public override ContextPreferredOrder preferredDisplayOrder
    {
        get { return ContextPreferredOrder.AlwaysOnTop; }
    }

    /// <summary>
    /// Only the physical back key is blocked, so hardware back cannot dismiss the popup, while
    /// other back requests pass.
    /// </summary>
    public override bool IsBlockingGoingBack(bool isPhysicalKey)
    {
        return isPhysicalKey;
    }

	[Header("Monologue")]
    public MonologueMessagePanel monologuePanelRight;
    public MonologueMessagePanel monologuePanelLeft;
    MonologueMessagePanel m_monologuePanel;

	[Header("Tab Box")]
	public GameObject tapBox;

	[Header("Fade")]
	public float fadeInDuration = 0.6f;
	public float fadeOutDuration = 0.05f;
	public Ease fadeInEase = Ease.OutExpo;

	/// <summary>
	/// Assigned by Setup only when a callback is given; OnDeactivate invokes it and clears it.
	/// </summary>
	public System.Action onCloseAction;
	
	MonologueAnimator m_animator;
	Tweener m_fadeInTweener;
	/// <summary>
	/// Monologues shown from a dialog item get -1 here, which keeps them out of the saved viewed
	/// list.
	/// </summary>
	int m_showedMonlogueID;
	MonologueCharacterOrientation m_characterOrientation;

	void Awake()
	{
		DependencyInjector.MakeDependenciesInjected(this);
	}

	public virtual void OnTap()
	{
		if (IsAnimationPlaying() == false)
		{
			Back();
		}
	}

	/// <summary>
	/// When tutorial animations are skipped this always reports false, so a tap closes at once.
	/// </summary>
	protected bool IsAnimationPlaying()
	{
		if (Tutors.TutorialHelper.IsSkipAnimations())
		{
			return false;
		}

		if (m_fadeInTweener != null && m_fadeInTweener.IsPlaying())
		{
			return true;
		}

		// main animation
		if (m_animator != null && m_animator.IsPlaying())
		{
			return true;
		}
		return false;
	}

	void PlayAnimations()
	{
		m_animator.PlaySequence();
	}

    public override void OnActivate()
    {
        base.OnActivate();

		DependencyInjector.MakeDependenciesInjected(this);
        GlobalEventSystem.GlobalEventSystem<GamePausedEvent>.EventHappened += OnGamePaused;
    }

	void Prepare(MonologueCharacterOrientation characterOrientation)
	{
        m_characterOrientation = characterOrientation;

        UIUtils.SetActive(monologuePanelLeft, false);
        UIUtils.SetActive(monologuePanelRight, false);

        // Left selects the left panel; any other orientation selects the right one.
        m_monologuePanel = (m_characterOrientation == MonologueCharacterOrientation.Left) ? monologuePanelLeft : monologuePanelRight;
        UIUtils.SetActive(m_monologuePanel, true);

        m_animator = new MonologueAnimator(tapBox, m_monologuePanel.messageBox, m_monologuePanel.characterAvatar.gameObject);

		// The canvas starts hidden in both branches. When animations are skipped the animator
		// elements are shown at once and no sequence follows the fade; otherwise the sequence
		// starts when the fade completes. SetUpdate(true) keeps the fade running while the game is
		// paused.
		AsCanvasGroup().alpha = 0f;
		if (Tutors.TutorialHelper.IsSkipAnimations())
		{
			m_animator.SetActive(true);
			m_fadeInTweener = AsCanvasGroup().DOFade(1f, fadeInDuration).SetEase(fadeInEase);
		}
		else
		{
			m_fadeInTweener = AsCanvasGroup()
				.DOFade(1f, fadeInDuration)
				.SetEase(fadeInEase)
				.OnComplete(PlayAnimations)
				.SetUpdate(isIndependentUpdate: true);
		}
    }
	
	public override void OnDeactivate()
	{
		base.OnDeactivate();

		// Pairs with the subscription made in OnActivate.
		GlobalEventSystem.GlobalEventSystem<GamePausedEvent>.EventHappened -= OnGamePaused;

		// mark monologue as viewed
		if (m_showedMonlogueID >= 0)
		{
			// Saving the viewed id here means a monologue counts as seen only once its popup
			// closes.
			var viewedMonologues = DependencyInjector.Resolve<SaveDataProxy>().Get<ViewedMonologuesSaveData>();
			viewedMonologues.SetMonologueViewed(m_showedMonlogueID);
		}

		// Cleared after the call so a later activation does not repeat it unless Setup supplies a
		// new callback.
		onCloseAction.SafeCall();
		onCloseAction = null;

		if (m_fadeInTweener != null)
		{
			// Kill(true) jumps the fade to full alpha before the reference is dropped.
			m_fadeInTweener.Kill(true);
			m_fadeInTweener = null;
		}
	}

	void OnGamePaused(GamePausedEvent e)
	{
		if (e.isPaused)
		{
			var canvasGroup = AsCanvasGroup();
			// Killing without completing stops the fade at once, so PlayAnimations never runs for
			// this fade; clearing the tweener stops IsAnimationPlaying from counting it.
			canvasGroup.DOKill(false);
			canvasGroup.alpha = 1f;
			m_fadeInTweener = null;
		}
	}

	protected CanvasGroup AsCanvasGroup()
	{
		// Looked up on each call; the popup must carry a CanvasGroup on the same object.
		return GetComponent<CanvasGroup>();
	}

	public static void ShowMonologue<T>(ContextOwner owner, GameStoryDialogItem dialogItem, System.Action callback, MonologuePushMethodType pushMethod)
		where T : MonologueContextBaseImpl
	{
		// When no context comes back, nothing is set up and the callback is never stored.
		var context = Push<T>(owner, pushMethod);
		if (context != null)
		{
			// Passes -1 as the id, so this monologue is not saved as viewed.
			Setup(context, -1, callback, dialogItem.orientation, dialogItem.messageLocKey, dialogItem.answerLocKey, dialogItem.characterId, dialogItem.locMessageParams);
		}
	}

	public static void ShowMonologue<T>(ContextOwner owner, int id, System.Action callback, MonologuePushMethodType pushMethod, bool forceShow, MonologueCharacterOrientation characterOrientation, params object[] messageParams)
		where T : MonologueContextBaseImpl
	{
		var viewedMonologues = DependencyInjector.Resolve<SaveDataProxy>().Get<ViewedMonologuesSaveData>();
		if (!forceShow)
		{
			// already viewed? don't show again!
			if (viewedMonologues.IsMonologueViewed(id))
			{
				callback.SafeCall();
				callback = null;
				return;
			}
		}

		// Shown even when already viewed if forceShow is set; no answer is shown on this path.
		var context = Push<T>(owner, pushMethod);
		if (context != null)
		{
			var model = DependencyInjector.Resolve<BaseModel>();
			var monologue = model.GetById<MonologueMetaMivatro>(id);

			// setup activity panel
			Setup(context, id, callback, characterOrientation, monologue.message, null, monologue.characterId, messageParams);
		}
	}

	static T Push<T>(ContextOwner owner, MonologuePushMethodType pushMethod) where T : MonologueContextBaseImpl
	{
		// HideAllAndPush hides the current stack first; any other method pushes on top of it.
		if (pushMethod == MonologuePushMethodType.HideAllAndPush)
		{
			owner.HideStackAndPush<T>();
		}
		else
		{
			owner.Push<T>();
		}
		return owner.Get<T>();
	}

	/// <summary>
	/// Prepare must run before SetData because SetData writes into the panel that Prepare selects.
	/// </summary>
	static void Setup(MonologueContextBaseImpl monologuePanel, int id, System.Action callback, MonologueCharacterOrientation characterOrientation, string messageLocKey, string answerLocKey, int characterId, object[] messageParams)
	{
		// set up callback if provided
		if (callback != null)
		{
			monologuePanel.onCloseAction = callback;
		}

		monologuePanel.Prepare(characterOrientation);

		// generate message
		var message = UIUtils.ConvertTagsToTextIcons(LocDB.Get(messageLocKey));

		// format message
		if (messageParams != null && messageParams.Length > 0)
		{
			// Tags are converted to text icons before formatting, and braces are filled only when
			// parameters are given, so a message with no parameters is left as written.
			message = string.Format(message, messageParams);
		}

		// A null or empty answer key gives a null answer, which keeps the player message hidden.
		var answer = (answerLocKey.IsNullOrEmtpy() == false) ? LocDB.Get(answerLocKey) : null;
		var model = DependencyInjector.Resolve<BaseModel>();
		// When neither the requested nor the default character exists, SetData is skipped and the
		// panel texts are left as they were.
		var character = model.GetById<MonologueCharacterMetaMivatro>(characterId) ?? model.GetById<MonologueCharacterMetaMivatro>(DEFAULT_CHARACTER_ID);
		if (character != null)
		{
			var characterName = LocDB.Get(character.name);
			// set data
			monologuePanel.SetData(
				monologueID: id,
				characterSprite: UIUtils.LoadCharacterSprite(character.avatar),
				localizedTitle: characterName,
				localizedMessage: message,
				localizedAnswer: answer
			);
		}
	}

	protected virtual void SetData(int monologueID, Sprite characterSprite, string localizedTitle, string localizedMessage, string localizedAnswer)
	{
		m_showedMonlogueID = monologueID;

		m_monologuePanel.characterAvatar.sprite = characterSprite;
		// The avatar is hidden when no sprite could be loaded.
		m_monologuePanel.characterAvatar.gameObject.SetActive(characterSprite != null);
		m_monologuePanel.messageText.text = localizedMessage;
		m_monologuePanel.titleText.text = localizedTitle;
		// Hidden first so an answer left over from an earlier display does not remain when this
		// one has none.
		m_monologuePanel.playerMessageText.SetActive(false);
		
		// show user answer
		if (localizedAnswer != null)
		{
			m_monologuePanel.playerMessageText.Set(localizedAnswer, true);
		}
	}
}

namespace UI.SmallComponents
{
	/// <summary>
	/// Holds the references that SetData fills and that the animator drives for one side's layout.
	/// </summary>
	public class MonologueMessagePanel : MonoBehaviour
	{
		[Header("Avatar")]
		public Transform avatarParent;
		public Image characterAvatar;
		public GameObject messageBox;
		public TextMeshProUGUI titleText;
		public TextMeshProUGUI messageText;

		[Header("Player")]
		public TextBadge playerMessageText;
	}
}
