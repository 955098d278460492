/*
 * Plays a timed finish-screen sequence: a badge grows from zero while title texts shrink from
 * double size and fade in, then the texts fade out and the object slides back sideways. Animate
 * resets state, centers the object horizontally while saving its old position, starts DoAnimate as
 * a separate coroutine and polls a finished flag each frame. Subclasses supply Prepare and
 * AnimateBadge, which runs between the text appearing and leaving. ForceFinish stops the inner
 * coroutine, kills tweens and snaps to the end state, and Animate exits once it sees the handle
 * cleared.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Context.Finish.Animations
{
	public abstract class FinishAnimationBase : MonoBehaviour
	{
		protected const float BADGE_SHIFT_TIME = 1.0f;
	    protected const float BADGE_SCALE_TIME = 2.0f;

	    public Transform badgeTransform;
	    [Header("Sound")]
	    public AudioClip sfx;

	    [Header("Text Animation Parts")]
	    public TextMeshProUGUI titleLeft;
	    public TextMeshProUGUI titleRight;
	    public TextMeshProUGUI subTitle;
	    public CanvasGroup textsGroup;

	    /// <summary>
	    /// Multiplier used by ApplyTimeScale on tween durations; at 0.25 a 2-second step lasts 0.5
	    /// s, while the fixed 0.5 s waits in DoAnimate are not scaled.
	    /// </summary>
	    public float timeScale = 0.25f;
		
		/// <summary>
		/// Z stays 1, so only x and y collapse to zero.
		/// </summary>
		protected readonly Vector3 ZeroScale = new Vector3 (0, 0, 1);

		/// <summary>
		/// Nullable so ForceFinish can tell whether Animate has centered the object and saved a
		/// position to restore.
		/// </summary>
		private Vector3? m_originalPos = null;
		private bool m_finished = false;
		private Coroutine m_coroutine = null;

		protected abstract void Prepare();
		protected abstract IEnumerator AnimateBadge();

		protected float ApplyTimeScale(float scale)
		{
			return scale * timeScale;
		}

		/// <summary>
		/// Expects a RectTransform; sets local x to 0 while keeping y and z, and returns the
		/// pre-move position.
		/// </summary>
		protected Vector3 CenterPosition()
		{
			var rectTransform = transform as RectTransform;
			var originalPos = rectTransform.localPosition;
			var newPos = originalPos;
			newPos.x = 0;
			rectTransform.localPosition = newPos;

			return originalPos;
		}

		private void TextAppearAnimation()
		{
			// Each present text starts at twice its size and shrinks to 1 over the same duration
			// the group fades in.
			Vector3 obfiscatedScale = 2 * Vector3.one;
	        float duration = ApplyTimeScale(2);
	        if (titleLeft)
	        {
	            titleLeft.transform.localScale = obfiscatedScale;
	            titleLeft.transform.DOScale(1, duration);
	        }

	        if (titleRight)
	        {
	            titleRight.transform.localScale = obfiscatedScale;
	            titleRight.transform.DOScale(1, duration);
	        }
	        if (subTitle)
	        {
	            subTitle.transform.localScale = obfiscatedScale;
	            subTitle.transform.DOScale(1, duration);
	        }
	        if (textsGroup)
			{
				textsGroup.gameObject.SetActive(true);
	            textsGroup.DOFade(1, duration).SetEase(Ease.OutQuad);
			}
		}
		
		private void TextDisappearAnimation(float xShift)
		{
			// Only the distance is used, so the right title always moves right by the centering
			// shift; an original x of -120 moves it +120.
			var offset = Mathf.Abs(xShift);
	        float timeOffset = ApplyTimeScale(1);
			if (titleRight)
			{
	            titleRight.transform.DOLocalMoveX(titleRight.transform.localPosition.x + offset, timeOffset);
				// Alpha jumps to half, then fades to zero over half the step.
				titleRight.alpha = 0.5f;
	            titleRight.DOFade(0, timeOffset / 2).SetEase(Ease.InExpo);
	        }

	        if (textsGroup)
	        {
	            textsGroup.DOFade(0, timeOffset).SetEase(Ease.InQuad);  
	        }
	    }

		public IEnumerator Animate()
		{
			m_finished = false;

			Prepare();

			if (textsGroup)
			{
				textsGroup.alpha = 0;
			}
			
			badgeTransform.localScale = ZeroScale;

			m_originalPos = CenterPosition();
			
			// Animate polls instead of yielding DoAnimate directly, so stopping the inner
			// coroutine still lets Animate end.
			m_coroutine = StartCoroutine(DoAnimate());
			while (!m_finished)
			{
				yield return new WaitForEndOfFrame();
				// ForceFinish nulls the handle without setting m_finished; this check is what ends
				// the loop then.
				if (m_coroutine == null)
				{
					yield break;
				}
			}
		}

		private IEnumerator DoAnimate()
		{
	        yield return new WaitForSeconds(0.5f);
	        SoundFxManager.PlayUI(sfx);

	        TextAppearAnimation();

			yield return AnimateBadge();
			
			// The saved position always exists here because Animate sets it before starting
			// DoAnimate.
			TextDisappearAnimation(m_originalPos.Value.x);
			
			yield return transform.DOLocalMoveX(m_originalPos.Value.x, ApplyTimeScale(1)).WaitForCompletion();

	        yield return new WaitForSeconds(0.5f);
	        
			m_finished = true;
		}

		public virtual void ForceFinish()
		{
			if (m_coroutine != null)
			{
				StopCoroutine(m_coroutine);
				m_coroutine = null;
			}
			
			// Stops every active DOTween tween, not only this object's.
			DOTween.KillAll();
			if (m_originalPos.HasValue)
			{
				transform.localPosition = m_originalPos.Value;
			}
			if (textsGroup)
			{
				textsGroup.alpha = 0;
			}
			// End state is a full-size badge, whatever scale the tween had reached.
			badgeTransform.localScale = Vector3.one;
		}
	}
}
