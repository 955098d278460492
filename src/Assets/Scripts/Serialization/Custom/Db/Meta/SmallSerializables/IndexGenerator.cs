/*
 * Hands out item indices in shuffled batches whose proportions follow the items' chances, so each
 * full bag holds every index in its exact share. Chances are copied from GenItem lists, with null
 * items and negative values turned into zero, and are reduced by their greatest common divisor
 * before the bag is filled, which keeps the bag small. GenerateNext pops from the end of the bag
 * and refills it when empty. ActualizeOrInit throws the bag away only when the chance list
 * actually changed, so a bag in progress survives unchanged data.
 */
using System;
using System.Collections.Generic;

namespace DB.Meta.SmallSerializables
{
    // Мешок индексов: каждый индекс кладётся столько раз, сколько весит его шанс, и выдаётся в случайном порядке
    [Serializable]
    public class IndexGenerator
    {
        public List<int> chances = new List<int>();
        public List<int> bag = new List<int>();

        /// <summary>
        /// Replaces the chances and empties the bag; the new bag is built on the next GenerateNext.
        /// </summary>
        public void Init(List<GenItem> items)
        {
            chances = GetChances(items);
            bag.Clear();
        }

        /// <summary>
        /// Returns true when the chances were replaced. The comparison is by position, so [2,4]
        /// against [4,2] counts as changed, and a null stored list always counts as changed.
        /// </summary>
        public bool ActualizeOrInit(List<GenItem> items)
        {
            List<int> actual = GetChances(items);
            if (chances != null && chances.Count == actual.Count)
            {
                bool same = true;
                for (int i = 0; i < actual.Count; i++)
                {
                    if (chances[i] != actual[i])
                    {
                        same = false;
                        break;
                    }
                }
                if (same)
                {
                    return false;
                }
            }

            chances = actual;
            // A fresh list is assigned rather than cleared, so a list shared elsewhere is left
            // untouched.
            bag = new List<int>();
            return true;
        }

        public int GenerateNext()
        {
            if (bag == null)
            {
                bag = new List<int>();
            }

            if (bag.Count == 0)
            {
                Refill();
            }

            if (bag.Count == 0)
            {
                // -1 means there are no items or every chance is zero.
                return -1;
            }

            // Taking the last element avoids shifting the list; the bag is already shuffled, so
            // the order stays random.
            int last = bag.Count - 1;
            int index = bag[last];
            bag.RemoveAt(last);
            return index;
        }

        // size of the bag for the chances reduced by their greatest common divisor (returned as reducedIndex)
        public static int GetReducedSizeForChanceArray(int[] chances, out int reducedIndex)
        {
            // Gcd(0, x) is x, so starting from 0 lets the first positive chance set the divisor.
            // Example: [2,0,4,6] gives divisor 2 and size 1 + 0 + 2 + 3 = 6.
            int divisor = 0;
            for (int i = 0; i < chances.Length; i++)
            {
                if (chances[i] > 0)
                {
                    divisor = Gcd(divisor, chances[i]);
                }
            }

            reducedIndex = divisor;
            if (divisor == 0)
            {
                // No positive chance leaves the divisor at zero, and dividing by it later is
                // avoided.
                return 0;
            }

            int size = 0;
            for (int i = 0; i < chances.Length; i++)
            {
                if (chances[i] > 0)
                {
                    size += chances[i] / divisor;
                }
            }
            return size;
        }

        private void Refill()
        {
            if (chances == null || chances.Count == 0)
            {
                return;
            }

            int divisor;
            int[] array = chances.ToArray();
            GetReducedSizeForChanceArray(array, out divisor);
            // A zero divisor means no positive chance, so the bag stays empty and GenerateNext
            // returns -1.
            if (divisor == 0)
            {
                return;
            }

            for (int i = 0; i < array.Length; i++)
            {
                // Index i goes in chance / divisor times; with [2,0,4,6] the bag is 0, 2, 2, 3, 3,
                // 3 before shuffling.
                for (int n = array[i] / divisor; n > 0; n--)
                {
                    bag.Add(i);
                }
            }

            // Fisher–Yates shuffle; the integer Random.Range excludes its upper bound, so j runs
            // from 0 to i.
            for (int i = bag.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                int tmp = bag[i];
                bag[i] = bag[j];
                bag[j] = tmp;
            }
        }

        private static List<int> GetChances(List<GenItem> items)
        {
            var result = new List<int>(items != null ? items.Count : 0);
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Null items keep their slot with chance zero, so positions still line up with
                    // the item list.
                    result.Add(items[i] != null ? Math.Max(0, items[i].chance) : 0);
                }
            }
            return result;
        }

        /// <summary>
        /// Euclid's algorithm; with a = 0 it returns b, which seeds the divisor loop above.
        /// </summary>
        private static int Gcd(int a, int b)
        {
            while (b != 0)
            {
                int t = a % b;
                a = b;
                b = t;
            }
            return a;
        }
    }
}
