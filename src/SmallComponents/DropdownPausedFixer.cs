/*
 * In Awake, adds an EventTrigger to this object with a Select entry that calls Fix. When the
 * dropdown is selected while the time scale is exactly zero, Fix destroys its child named
 * "Dropdown List"; at any other time scale it does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.UI;

/// <summary>
/// Компонент исправляет следующую ошибку - при раскрытии дропдауна игра не ушла с паузы
/// 
/// Вешать на объект дропдауна
/// </summary>
class DropdownPausedFixer : MonoBehaviour
{
    void Awake()
    {
        // Adds a new EventTrigger even when the object already has one.
        EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
        EventTrigger.TriggerEvent eventTrigger = new EventTrigger.TriggerEvent();
        eventTrigger.AddListener((eventData) => { Fix(eventData); });
        EventTrigger.Entry entry = new EventTrigger.Entry { callback = eventTrigger, eventID = EventTriggerType.Select };
        // Makes sure the list exists before the entry is added.
        if (trigger.triggers == null)
        {
            trigger.triggers = new System.Collections.Generic.List<EventTrigger.Entry>();
        }

        trigger.triggers.Add(entry);
    }

    public void Fix(BaseEventData eventData)
    {
        if (Time.timeScale == 0.0f)
        {
            // Transform.Find with a plain name searches only the direct children.
            Transform dropdown = transform.Find("Dropdown List");
            if (dropdown != null)
            {
                Destroy(dropdown.gameObject);
            }
        }
    }
}
