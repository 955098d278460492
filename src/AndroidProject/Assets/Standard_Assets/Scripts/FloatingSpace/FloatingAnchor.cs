/*
 * Marks the object whose position FloatingOrigin watches, and caches its Transform on the first
 * read so later reads skip the lookup.
 */
using UnityEngine;

[AddComponentMenu("Scripts/FloatingSpace/FloatingAnchor")]
public class FloatingAnchor : MonoBehaviour {
    #region Variables

    private Transform m_cachedTransform = null;

    #endregion

    #region Properties

    public Transform cachedTransform {
        get {
            if (m_cachedTransform == null) m_cachedTransform = transform;
            return m_cachedTransform;
        }
    }

    #endregion
}
