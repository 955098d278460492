/*
 * Base for components that must move when the world origin shifts. Each instance creates one
 * linked-list node once and keeps it for its lifetime, handing it to FloatingOrigin on enable and
 * taking it back on disable, so subclasses only implement OnChangeWorldOrigin.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
public abstract class FloatingObject : MonoBehaviour {

    #region Variables

    private LinkedListNode<FloatingObject> m_node;

    #endregion

    #region Public methods  

    /// <summary>
    /// Функция вызывается при перемещении начала координат
    /// </summary>
    /// <param name="originOffset">Смещение мира</param>
    public abstract void OnChangeWorldOrigin(Vector3 originOffset);

    #endregion

    #region Unity events

    protected virtual void OnEnable() {
        if (m_node == null) {
            m_node = new LinkedListNode<FloatingObject>(this);
        }
        FloatingOrigin.Register(m_node);
    }

    protected virtual void OnDisable() {
        if (m_node != null) {
            FloatingOrigin.Unregister(m_node);
        }
    }

    #endregion
}
