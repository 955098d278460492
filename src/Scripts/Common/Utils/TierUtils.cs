/*
 * Turns a raw number into a bucket label for statistics reporting. Convert takes the first group
 * in the chosen list whose inclusive range holds the value. With a step, it splits that range into
 * step-wide slices and returns the slice containing the value. With step 0, it returns the whole
 * range as "from-to", or "from+" when the range runs to int.MaxValue. Values no group covers, such
 * as negatives, give an empty string.
 */
using System.Collections.Generic;

/// <summary>
/// Converter from original value to Tier/Group of value.
/// </summary>
public static class TierUtils
{
    class TierGroup
    {
        public TierGroup(int rangeFrom, int rangeTo = int.MaxValue, int step = 0)
        {
            this.rangeFrom = rangeFrom;
            this.rangeTo = rangeTo;
            this.step = step;
        }

        public int rangeFrom;
        public int rangeTo;
        public int step; //0 means that a value won't be tiered
    }

    #region Tier Groups

    // all groups are needed to be sorted.
    static List<TierGroup> daysGroups = new List<TierGroup>
    {
        new TierGroup(0, 7, 1), //0
        new TierGroup(8, 21, 2), //1
        new TierGroup(22, 30, 3), //2
        new TierGroup(31, 60, 6), //3
        new TierGroup(61, 74, 7), //4
        new TierGroup(75, 90, 8), //5
        new TierGroup(91, 300, 30), //6
        new TierGroup(301, 700, 50), //7
        new TierGroup(701, int.MaxValue, 0) //8
    };

    /// <summary>
    /// From 180 seconds on, every value gives "180+".
    /// </summary>
    static List<TierGroup> secondsGroups = new List<TierGroup>
    {
        new TierGroup(0, 59, 1), //0
        new TierGroup(60, 119, 2), //1
        new TierGroup(120, 179, 3), //2
        new TierGroup(180, int.MaxValue, 0) //3
    };

    // all other values that are not days and not seconds
    static List<TierGroup> commonGroups = new List<TierGroup>
    {
        new TierGroup(0, 9, 1), //0
        new TierGroup(10, 49, 2), //1
        new TierGroup(50, 99, 50), //2
        new TierGroup(100, 999, 100), //3
        new TierGroup(1000, 9999, 1000), //4
        new TierGroup(10000, 99999, 5000), //5
        new TierGroup(100000, int.MaxValue, 0) //6
    };

    /// <summary>
    /// Every group here has step 0, so money is reported by whole range: 750 gives "501-1000" and
    /// 30000000 gives "25000001+".
    /// </summary>
    static List<TierGroup> moneyGroups = new List<TierGroup>
    {
        new TierGroup(0, 100, 0), //0
        new TierGroup(101, 500, 0), //1
        new TierGroup(501, 1000, 0), //2
        new TierGroup(1001, 5000, 0), //3
        new TierGroup(5001, 20000, 0), //4
        new TierGroup(20001, 50000, 0), //5
        new TierGroup(50001, 100000, 0), //6
        new TierGroup(100001, 250000, 0), //7
        new TierGroup(250001, 500000, 0), //8
        new TierGroup(500001, 1000000, 0), //9
        new TierGroup(1000001, 2000000, 0), //10
        new TierGroup(2000001, 5000000, 0), //11
        new TierGroup(5000001, 10000000, 0), //12
        new TierGroup(10000001, 25000000, 0), //13
        new TierGroup(25000001, int.MaxValue, 0), //14
    };

    #endregion


    #region Converters

    /// <summary>
    /// Example: 45 days falls in 31-60 with step 6, whose slices run 31-36, 37-42, 43-48, so the
    /// result is "43-48".
    /// </summary>
    public static string ConvertDays(int value)
    {
        return Convert(value, daysGroups);
    }

    public static string ConvertSeconds(int value)
    {
        return Convert(value, secondsGroups);
    }

    public static string ConvertCommon(int value)
    {
        return Convert(value, commonGroups);
    }

    public static string ConvertMoney(int value)
    {
        return Convert(value, moneyGroups);
    }

    /// <summary>
    /// Find returns the first matching group, or null when none matches, which the next overload
    /// turns into the empty string.
    /// </summary>
    private static string Convert(int value, List<TierGroup> tierGroup)
    {
        TierGroup tierGroupResult = tierGroup.Find(dg => value >= dg.rangeFrom 
                                                      && value <= dg.rangeTo);
        return Convert(value, tierGroupResult);
    }


    private static string Convert(int value, TierGroup tierGroup)
    {
        if (tierGroup != null)
        {
            return Convert(value, tierGroup.rangeFrom, tierGroup.rangeTo, tierGroup.step);
        }

        return string.Empty;
    }

    /// <summary>
    /// Stepped example: ConvertCommon(37) picks 10-49 with step 2 and walks 10-11, 12-13 and so on
    /// up to 36-37. ConvertCommon(250) gives "200-299". With step 1 a single value gives a label
    /// such as "5-5".
    /// </summary>
    private static string Convert(int value, int rangeFrom = 0, int rangeTo = int.MaxValue, int step = 0)
    {
        if(step <= 0)
        {
            // In the whole-range branch, a value below rangeFrom falls through to the empty
            // result.
            if(value >= rangeFrom)
            {
                if(rangeTo != int.MaxValue)
                {
                    return string.Format("{0}-{1}", rangeFrom, rangeTo);
                }
                else 
                {
                    return string.Format("{0}+", rangeFrom);
                }
            }
        }
        else
        {
            if(value >= rangeFrom && value <= rangeTo)
            {
                for(int i = rangeFrom; i <= rangeTo; i += step)
                {
                    int range_down = i;
                    int range_up = i + step - 1;
                    if(value >= range_down && value <= range_up)
                    {
                        return string.Format("{0}-{1}", range_down, range_up);
                    }
                }
            }
        }

        return string.Empty;
    }

    #endregion
}
