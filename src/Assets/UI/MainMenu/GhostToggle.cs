/*
 * Keeps a toggle in step with FreeRaceManager.showGhost: the value is read on enable and written
 * back whenever the toggle changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class GhostToggle : MonoBehaviour
{
    public Toggle toggle;

    void OnEnable()
    {
        ToggleValue(FreeRaceManager.showGhost);
    }

    public void ToggleValue(bool value)
    {
        FreeRaceManager.showGhost = value;

        UIUtils.SetActive(toggle, true);

        if (toggle != null && toggle.isOn != value)
            toggle.isOn = value;
    }
}
