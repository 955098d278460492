/*
 * Holds a list of weighted generator items. It reports one item's share of the total chance as a
 * percentage, and the reduced index count comes from IndexGenerator.
 */
using System;
using System.Collections.Generic;
using ZalviRel;
using System.Linq;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class GeneratorCell
    {
        public List<GenItem> items;

        public int CalcIndexCount()
        {
            return CalcIndexCount(items);
        }

        /// <summary>
        /// An index out of range gives 0. Otherwise the result is the item's chance divided by the
        /// sum of all chances, times 100: chances 1 and 3 give 75 for index 1. A zero-chance item
        /// returns 0 without dividing.
        /// </summary>
        public float CalcChance(int indexItem)
        {
            if (indexItem < 0 || indexItem >= items.Count)
                return 0f;

            int totalChance = 0;
            int chance = 0;
            for(int i = 0; i < items.Count; i++)
            {
                GenItem item = items[i];
                totalChance += item.chance;
                if (i == indexItem)
                    chance = item.chance;
            }

            return (chance > 0 ? (float)chance/(float)totalChance : 0f) * 100f;
        }

        public static int CalcIndexCount(List<GenItem> items)
        {
            int reducedIndex;
            // The reduced index written to the out parameter is discarded; only the reduced size
            // is returned.
            return IndexGenerator.GetReducedSizeForChanceArray(Array.ConvertAll(items.ToArray(), i => i.chance), out reducedIndex);
        }
    }
}
