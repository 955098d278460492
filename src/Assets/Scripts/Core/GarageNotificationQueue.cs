/*
 * Shows at most one garage notifier at a time, picked by its order in priorityQueue. Awake
 * activates each listed object, takes its IGarageNotifier and switches it to MANUAL mode so it
 * stops refreshing itself. UpdateState then hides every notifier and lets them update in list
 * order until the first one reports something, which leaves the later ones hidden.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Utils.Timers;

public class GarageNotificationQueue : MonoBehaviour
{
    public List<GameObject> priorityQueue = new List<GameObject>();
    
    private readonly List<IGarageNotifier> m_garageNotifiers = new List<IGarageNotifier>();
    private readonly RareUpdate m_rareUpdate = new RareUpdate(3f);
    
    #region Unity methods

    private void Awake()
    {
        foreach (var notificationGo in priorityQueue)
        {
            if (notificationGo == null)
            {
                continue;
            }
            
            // Activating the object runs the notifier's own Awake, so its dependencies are
            // resolved before this queue drives it.
            notificationGo.SetActive(true);
            
            var notifier = notificationGo.GetComponent<IGarageNotifier>();
            if (notifier == null)
            {
                continue;
            }

            notifier.SetUpdateStateMode(GarageNotifierUpdateStateMode.MANUAL);
            m_garageNotifiers.Add(notifier);
        }
    }

    private void OnEnable()
    {
        m_rareUpdate.Reset(-1f);
        // Deferred one frame so that GarageNotifier.OnEnable, which hides its bodies, has already
        // run and cannot clear the result.
        StartCoroutine(CoroutineUtilities.CallOnNextFrame(UpdateState));
    }

    private void Update()
    {
        if (m_rareUpdate.IsReady(Time.deltaTime))
        {
            UpdateState();
        }
    }
    
    #endregion

    private void UpdateState()
    {
        bool hasState = false;

        foreach (var notifier in m_garageNotifiers)
        {
            notifier?.Hide();

            if (hasState)
            {
                continue;
            }
            
            if (!notifier.UpdateState())
            {
                continue;
            }

            hasState = true;
        }
    }
}
