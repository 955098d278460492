using System;
using UnityEngine;

/// <summary> Пересылает события триггера дочернего коллайдера родителю (чекпоинт, точка гонки) </summary>
public class TriggerRedirect : MonoBehaviour
{
    public event Action<Collider> OnTriggerEnterEvent;
    public event Action<Collider> OnTriggerExitEvent;

    void OnTriggerEnter(Collider other)
    {
        if (OnTriggerEnterEvent != null)
        {
            OnTriggerEnterEvent(other);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (OnTriggerExitEvent != null)
        {
            OnTriggerExitEvent(other);
        }
    }
}
