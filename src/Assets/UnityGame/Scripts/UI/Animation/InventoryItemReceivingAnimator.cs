/*
 * Plays the reveal of one item card: the card shrinks from double size to normal while fading in,
 * and its count badge fades in a third of the way through. Reset jumps straight to that final
 * look.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItemReceivingAnimator : MonoBehaviour
{
	public float duration = 1f;
	public CanvasGroup cardGroup;
	public CanvasGroup countBadge;

	private Sequence m_amination;

	public IEnumerator AnimateCoroutine( int count )
	{
		cardGroup.alpha = 0f;
		cardGroup.transform.localScale = Vector3.one * 2f;
		countBadge.alpha = 0f;

		m_amination = DOTween.Sequence();
		m_amination.Append( cardGroup.transform.DOScale( Vector3.one, duration ).SetEase( Ease.OutQuint ) );
		m_amination.Join( cardGroup.DOFade( 1f, duration ).SetEase( Ease.OutQuint ) );
		// With duration 1, the badge fades in from about 0.33 s to 0.83 s.
		m_amination.Join( countBadge.DOFade( 1f, 0.5f ).SetDelay( duration / 3f ) );
		m_amination.SetUpdate( true );

		yield return m_amination.WaitForCompletion();
		m_amination = null;
	}

	public void Reset()
	{
		StopAllCoroutines();
		cardGroup.alpha = 1f;
		cardGroup.transform.localScale = Vector3.one;
		countBadge.alpha = 1f;
	}
}
