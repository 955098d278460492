/*
 * Holds the number of values of enum T, computed once per T on first use; a T that is not an enum
 * throws at that first use.
 */
using System;

public static class ENUM<T> where T : struct
{
    public static readonly int COUNT = Enum.GetValues(typeof(T)).Length;
}
