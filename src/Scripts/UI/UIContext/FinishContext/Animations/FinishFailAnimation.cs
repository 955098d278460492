/*
 * Failure variant of the finish sequence. Prepare shows the white timer, hides the red one, sets
 * the arrow to 0 degrees and shows the front effect. AnimateBadge scales the badge in, then
 * expands and fades the light frame and front effect, turns the timer arrow in two eased steps
 * while cross-fading the timer from white to red, and fades out the car lights. ForceFinish jumps
 * straight to that final look after the base reset.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Context.Finish.Animations
{
	public class FinishFailAnimation : FinishAnimationBase
	{
		private const float CAR_LIGHT_OFF_TIME = 1.5f;
        private const float TIMER_FADE_TIME = 1f;
        private const float ARROW_STEP_TIME = 0.8f;

		[Header("Animation parts")]
		public CanvasGroup bgrLightFrame;
		public Image carLights;
		public Image timerWhite;
		public Image timerRed;
		public Image timerArrow;

		public CanvasGroup carFrontFx;
		
		protected override void Prepare()
		{
			timerRed.SetAlpha(0);
			timerWhite.SetAlpha(1);
			
			carFrontFx.gameObject.SetActive(true);
			timerArrow.transform.rotation = Quaternion.AngleAxis(0, Vector3.forward);
		}

		protected override IEnumerator AnimateBadge()
		{
			yield return badgeTransform.DOScale(1, ApplyTimeScale(BADGE_SCALE_TIME)).WaitForCompletion();

			// The frame grows to twice its size over the scale time but fades over the shorter
			// shift time, so it vanishes before it stops growing.
			bgrLightFrame.transform.DOScale(BADGE_SCALE_TIME, ApplyTimeScale(BADGE_SCALE_TIME));
            bgrLightFrame.DOFade(0, ApplyTimeScale(BADGE_SHIFT_TIME)).SetEase(Ease.OutExpo);
			
			carFrontFx.transform.DOScale(CAR_LIGHT_OFF_TIME, ApplyTimeScale(BADGE_SCALE_TIME));
			carFrontFx.DOFade(0, ApplyTimeScale(BADGE_SHIFT_TIME)).SetEase(Ease.OutExpo);

			yield return new WaitForSeconds(0.1f);
			
			// A small tick to 10 degrees comes before the main sweep.
			yield return AnimateTimerArrow(10, ARROW_STEP_TIME / 2, Ease.InOutBack);

			yield return new WaitForSeconds(ARROW_STEP_TIME / 4);
			
			timerWhite.DOFade(0, ApplyTimeScale(TIMER_FADE_TIME)).WaitForCompletion();
            // Red starts 0.25 scaled seconds after white begins fading, so the two overlap.
            timerRed.DOFade(1, ApplyTimeScale(TIMER_FADE_TIME)).SetDelay(ApplyTimeScale(0.25f));

			// Arrow step durations are used as given, without ApplyTimeScale.
			yield return AnimateTimerArrow(87, ARROW_STEP_TIME * 2, Ease.OutQuart);

			yield return carLights.DOFade(0, ApplyTimeScale(CAR_LIGHT_OFF_TIME)).SetEase(Ease.OutCirc).WaitForCompletion();
		}

		/// <summary>
		/// Rotates about z to an absolute angle and yields until the tween completes.
		/// </summary>
		public IEnumerator AnimateTimerArrow(float angleDeg, float time, Ease ease)
		{
			yield return timerArrow.transform.DORotateQuaternion(Quaternion.AngleAxis(angleDeg, Vector3.forward), time).SetEase(ease).WaitForCompletion();
		}
		
		public override void ForceFinish()
		{
			base.ForceFinish();

			bgrLightFrame.alpha = 0;
			carLights.SetAlpha(0);
			timerWhite.SetAlpha(0);
			timerRed.SetAlpha(1);
			timerArrow.SetAlpha(1);
			
			carFrontFx.gameObject.SetActive(false);
			DOTween.Kill(timerArrow.transform);
			// The forced end pose puts the arrow at 90 degrees.
			timerArrow.transform.rotation = Quaternion.AngleAxis(90, Vector3.forward);
		}
	}
}
