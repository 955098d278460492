/*
 * Holds traffic spawn settings and picks weighted random car prefabs from the groups selected by a
 * flag mask. GetRandomCarPrefab sums the positive spawn chances of the selected groups through
 * ForGroups, rolls a number within that total, then walks the same groups again in the same order,
 * subtracting chances until the roll reaches zero. Prefab length ranges per group are cached in a
 * dictionary that Initialize fills and GetMinMaxLength fills on first use. Entries that are null
 * or have no prefab are skipped by every loop here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary> Настройки трафика: префабы машин по группам, шансы появления, цвета соперников, дистанции спавна </summary>
[CreateAssetMenu(menuName = "Data/TrafficData")]
public class TrafficData : ScriptableObject
{
    [Flags]
    public enum CarGroup
    {
        None = 0,
        SmallCars = 1,
        FastCars = 2,
        LightTrucks = 4,
        HeavyTrucks = 8,
        PoliceCars = 16,
        /// <summary>
        /// Any leaves out PoliceCars, so a mask of Any never yields a police car; police must be
        /// requested with their own flag.
        /// </summary>
        Any = SmallCars | FastCars | LightTrucks | HeavyTrucks
    }

    [Serializable]
    public class CarData
    {
        public BaseCar prefab;
        /// <summary>
        /// Relative weight among all entries of the selected groups; zero or negative removes the
        /// entry from random picks.
        /// </summary>
        public float spawnChance = 1f;
        /// <summary>
        /// A value above zero is returned as the speed limit; zero or less leaves police cars to
        /// draw from policeCarsSpeed and other cars with no limit.
        /// </summary>
        public float speedLimitKPH;
        public Color[] colors;
    }

    public CarData[] smallCars = new CarData[0];
    public CarData[] fastCars = new CarData[0];
    public CarData[] lightTrucks = new CarData[0];
    public CarData[] heavyTrucks = new CarData[0];
    public CarData[] policeCars = new CarData[0];

    public Color[] rivalCarsColors = new Color[] { Color.red, Color.blue, Color.yellow, Color.green, Color.white, Color.black };

    public int maxCarsInRace = 40;
    public int leftCarsDownSpawnChance = 15;
    public int spawnChanceValue = 50;
    public RangeF policeCarsSpeed = new RangeF(90f, 130f);
    public RangeF freeLaneLength = new RangeF(100f, 300f);
    public RangeF prevFreeLaneLength = new RangeF(30f, 60f);
    public float betweenCarsDist = 6f;
    public float copSpawnDistFactor = 1f;
    public float despawnDistanceFromSpawnLine = 20f;

    /// <summary>
    /// Keys are single groups only, filled by Initialize from the five arrays.
    /// </summary>
    private readonly Dictionary<CarGroup, RangeF> m_lengths = new Dictionary<CarGroup, RangeF>();

    public void Initialize()
    {
        m_lengths.Clear();
        m_lengths[CarGroup.SmallCars] = CalcMinMaxLength(smallCars);
        m_lengths[CarGroup.FastCars] = CalcMinMaxLength(fastCars);
        m_lengths[CarGroup.LightTrucks] = CalcMinMaxLength(lightTrucks);
        m_lengths[CarGroup.HeavyTrucks] = CalcMinMaxLength(heavyTrucks);
        m_lengths[CarGroup.PoliceCars] = CalcMinMaxLength(policeCars);
    }

    public RangeF GetMinMaxLength(CarGroup group)
    {
        RangeF range;
        // The cache is rebuilt only when empty, so array edits made after the first fill are seen
        // only after calling Initialize again.
        if (m_lengths.Count == 0)
        {
            Initialize();
        }
        // Combined masks such as Any or None are not keys, so they return a 0..0 range.
        return m_lengths.TryGetValue(group, out range) ? range : new RangeF(0f, 0f);
    }

    /// <summary> Случайный префаб из групп маски с учётом шансов появления </summary>
    public BaseCar GetRandomCarPrefab(CarGroup mask, out float? speedLimit, out Color? color)
    {
        speedLimit = null;
        color = null;

        float total = 0f;
        // Negative chances count as zero here, matching the skip of non-positive entries in the
        // second pass.
        ForGroups(mask, data => total += Mathf.Max(0f, data.spawnChance));
        if (total <= 0f)
        {
            return null;
        }

        // Example: chances 1 and 3 give total 4; a roll of 2.5 leaves 1.5 after the first entry
        // and -1.5 after the second, so the second is chosen.
        float roll = UnityEngine.Random.Range(0f, total);
        CarData chosen = null;
        ForGroups(mask, data =>
        {
            if (chosen != null || data.spawnChance <= 0f)
            {
                return;
            }
            roll -= data.spawnChance;
            if (roll <= 0f)
            {
                chosen = data;
            }
        });
        // Fallback for float rounding leaving the roll slightly above zero after every entry; it
        // takes the last positive entry, and one exists because total was above zero.
        if (chosen == null)
        {
            ForGroups(mask, data => { if (data.spawnChance > 0f) chosen = data; });
        }

        // The entry's own limit takes precedence; the police speed range applies only when no
        // limit is set.
        if (chosen.speedLimitKPH > 0f)
        {
            speedLimit = chosen.speedLimitKPH;
        }
        else if (IsInGroup(chosen, policeCars))
        {
            speedLimit = policeCarsSpeed.GetRandom();
        }
        if (chosen.colors != null && chosen.colors.Length > 0)
        {
            // The integer overload excludes the upper bound, so the index stays within the array.
            color = chosen.colors[UnityEngine.Random.Range(0, chosen.colors.Length)];
        }
        return chosen.prefab;
    }

    private void ForGroups(CarGroup mask, Action<CarData> action)
    {
        ForGroup(mask, CarGroup.SmallCars, smallCars, action);
        ForGroup(mask, CarGroup.FastCars, fastCars, action);
        ForGroup(mask, CarGroup.LightTrucks, lightTrucks, action);
        ForGroup(mask, CarGroup.HeavyTrucks, heavyTrucks, action);
        ForGroup(mask, CarGroup.PoliceCars, policeCars, action);
    }

    /// <summary>
    /// Applies the action only when the group's flag is in the mask, and only to entries that have
    /// a prefab.
    /// </summary>
    private static void ForGroup(CarGroup mask, CarGroup group, CarData[] cars, Action<CarData> action)
    {
        if ((mask & group) == 0 || cars == null)
        {
            return;
        }
        for (int i = 0; i < cars.Length; i++)
        {
            if (cars[i] != null && cars[i].prefab != null)
            {
                action(cars[i]);
            }
        }
    }

    private static bool IsInGroup(CarData data, CarData[] group)
    {
        // CarData does not override Equals, so this matches the exact instance from
        // GetRandomCarPrefab, not an equal copy in another group.
        return group != null && Array.IndexOf(group, data) >= 0;
    }

    private static RangeF CalcMinMaxLength(CarData[] cars)
    {
        // min starts at float.MaxValue so the first length replaces it; with no usable entries it
        // stays above max.
        float min = float.MaxValue, max = 0f;
        if (cars != null)
        {
            for (int i = 0; i < cars.Length; i++)
            {
                if (cars[i] == null || cars[i].prefab == null)
                {
                    continue;
                }
                float length = cars[i].prefab.length;
                min = Mathf.Min(min, length);
                max = Mathf.Max(max, length);
            }
        }
        // An empty or prefab-less group yields 0..0 instead of the MaxValue..0 sentinel pair.
        return min > max ? new RangeF(0f, 0f) : new RangeF(min, max);
    }
}
