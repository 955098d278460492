/*
 * Win variant of the finish sequence. Prepare hides the car and flag and collapses the car's
 * scale. AnimateBadge spins and grows the background light alongside the badge, then expands and
 * fades the frame, shrinks the light, brings the car in after a short delay, drops the flag in
 * from 1.25 scale and blinks the car lights. ForceFinish sets all parts to their final visible
 * state.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Context.Finish.Animations
{
	public class FinishWinAnimation : FinishAnimationBase
	{
		private const float CAR_SCALE_TIME = 2f;
        private const float CAR_LIGHT_BLINK_TIME = 0.5f;
        private const float FLAG_FADE_TIME = 1.5f;
		
		[Header("Animation parts")]
		public Image bgrLight;
		public CanvasGroup bgrLightFrame;
		public Image bgrFinishFlag;
		public Image car;
		public Image carLights;
		
		protected override void Prepare()
		{
			car.SetAlpha(0);
			bgrFinishFlag.SetAlpha(0);
            car.transform.localScale = ZeroScale;
		}

		protected override IEnumerator AnimateBadge()
		{
            // Half a turn over twice the badge time, so the spin continues after the badge
            // finishes scaling.
            bgrLight.transform.DORotateQuaternion(Quaternion.AngleAxis(180, Vector3.forward), ApplyTimeScale(BADGE_SCALE_TIME * 2));
            bgrLight.transform.DOScale(1.3f, ApplyTimeScale(BADGE_SCALE_TIME));

            yield return badgeTransform.DOScale(1, ApplyTimeScale(BADGE_SCALE_TIME)).WaitForCompletion();
            bgrLightFrame.transform.DOScale(BADGE_SCALE_TIME, ApplyTimeScale(BADGE_SCALE_TIME));
            bgrLightFrame.DOFade(0, ApplyTimeScale(BADGE_SHIFT_TIME)).SetEase(Ease.OutExpo);
			bgrLight.transform.DOScale(0, ApplyTimeScale(BADGE_SCALE_TIME));

			float carScaleDelay = ApplyTimeScale(0.3f);
			car.transform.DOScale(1, ApplyTimeScale(CAR_SCALE_TIME)).SetEase(Ease.OutSine).SetDelay(carScaleDelay);
			// Scale and fade share delay and duration; only the fade is awaited.
			yield return   car.DOFade(1, ApplyTimeScale(CAR_SCALE_TIME)).SetEase(Ease.OutExpo).SetDelay(carScaleDelay).WaitForCompletion();

			float flagFadeTime = ApplyTimeScale(FLAG_FADE_TIME);
			bgrFinishFlag.transform.localScale = 1.25f * Vector3.one;
			bgrFinishFlag.transform.DOScale(Vector3.one, flagFadeTime).SetEase(Ease.OutExpo);
			bgrFinishFlag.DOFade(1, flagFadeTime);
			
			// Yoyo with 4 loops runs out, in, out, in, so the lights end visible; each leg is
			// 0.125 s at the default time scale.
			yield return carLights.DOFade(0, ApplyTimeScale(CAR_LIGHT_BLINK_TIME)).SetLoops(4, LoopType.Yoyo).WaitForCompletion();
		}

		public override void ForceFinish()
		{
			base.ForceFinish();

			// The forced end hides the light by alpha instead of scaling it to zero.
			bgrLight.SetAlpha(0f);
			bgrLightFrame.alpha = 0;
			bgrFinishFlag.SetAlpha(1);
			bgrFinishFlag.transform.localScale = Vector3.one;
			carLights.SetAlpha(1);
			car.SetAlpha(1);
			car.transform.localScale = Vector3.one;
		}
	}
}
