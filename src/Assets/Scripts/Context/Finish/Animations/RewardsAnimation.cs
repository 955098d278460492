/*
 * Plays the reward window's entry animation with DOTween. The canvas fades in, then the badge
 * fades and scales up under an endlessly rotating highlight, and a ring pulses off the outer badge
 * frame. Dividers and reward items then grow in, the buttons pop in last, and control passes to a
 * badge add-on animation: the chevron for level-ups or the boss icon for chapter rewards. Each
 * animated entry point picks the add-on, calls Prepare to reset every element to its start state,
 * then runs DoAnimate as a coroutine. Skip, Release and OnDestroy all go through FinishAnimations,
 * which kills tweens and snaps elements to their end state.
 */
using DG.Tweening;
using System.Collections;
using UI.Context.Rewards.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Context.Finish.Animations
{
	public class RewardsAnimation : MonoBehaviour
	{
		/// <summary>
		/// Durations are in seconds, and each passes through ApplyTimeScale before use.
		/// </summary>
		private const float MAIN_CANVAS_APPEAR_DURATION				= 0.4f;

		private const float BADGE_SCALE_DURATION					= 0.5f;
		private const float BADGE_TEXT_SCALE_DURATION				= 0.4f;

		/// <summary>
		/// Seconds for one full 360 degree turn of the badge highlight, which repeats without end
		/// once started.
		/// </summary>
		private const float HIGHLIGHT_ROTATION_PERIOD				= 30.0f;

		private const float REWARD_LIST_APPEAR_DURATION				= 0.4f;

		private const float REWARD_ITEM_SCALE_DURATION				= 0.6f;

		// for debug
		private const float TIME_SCALE								= 1.0f;

		// Main
		public CanvasGroup mainCanvasGroup;

		// Badge
		public CanvasGroup badgeTextsCanvasGroup;
		public CanvasGroup rewardListCanvasGroup;
		public Image badge;
		public Transform badgeHighlight;
		public Image outerBadgeFrame;

		// Rewards
		public Image[] dividers;
		public Button[] buttons;

		public ChevronAnimation chevron;
		public BossAnimation bossAnimation;

		public Button skipArea;

		/// <summary>
		/// Set by AnimateLevelUp and AnimateChapterReward and null before either runs, which
		/// FinishAnimations checks for.
		/// </summary>
		private ItemsViewer m_itemsViewer;

		/// <summary>
		/// Add-on animation run after the main sequence: the chevron for level-ups, the boss
		/// animation for chapter rewards. It stays null until one of those two is called.
		/// </summary>
		private IRewardBadgeExtAnimation m_badgeExtAnimation = null;
		/// <summary>
		/// Handed to the add-on's Prepare and Animate; AnimateChapterReward stores the chapter id
		/// here.
		/// </summary>
		private object m_badgeExtAnimationParams = null;

		#region Public
		/// <summary>
		/// Shows the boss icon with the character's avatar and the cross hidden, without Prepare or
		/// the tween sequence. If the database has monologue character meta for that id, its avatar
		/// sprite replaces the icon sprite. The skip area is turned off because nothing is playing.
		/// </summary>
		public void AnimateGameStoryReward(int characterId)
		{
			this.chevron.gameObject.SetActive(false);
			this.bossAnimation.gameObject.SetActive(true);

			this.bossAnimation.cross.SetAlpha(0f);
			this.bossAnimation.bossIcon.SetAlpha(1f);
			this.bossAnimation.bossIcon.SetAvatar(characterId);

			var db = DI.DependencyInjector.Resolve<DB.BaseModel>();

			var monologueCharacterMeta = db.GetById<DB.Meta.MonologueCharacterMetaMivatro>(characterId);
			if (monologueCharacterMeta != null)
			{
				this.bossAnimation.bossIcon.SetSprite(UIUtils.LoadCharacterSprite(monologueCharacterMeta.avatar));
				this.bossAnimation.gameObject.SetActive(true);
			}

			this.SetSkipAreaEnabled(false);
		}

		public void AnimateLevelUp(ItemsViewer itemsViewer, AudioClip audioClip)
		{
			m_itemsViewer = itemsViewer;

			// Must be assigned before Prepare below, which calls Prepare on it.
			this.m_badgeExtAnimation = this.chevron;
			this.chevron.gameObject.SetActive(true);

			this.bossAnimation.gameObject.SetActive(false);

			Prepare();
			StartCoroutine(DoAnimate(audioClip));
		}

		/// <summary>
		/// Same flow as AnimateLevelUp, but the boss animation is the add-on and receives the
		/// chapter id as its parameter.
		/// </summary>
		public void AnimateChapterReward(int chapterId, ItemsViewer itemsViewer, AudioClip audioClip)
		{
			m_itemsViewer = itemsViewer;

			this.m_badgeExtAnimation = this.bossAnimation;
			m_badgeExtAnimationParams = chapterId;

			this.chevron.gameObject.SetActive(false);
			this.bossAnimation.gameObject.SetActive(true);

			Prepare();
			StartCoroutine(DoAnimate(audioClip));
		}

		/// <summary>
		/// Passes true so the endless highlight rotation is killed as well, and no tween outlives
		/// this object.
		/// </summary>
		void OnDestroy()
		{
			FinishAnimations(true);
		}

		/// <summary>
		/// Jumps the main sequence to its end state but leaves the highlight spinning, then lets
		/// the add-on finish itself at the same time scale.
		/// </summary>
		public void Skip()
		{
			FinishAnimations(false);

			if(m_badgeExtAnimation != null)
			{
				m_badgeExtAnimation.Skip(TIME_SCALE);
			}
		}

		/// <summary>
		/// Full teardown: the looping highlight is also killed, and the add-on animation frees its
		/// own state.
		/// </summary>
		public void Release()
		{
			FinishAnimations(true);

			if (m_badgeExtAnimation != null)
			{
				m_badgeExtAnimation.Release();
			}
		}
		#endregion

		/// <summary>
		/// Turning it off both hides the area and blocks clicks on it.
		/// </summary>
		private void SetSkipAreaEnabled(bool on)
		{
			this.skipArea.interactable = on;
			this.skipArea.gameObject.SetActive(on);
		}

		/// <summary>
		/// Stops every coroutine and kills tweens on each animated target. It then writes the
		/// values the sequence ends on: full alpha, unit scales, reward items at scale 1 and the
		/// pulse frame hidden. With finishLoops false the highlight keeps rotating.
		/// </summary>
		private void FinishAnimations(bool finishLoops)
		{
			this.SetSkipAreaEnabled(false);

			this.StopAllCoroutines();

			this.mainCanvasGroup.DOKill();

			// Fade shortcuts target the CanvasGroup or Image while scale shortcuts target the
			// transform, so both targets need killing.
			this.badgeTextsCanvasGroup.DOKill();
			this.badgeTextsCanvasGroup.transform.DOKill();
			this.rewardListCanvasGroup.DOKill();

			this.badge.DOKill();
			this.badge.transform.DOKill();
			this.outerBadgeFrame.DOKill();
			this.outerBadgeFrame.transform.DOKill();

			if (finishLoops)
			{
				// Rotation is reset so the highlight sits upright once its loop is gone.
				this.badgeHighlight.DOKill();
				this.badgeHighlight.transform.rotation = Quaternion.identity;
			}

			if(m_itemsViewer != null)
			{
				foreach(var item in m_itemsViewer.items)
				{
					AnimateRewardItem(item, true);
				}
			}

			this.mainCanvasGroup.alpha = 1.0f;
			this.badgeTextsCanvasGroup.alpha = 1.0f;
			this.badge.SetAlpha(1.0f);
			this.badge.transform.localScale = Vector3.one;

			this.rewardListCanvasGroup.alpha = 1.0f;
			this.badgeTextsCanvasGroup.transform.localScale = Vector3.one;

			// The pulse ring ends fully faded, so hiding the frame matches what the sequence
			// leaves on screen.
			this.outerBadgeFrame.gameObject.SetActive(false);

			foreach (var button in this.buttons)
			{
				button.transform.localScale = Vector3.one;
			}

			foreach (var divider in this.dividers)
			{
				divider.transform.localScale = Vector3.one;
			}
		}

		/// <summary>
		/// Sets every element to the start state that DoAnimate tweens from. Canvases and badge
		/// become transparent, the badge goes to scale 0 and the texts to double size. Buttons go
		/// to scale 0, dividers to zero width, and the pulse frame is active but transparent.
		/// Requires m_badgeExtAnimation to be set.
		/// </summary>
		private void Prepare()
		{
			this.SetSkipAreaEnabled(true);

			// Only X is zeroed, so AppearDividers grows the dividers sideways while their height
			// stays.
			var dividerScale = new Vector3(0f, 1f, 1f);

			this.mainCanvasGroup.alpha = 0.0f;

			this.badgeTextsCanvasGroup.alpha = 0f;
			this.rewardListCanvasGroup.alpha = 0f;
			this.badge.SetAlpha(0f);
			this.badge.transform.localScale = Vector3.zero;
			this.badgeTextsCanvasGroup.transform.localScale = 2.0f * Vector3.one;

			this.badgeHighlight.transform.rotation = Quaternion.identity;

			this.outerBadgeFrame.SetAlpha(0f);
			this.outerBadgeFrame.transform.localScale = Vector3.one;
			this.outerBadgeFrame.gameObject.SetActive(true);

			foreach (var button in this.buttons)
			{
				button.transform.localScale = Vector3.zero;
			}
			foreach (var divider in this.dividers)
			{
				divider.transform.localScale = dividerScale;
			}

			m_badgeExtAnimation.Prepare(m_badgeExtAnimationParams);
		}

		/// <summary>
		/// Multiplies a duration by TIME_SCALE. At 1.0 durations are unchanged; at 0.5 the 0.4 s
		/// canvas fade would take 0.2 s.
		/// </summary>
		private float ApplyTimeScale(float t)
		{
			return t * TIME_SCALE;
		}

		#region Animation
		/// <summary>
		/// Waits for the canvas fade, starts the badge fade without waiting, and after one frame
		/// starts the endless highlight spin. The badge scale-up is awaited before the sound plays.
		/// The texts then fade in while shrinking from 2 to 1, and the outer frame grows to 1.25
		/// while fading from 1 to 0, giving a ring pulse. The coroutine ends when that fade does.
		/// </summary>
		private IEnumerator AppearBadge(AudioClip audioClip)
		{
			yield return this.mainCanvasGroup.DOFade(1, ApplyTimeScale(MAIN_CANVAS_APPEAR_DURATION)).WaitForCompletion();

			this.badge.DOFade(1.0f, ApplyTimeScale(BADGE_SCALE_DURATION)).SetEase(Ease.OutExpo);

			yield return null;
			// FastBeyond360 is needed because a target of 360 degrees equals the start angle and
			// would otherwise give no turn; SetLoops(-1) repeats the turn without end.
			this.badgeHighlight.DORotate(360 * Vector3.forward, ApplyTimeScale(HIGHLIGHT_ROTATION_PERIOD), RotateMode.FastBeyond360)
				.SetLoops(-1)
				.SetEase(Ease.Linear);

			yield return this.badge.transform.DOScale(1, ApplyTimeScale(BADGE_SCALE_DURATION)).WaitForCompletion();

			SoundFxManager.PlayUI(audioClip);

			this.badgeTextsCanvasGroup.DOFade(1.0f, ApplyTimeScale(BADGE_TEXT_SCALE_DURATION));
			this.badgeTextsCanvasGroup.transform.DOScale(1.0f, ApplyTimeScale(BADGE_TEXT_SCALE_DURATION))
				.SetEase(Ease.OutBack);

			this.outerBadgeFrame.transform.DOScale(1.25f, ApplyTimeScale(0.5f))
				.SetEase(Ease.OutExpo);
			// Alpha is set to 1 right before fading, so the ring starts fully visible instead of
			// at Prepare's 0.
			this.outerBadgeFrame.SetAlpha(1f);
			yield return this.outerBadgeFrame.DOFade(0f, ApplyTimeScale(BADGE_SCALE_DURATION))
				.SetEase(Ease.OutCirc)
				.WaitForCompletion();
		}

		private void AppearDividers()
		{
			foreach (var divider in this.dividers)
			{
				divider.transform.DOScaleX(1, ApplyTimeScale(BADGE_TEXT_SCALE_DURATION))
					.SetEase(Ease.OutBack);
			}
		}

		private void AppearButtons()
		{
			foreach (var button in this.buttons)
			{
				button.transform.DOScale(Vector3.one, ApplyTimeScale(BADGE_TEXT_SCALE_DURATION))
					.SetEase(Ease.OutBack);
			}
		}

		/// <summary>
		/// Reward cards start at 1.5 and settle to 1 over 0.6 s; with instantly true they are
		/// simply set to 1. Cards without a main view are left alone.
		/// </summary>
		private void AnimateRewardItem(IViewableItemCard item, bool instantly)
		{
			Transform transform = item.GetMainView();
			if (transform != null)
			{
				if (instantly)
				{
					transform.localScale = Vector3.one;
				}
				else
				{
					transform.localScale = 1.5f * Vector3.one;
					transform.DOScale(Vector3.one, ApplyTimeScale(REWARD_ITEM_SCALE_DURATION))
						.SetEase(Ease.InOutBack);
				}
			}
		}

		/// <summary>
		/// All item scale tweens start together, then the coroutine waits on the list fade; with
		/// InExpo most of the fade happens near its end.
		/// </summary>
		private IEnumerator AppearRewards()
		{
			foreach(var item in m_itemsViewer.items)
			{
				AnimateRewardItem(item, false);
			}

			yield return this.rewardListCanvasGroup.DOFade(1, ApplyTimeScale(REWARD_LIST_APPEAR_DURATION))
				.SetEase(Ease.InExpo)
				.WaitForCompletion();
		}

		/// <summary>
		/// Each awaited coroutine finishes before the next step starts. The dividers are not
		/// awaited, so they grow while the rewards appear. The skip area goes away and the add-on
		/// animation takes over only after the buttons have been started.
		/// </summary>
		private IEnumerator DoAnimate(AudioClip audioClip)
		{
			// Skip 1 frame for correct window render
			yield return null;
			yield return AppearBadge(audioClip);
			AppearDividers();
			yield return AppearRewards();
			AppearButtons();

			this.SetSkipAreaEnabled(false);

			m_badgeExtAnimation.Animate(TIME_SCALE, m_badgeExtAnimationParams);
		}
		#endregion
	}
}
