/*
 * Holds a static flag that SetOn raises. SetupSummaryAndResetCheat passes the summary to
 * SetupSummary and then clears the flag, so each raise covers one summary.
 */
using DB;
using DB.Meta;
using DB.Enums;
using DI;
using DynamicModels;
using DynamicModels.Data;
using SelectTuning;
using UnityEngine;

namespace Cheats
{
    public static class RichRaceSummaryCheat
    {
        public static bool isOn { get; private set; }

        public static void SetOn()
        {
            isOn = true;
        }

        public static void SetupSummaryAndResetCheat(RaceSummary summary)
        {
            SetupSummary(summary);
            isOn = false;
        }

        public static void SetupSummary(RaceSummary summary)
        {
        }
    }
}
