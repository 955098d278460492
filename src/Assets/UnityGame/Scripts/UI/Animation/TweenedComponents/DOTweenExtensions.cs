/*
 * Adds a DOFade for TextMeshProUGUI that tweens its alpha, with the text as the target so that
 * killing tweens on it stops this one.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Core;
using TMPro;
using UnityEngine;

public static class DOTweenExtensions
{
	public static Tweener DOFade(this TextMeshProUGUI target, float endValue, float duration)
	{
		return DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration)
			.SetTarget(target);
	}
}
