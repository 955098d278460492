/*
 * Loops a chevron badge animation until it is killed. Each cycle fades the parts in one by one
 * from the last index to the first, holds, starts an upward move of 25 units with an InBack ease,
 * fades the parts out in the same order, then snaps back to the recorded origin. Prepare calls
 * KillAnimations before it records the origin, so a restart captures the rest position and not a
 * mid-move one. Skip restarts the loop instead of ending it, and only Release or OnDestroy stop
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Context.Rewards.Animations
{
	public class ChevronAnimation : MonoBehaviour, IRewardBadgeExtAnimation
	{
		public Image[] parts;

		private const float MOVE_OFFSET_Y = 25f;
		private const float MOVE_DURATION = 0.6f;
		private const float PAUSE_DURATION = 0.3f;
		private const float PART_FADE_TIME = 0.05f;

		private Vector3 m_origin;
		/// <summary>
		/// Set by KillAnimations and cleared by Prepare; the DoAnimate loop runs while it is false.
		/// </summary>
		private bool m_finished;
		/// <summary>
		/// Guards the position reset in KillAnimations, which can run before any origin has been
		/// recorded.
		/// </summary>
		private bool m_hasOrigin;

		public void Release()
		{
			StopAllCoroutines();
			KillAnimations();
		}

		public void Prepare(object animationParams)
		{
			// KillAnimations restores the previous origin first, so the position read next is the
			// rest position even if a move tween was running.
			KillAnimations();
			m_finished = false;
			m_origin = transform.localPosition;
			m_hasOrigin = true;
			gameObject.SetActive(true);
			foreach (var image in parts)
			{
				image.SetAlpha(0f);
			}
		}

		void OnDestroy()
		{
			KillAnimations();
		}

		private void KillAnimations()
		{
			m_finished = true;
			StopAllCoroutines();
			transform.DOKill(false);
			int i = parts.Length;
			while (--i >= 0)
			{
				parts[i].DOKill(false);
			}
			if (m_hasOrigin)
			{
				transform.localPosition = m_origin;
			}
		}

		public void Skip(float timeScale)
		{
			Animate(timeScale, null);
		}

		public void Animate(float timeScale, object animationParams)
		{
			Prepare(animationParams);
			StartCoroutine(DoAnimate(timeScale));
		}

		public IEnumerator DoAnimate(float timeScale)
		{
			// One cycle with three parts and timeScale 1 lasts 3 * 0.05 + 1 + 0.3 + 3 * 0.05 + 0.5
			// = 2.1 s; the 0.6 s move tween overlaps the fade-out.
			while (!m_finished)
			{
				// show 'parts' gradually
				int i = parts.Length;
				while (--i >= 0)
				{
					yield return parts[i].DOFade(1f, PART_FADE_TIME * timeScale).WaitForCompletion();
				}

				// The waits use real time and their lengths are multiplied by timeScale, so
				// Time.timeScale does not slow them.
				yield return new WaitForSecondsRealtime(1f * timeScale);

				// move icon
				transform.DOLocalMoveY(m_origin.y + MOVE_OFFSET_Y, MOVE_DURATION * timeScale).SetEase(Ease.InBack);
				yield return new WaitForSecondsRealtime(PAUSE_DURATION * timeScale);

				// hide icon
				i = parts.Length;
				while (--i >= 0)
				{
					yield return parts[i].DOFade(0f, PART_FADE_TIME * timeScale).WaitForCompletion();
				}

				yield return new WaitForSecondsRealtime(.5f * timeScale);

				transform.localPosition = m_origin;
			}
		}
	}
}
