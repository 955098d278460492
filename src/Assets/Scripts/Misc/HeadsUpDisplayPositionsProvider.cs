/*
 * Exposes two scene Transforms for the health and speedometer display positions.
 */
using UnityEngine;

public class HeadsUpDisplayPositionsProvider : MonoBehaviour
{
    public Transform healthDisplayPosition;
    public Transform speedometerDisplayPosition;
}
