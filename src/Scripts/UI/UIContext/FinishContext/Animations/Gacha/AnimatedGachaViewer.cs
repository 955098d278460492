/*
 * Adds hide and appear animation to an item viewer. Hide clears items when a list exists, then
 * deactivates the object. PlayAppearAnimation hides the group, activates each item shrinking from
 * 1.25 scale to 1, and yields only until the group fade-in completes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ResultProviders;
using TrackProvider.WorldSettings.TrackLoader;
using UI.Context.Finish.Animations.ItemViewer;
using UnityEngine;

namespace UI.Context.Finish.Animations.Gacha
{
    public class AnimatedGachaViewer : ItemsViewer
    {
        public void Hide()
        {
            if (m_items != null)
            {
                Clear();
            }
            gameObject.SetActive(false);
        }
		
        public IEnumerator PlayAppearAnimation(CanvasGroup gachaGroup, float duration)
        {
            gachaGroup.alpha = 0;
            // With no items the group stays at alpha 0 and the coroutine ends at once.
            if (m_items.Count > 0)
            {
	            Vector3 itemScale = 1.25f * Vector3.one;

	            foreach (var item in m_items)
	            {
		            Transform transform = item.GetTransform();
		            transform.SetActive(true);
		            transform.localScale = itemScale;
		            // Item scale tweens share the fade's duration, so waiting on the fade also
		            // covers them.
		            transform.DOScale(Vector3.one, duration);
	            }

	            yield return gachaGroup.DOFade(1, duration).WaitForCompletion();
            }

        }
    }
}
