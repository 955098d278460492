/*
 * Hides each listed GameObject while this component is enabled and shows them all again when it is
 * disabled, whatever their earlier state.
 */
using UnityEngine;

public class BlockerDisabler : MonoBehaviour
{
    public GameObject[] disableObjectsOnActivate;

    private void OnEnable()
    {
        EnableObjects(false);
    }

    private void OnDisable()
    {
        EnableObjects(true);
    }

    private void EnableObjects(bool isEnabled)
    {
        for (int i = 0; i < disableObjectsOnActivate.Length; i++)
        {
            disableObjectsOnActivate[i].SetActive(isEnabled);
        }
    }
}
