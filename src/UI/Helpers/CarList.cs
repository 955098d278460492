/*
 * Fills a parent transform with pooled car choice cards, one for each car. Fill releases the
 * earlier cards and takes every visible car, plus hardcoded cars when asked. It sorts them by
 * their sort value, lets an optional filter edit the list in place, and then links one card to
 * each car that remains. Clear returns all cards to the pool.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using UI.Templates;
using Utils.UI;
using UnityEngine;

namespace UI.Helpers
{
	public class CarList
	{
		TemplatePool<CarChoiceCard> m_cardsPool;

		public CarList(CarChoiceCard template)
		{
			m_cardsPool = new TemplatePool<CarChoiceCard>(template);
		}

		public void Fill(Transform parent, ContextOwner owner, bool includeHardCodedCars, Action<PlayerCarMetaMivatro> onToggle = null, Action<CarChoiceCard> setupCard = null, Action<List<PlayerCarMetaMivatro>> filter = null)
		{
			m_cardsPool.DisableAllAndMarkAsReusable();

			// A car is included when it is visible, or when it is hardcoded and
			// includeHardCodedCars is true, because && binds tighter than ||.
			var list = CarServiceManager.allCars.FindAll(car => car.isVisible || includeHardCodedCars && car.isHardCodedCar);
			list.Sort((a, b) =>
			{
				return a.sort.CompareTo(b.sort);
			});

			// The filter receives the sorted list and may remove or reorder entries before any
			// card is made.
			filter.SafeCall(list);

			for (int i = 0; i < list.Count; i++) {
				var card = m_cardsPool.Get();
				// Each reused card is reset before it is parented and linked to its car.
				card.Reset();
				card.transform.SetParent(parent, false);
				card.gameObject.SetActive(true);

				card.LinkToCar(list[i]);

				if (onToggle != null)
					card.CarToggledOnEvent += onToggle;

				setupCard.SafeCall(card);
			}
		}

		public void Clear()
		{
			m_cardsPool.ReleaseAll();
		}
	}
}
