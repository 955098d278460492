/*
 * Exposes this object's Canvas through a property, which stays null until Start has run.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasScaler))]
public class ReferenceCanvasScaler : MonoBehaviour
{
    public Canvas canvas
    {
        get;
        private set;
    }

    private void Start()
    {
        canvas = GetComponent<Canvas>();
    }
}
