/*
 * Orders the radars of cars behind the player on each call. Radars not behind the player get alpha
 * 0, and the rest are sorted nearest first and faded by rank. The nearest three are nudged apart
 * when their across-track distances are closer than OVERLAP_DISTANCE. State lives in one static
 * list that each call clears and refills.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace UI.SmallComponents
{
    public class RadarsArranger
    {
        private const int MAX_CARS_ON_RADAR = 3;
        private const float OVERLAP_DISTANCE = 5f;
        private static List<RadarStateInfo> s_activeStates = new List<RadarStateInfo>(10);

        public static void Arrange(List<BaseRadar> radars)
        {
            CollectActiveRadarsAndSortByDistance(radars);
            UpdateActiveRadarsAlpha();
            int maxToCheck = Math.Min(MAX_CARS_ON_RADAR, s_activeStates.Count);
            MoveIfOverlap(maxToCheck);
        }

        private static void UpdateActiveRadarsAlpha()
        {
            float alpha = 1f;
            for (int i = 0; i < s_activeStates.Count; i++)
            {
                var state = s_activeStates[i];
                state.radar.alpha = alpha;
                // Ranks fade to 1, 2/3 and 1/3, then to 0 for the fourth and later radars.
                alpha = Mathf.Clamp01(alpha - 1f / 3f);
            }
        }

        private static void CollectActiveRadarsAndSortByDistance(List<BaseRadar> radars)
        {
            s_activeStates.Clear();
            foreach (var radar in radars)
            {
                var info = radar.UpdatePosition();
                if (info.isBehidPlayer)
                {
                    s_activeStates.Add(info);
                }
                else
                {
                    info.radar.alpha = 0f;
                }
            }
            // The difference is rounded, so distances less than half a unit apart, such as 2.3 and
            // 2.6, compare as equal.
            s_activeStates.Sort((s1, s2) => Mathf.RoundToInt(s1.distanceToPlayerCar - s2.distanceToPlayerCar));
        }

        private static bool IsOverlap(RadarStateInfo s1, RadarStateInfo s2)
        {
            return Mathf.Abs(s1.acrossDistanceToPlayerCar - s2.acrossDistanceToPlayerCar) < OVERLAP_DISTANCE;
        }

        private static void MoveIfOverlap(int n)
        {
            for (int i = 0; i < n; i++)
            {
                for (int k = i + 1; k < n; k++)
                {
                    var s1 = s_activeStates[i];
                    var s2 = s_activeStates[k];

                    if (IsOverlap(s1, s2))
                    {
                        // The nearer radar of the pair is moved, and pairs among the radars before
                        // it are checked again.
                        s1.radar.MoveOnOverlap();
                        MoveIfOverlap(i);
                    }
                }
            }
        }
    }
}
