/*
 * Formats a coefficient's value, or a saved state's value, with one decimal place in the current
 * culture. Example: 2.46 gives "2.5".
 */
using UnityEngine;

public static class DifficultyCompensatorExt {
    public static string ToQuantizedValueString(this DifficultyCompensatorCoeff coeff) {
        return coeff.value.ToString("F1");
    }

    public static string ToQuantizedValueString(this DifficultyCompensatorCoeffState state) {
        return state.value.ToString("F1");
    }
}
