/*
 * Maps VIP level ids 1, 2 and 3 to bronze, silver and gold.
 */
using UnityEngine;
using DB;

namespace DB.Meta
{
    public static class VIPLevelsMetaExt
    {
        public static bool IsGold(this VIPLevelsMetaMivatro vip)
        {
            return vip.id == 3;
        }

        public static bool IsSilver(this VIPLevelsMetaMivatro vip)
        {
            return vip.id == 2;
        }

        public static bool IsBronze(this VIPLevelsMetaMivatro vip)
        {
            return vip.id == 1;
        }

        public static bool IsValid(this VIPLevelsMetaMivatro vip)
        {
            // Only this check tolerates null; the others read vip.id directly.
            return vip != null && (vip.id >= 1) && (vip.id <= 3);
        }
    }
}
