using System.Collections.Generic;
using UnityEngine;

//This class triggers an event when the drag speed exceeds a threshold
//It is not dependent on the frame rate, since it tries to estimate average drag speed integrating the mouse movements
public class TimeToDragIntegrator
{
    /// <summary>
    /// (time, squared drag) samples in arrival order, with the oldest at index 0.
    /// </summary>
    private List<Tuple<float, float>> m_timeToDragIntegrationList;

    private float m_triggeringTimeThreshold;
    private float m_triggeringSqrDragDistanceThreshold;
    private float m_currentlyIntegratedTime;
    private float m_currentlyIntegratedSqrDrag;

    public TimeToDragIntegrator(float triggeringTimeThreshold, float triggeringSqrDragDistanceThreshold)
    {
        m_triggeringTimeThreshold = triggeringTimeThreshold;
        m_triggeringSqrDragDistanceThreshold = triggeringSqrDragDistanceThreshold;
        m_timeToDragIntegrationList = new List<Tuple<float, float>>(20);
        m_currentlyIntegratedTime = 0;
    }

    //triggers when drag threshold is exceeded
    public event System.Action DragTriggerEvent;

    public void AddTimedDrag(float time, float sqrDrag)
    {
        m_timeToDragIntegrationList.Add(new Tuple<float, float>() { first = time, second = sqrDrag });
        m_currentlyIntegratedTime += time;
        m_currentlyIntegratedSqrDrag += sqrDrag;
        // Drops the oldest samples until the summed time fits inside the time threshold, so the
        // sum covers only the most recent window. The Count check ends the loop if float error
        // leaves positive time with no samples left.
        while (m_currentlyIntegratedTime > m_triggeringTimeThreshold && m_timeToDragIntegrationList.Count > 0)
        {
            var firstSubtrahend = m_timeToDragIntegrationList[0];
            m_timeToDragIntegrationList.RemoveAt(0);
            m_currentlyIntegratedTime -= firstSubtrahend.first;
            m_currentlyIntegratedSqrDrag -= firstSubtrahend.second;
        }
        // Everything resets after firing, so the event fires again only once new drag builds up
        // past the threshold.
        if (m_currentlyIntegratedSqrDrag > m_triggeringSqrDragDistanceThreshold)
        {
            DragTriggerEvent.SafeCall();
            m_currentlyIntegratedTime = 0;
            m_currentlyIntegratedSqrDrag = 0;
            m_timeToDragIntegrationList.Clear();
        }
    }
}
