/*
 * Keeps the scene near the coordinate origin. Each LateUpdate it reads the anchor's horizontal
 * position, and once that passes the threshold it moves the anchor back by that vector and tells
 * every registered FloatingObject to shift by the same amount. The single instance is found lazily
 * by the instance property, which also runs Init to find the anchor and create the object list, so
 * Register and floatingOffset can be used before this component's own events run. floatingOffset
 * sums every shift made, while wasOriginChanged holds only this frame's shift.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Scripts/FloatingSpace/FloatingOrigin")]
public class FloatingOrigin : MonoBehaviour {
    #region Variables

    [SerializeField]
    private FloatingAnchor m_anchor;

    [SerializeField]
    private float m_threshold = 100.0f;

    /// <summary>
    /// Reset to zero at the start of every LateUpdate, so it is non-zero only in a frame where a
    /// shift happened.
    /// </summary>
    private Vector3 m_wasOriginChanged = Vector3.zero;
    private Vector3 m_floatingOffset = Vector3.zero;

    private LinkedList<FloatingObject> m_floatingObjects;

    private static FloatingOrigin m_instance = null;
    #endregion

    #region Variables

    public FloatingAnchor anchor {
        get { return m_anchor; }
        set { m_anchor = value; }
    }

    public static Vector3 floatingOffset {
        get { return instance.m_floatingOffset; }
    }

    /// <summary>
    /// Регистрация объектов, реагирующих на сдвиг системы отсчёта.
    /// </summary>
    /// <param name="node">Node of the object to add to the floating origin hierarchy.</param>
    public static void Register(LinkedListNode<FloatingObject> node) {
        FloatingOrigin origin = instance;
        if (origin) {
            origin.m_floatingObjects.AddLast(node);
        }
    }

    public static void Unregister(LinkedListNode<FloatingObject> node) {
        if (instance) {
            instance.m_floatingObjects.Remove(node);
        }
    }

    /// <summary>
    /// Сдвиг начала координат в текущем кадре
    /// </summary>
    public static Vector3 wasOriginChanged
    {
        get {
            // Unlike floatingOffset, this does not search the scene; it returns zero until the
            // instance has been found.
            if (m_instance == null) return Vector3.zero;
            return m_instance.m_wasOriginChanged;
       }
    }

    private static FloatingOrigin instance {
        get {
            if (m_instance == null) {
                m_instance = FindObjectOfType(typeof(FloatingOrigin)) as FloatingOrigin;
                if (m_instance) {
                    m_instance.Init();
                }
            }
            return m_instance;
        }
    }
    #endregion

    #region Unity events

    private void Init() {
        m_anchor = FindObjectOfType(typeof(FloatingAnchor)) as FloatingAnchor;

        m_floatingObjects = new LinkedList<FloatingObject>();
    }

    private void LateUpdate() {
        m_wasOriginChanged = Vector3.zero;

        if (!m_anchor)
                return;

        Vector3 fixedPosition = m_anchor.cachedTransform.position;
        // Height is dropped so only horizontal distance counts; with the default threshold of 100,
        // an anchor at (80, 500, 70) has squared distance 6400+4900=11300 > 10000, so the world
        // shifts by (80, 0, 70).
        fixedPosition.y = 0;
        if (fixedPosition.sqrMagnitude > m_threshold * m_threshold) {
            DoChangeOrigin(fixedPosition);
            m_anchor.cachedTransform.position -= fixedPosition;
        }
    }

    private void DoChangeOrigin(Vector3 origin)
    {
        m_floatingOffset += origin;

        m_wasOriginChanged = origin;
        foreach (FloatingObject item in m_floatingObjects) {
            item.OnChangeWorldOrigin(origin);
        }
    }
    #endregion
}
