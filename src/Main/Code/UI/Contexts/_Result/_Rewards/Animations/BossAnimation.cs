/*
 * Plays a reward-badge animation that reveals a chapter's boss and then crosses it out. Animate
 * calls Prepare, which hides and half-scales the icon, reads the boss id from the chapter's
 * race-chain meta and sets the avatar, then starts the DoAnimate coroutine. DoAnimate fades and
 * grows the icon in, waits one frame, then fades in the cross while tinting the icon to
 * CrossedBossColor. Release and Skip both call KillAnimations, which stops the coroutine and
 * tweens and snaps every element to the finished crossed-out state.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DI;
using UI.SmallComponents;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Context.Rewards.Animations
{
	public class BossAnimation : MonoBehaviour, IRewardBadgeExtAnimation
	{
		public Image cross;
		public BossAvatarImage bossIcon;

		const float BOSS_APPEAR_DURATION = 0.6f;
		const float CROSS_APPEAR_DURATION = 0.6f;

		int m_chapterId;

		/// <summary>
		/// Final tint of the boss icon, applied by the last tween of DoAnimate and by
		/// KillAnimations.
		/// </summary>
		readonly Color CrossedBossColor = UIUtils.HexToColor("202229");

		public void Animate(float timeScale, object animationParams)
		{
			Prepare(animationParams);
			StartCoroutine(DoAnimate(timeScale));
		}

		void KillAnimations()
		{
			StopAllCoroutines();
			cross.DOKill(false);
			bossIcon.image.DOKill(false);
			bossIcon.transform.DOKill(false);

			cross.SetAlpha(1f);
			bossIcon.SetAlpha(1f);
			bossIcon.transform.localScale = Vector3.one;
			bossIcon.image.color = CrossedBossColor;
		}

		public void Release()
		{
			KillAnimations();
		}

		public void Skip(float timeScale)
		{
			KillAnimations();
		}

		public void Prepare(object animationParams)
		{
			// animationParams must be a boxed int chapter id, otherwise this cast throws.
			m_chapterId = (int)animationParams;
			bossIcon.image.color = Color.white;
			bossIcon.transform.localScale = 0.5f * Vector3.one;
			cross.SetAlpha(0f);
			bossIcon.SetAlpha(0f);

			var model = DependencyInjector.Resolve<DB.BaseModel>();
			DB.Meta.RaceChainMetaMivatro meta = model.QueryAll<DB.Meta.RaceChainMetaMivatro>().Find(c => c.id == m_chapterId);
			bossIcon.SetAvatar(meta.bossId);
		}

		public IEnumerator DoAnimate(float timeScale)
		{
			// grayscaled icon's appearence
			bossIcon.image.DOFade(1f, BOSS_APPEAR_DURATION * timeScale);
			// The fade and the scale run together with the same duration, so waiting on the scale
			// alone covers both; with timeScale 2 each lasts 0.6 * 2 = 1.2 s.
			yield return bossIcon.transform.DOScale(1f, BOSS_APPEAR_DURATION * timeScale).WaitForCompletion();

			yield return null;

			// show cross over avatar
			cross.SetAlpha(0f);
			// The cross fade is not awaited; it runs alongside the colour tween, which has the
			// same duration.
			cross.DOFade(1f, BOSS_APPEAR_DURATION * timeScale);
			// apply grayscale filter over boss
			yield return bossIcon.image.DOColor(CrossedBossColor, BOSS_APPEAR_DURATION * timeScale).WaitForCompletion();
		}
	}
}
