/*
 * Builds, at construction, the ids of visible cars in ascending sort order, optionally falling
 * back to the lowest-sort car when none is visible; Shift then cycles through these ids with
 * wrap-around.
 */
using System.Collections.Generic;
using DB.Meta;

namespace DynamicModels.Details
{
    public class AvailableCarList
    {
        List<int> m_allCarsIds = new List<int>();

        public AvailableCarList(bool addDefaultCarIfEmpty)
        {
            m_allCarsIds.Clear();

            var meta = new List<PlayerCarMetaMivatro>(CarServiceManager.allCars);
            meta.Sort((PlayerCarMetaMivatro first, PlayerCarMetaMivatro second) => first.sort.CompareTo(second.sort));

            // Taken before the visibility filter, so the fallback car may be hidden; an empty
            // allCars makes this index throw.
            PlayerCarMetaMivatro firstUnlockedCarMeta = meta[0];

            for (int i = 0, count = meta.Count; i < count; i++)
            {
                var carMeta = meta[i];
                if (carMeta.isVisible)
                    m_allCarsIds.Add(carMeta.id);
            }

            if(m_allCarsIds.Count == 0 && addDefaultCarIfEmpty)
                m_allCarsIds.Add(firstUnlockedCarMeta.id);
        }

        public List<int> carsIds
        {
            get { return m_allCarsIds; }
        }

        public int count
        {
            get { return carsIds.Count; }
        }

        public bool CheckId(int carId)
        {
            return m_allCarsIds.FindIndex(id => id == carId) != -1;
        }

        public int Shift(int carId, int indexShift)
        {
            int totalCount = m_allCarsIds.Count;

            if(totalCount == 0)
                return carId;

            // Any shift becomes positive: with 5 cars, -7 gives -2 + 5 = 3, so from index 1 the
            // result is (1 + 3) % 5 = 4. An id not in the list has index -1, so a shift of 1 lands
            // on index 0.
            indexShift = indexShift % totalCount + totalCount;
            int baseIndex = m_allCarsIds.IndexOf(carId);
            int finalIndex = (baseIndex + indexShift) % (totalCount);

            return m_allCarsIds[finalIndex];
        }
    }
}
