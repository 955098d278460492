/*
 * Reports true only when an Environment instance exists and has night mode enabled.
 */
using UnityEngine;

public class DayNightSwitcher : MonoBehaviour
{
    public bool ShouldBeActive()
    {
        return Environment.instance != null && Environment.instance.NightMode;
    }
}
