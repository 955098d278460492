/*
 * Looks up database items for the rest of the game by asking two dictionary managers in turn: the
 * Mivatro manager first, then the XML manager only when the first returns null. Both managers are
 * found in the scene on first use and cached in fields. Single-item lookups, list queries and the
 * two aggregate helpers all go through this same fallback, and the aggregates fold the QueryAll
 * result pairwise.
 */
using DB.Meta;
using ZalviRel;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DB 
{
    public class BaseModel : MonoBehaviour
    {
        // Managers
        private XMLDictionariesManager m_xmlDBManager;
        private MivatroDictionariesManager m_mivatroDBManager;

        /// <summary>
        /// Both getters search the scene only while the cached field is null, so a destroyed
        /// manager, which Unity compares equal to null, is looked up again.
        /// </summary>
        XMLDictionariesManager xmlDBManager {
            get {
                if (m_xmlDBManager == null) {
                    m_xmlDBManager = FindObjectOfType<XMLDictionariesManager>();
                }
                return m_xmlDBManager;
            }
        }

        MivatroDictionariesManager mivatroDBManager {
            get {
                if (m_mivatroDBManager == null) {
                    m_mivatroDBManager = FindObjectOfType<MivatroDictionariesManager>();
                }
                return m_mivatroDBManager;
            }
        }

        public UpgradeDataMivatro carUpgrades
        {
            get
            {
                return mivatroDBManager.upgrades;
            }
        }

        public T GetById<T>(int id) where T : class, IDbItem 
        {
            var res = FindById<T>(id);

            return res;  
        }

        public T FindById<T>(int id) where T : class, IDbItem 
        {
            var res = mivatroDBManager.Get<T>(id);

            // Falls back to XML by matching id, e.g. id 12 absent from the Mivatro data is then
            // searched among the XML items.
            if (res == null) {
                res = xmlDBManager.Get<T>(x => x.id == id);
            }
            
            return res;
        }

		public T Get<T>(Func<T, bool> predicat) where T : class, IDbItem
		{
			var res = mivatroDBManager.Get<T>(predicat);

			if (res == null)
			{
				res = xmlDBManager.Get<T>(predicat);
			}

			return res;
		}

		public List<T> QueryAll<T>() where T : class, IDbItem
		{
			var res = mivatroDBManager.QueryAll<T>();

			// Only null, not an empty list, triggers the fallback, so an empty Mivatro list is
			// returned as is.
			if (res == null)
			{
				res = xmlDBManager.QueryAll<T>();
			}

			return res;
		}

        public T Aggregate<T>(Func<T, T, T> aggregateFucn) where T : class, IDbItem
        {
            var items = QueryAll<T>();

            if (items.Count == 0)
            {
                return null;
            }

            // Seeds with the first item and folds the rest left to right: items A, B, C give
            // f(f(A,B),C), and a single item is returned unchanged.
            var aggregatedRes = items[0];

            for(var i = 1; i < items.Count; i++)
            {
                var item = items[i];
                aggregatedRes = aggregateFucn(aggregatedRes, item);
            }

            return aggregatedRes;
        }

        public T FilteredAggregate<T>(Predicate<T> filterFunc, Func<T, T, T> aggregateFucn) where T : class, IDbItem
        {
            var items = QueryAll<T>();

            if (items.Count == 0)
            {
                return null;
            }

            // Starts as null so the first item passing the filter becomes the seed; if no item
            // passes, null is returned even though the list was not empty.
            T aggregatedRes = null;

            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (filterFunc(item))
                {
                    if (aggregatedRes == null)
                    {
                        aggregatedRes = item;
                    }
                    else
                    {
                        aggregatedRes = aggregateFucn(aggregatedRes, item);
                    }
                }
            }

            return aggregatedRes;
        }
    }
}
