/*
 * Tutorial monologue that, on a tap after its animations end, fades the canvas out over
 * fadeOutDuration regardless of time scale and then removes itself from its owner, or removes
 * itself at once when tutorial animations are skipped.
 */
using DG.Tweening;

public class UITutorMonologuePanelContext : MonologueContextBaseImpl
{
	public override void OnTap()
	{
		if (IsAnimationPlaying())
		{
			return;
		}

		if (Tutors.TutorialHelper.IsSkipAnimations())
		{
			owner.UnsafeRemove<UITutorMonologuePanelContext>();
			return;
		}

		//	collapse windows
		AsCanvasGroup().DOFade(0f, fadeOutDuration).SetUpdate(true).OnComplete(() =>
		{
			// remove dialog
			owner.UnsafeRemove<UITutorMonologuePanelContext>();
		});
    }
}
