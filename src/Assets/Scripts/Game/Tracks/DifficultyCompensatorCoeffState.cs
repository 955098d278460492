/*
 * A serializable pair of a compensator coefficient value and an integer counter.
 */
using System;

[Serializable]
public struct DifficultyCompensatorCoeffState
{
    public float value;
    public int counter;
}
