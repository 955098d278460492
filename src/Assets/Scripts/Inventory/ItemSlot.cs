/*
 * A UI slot that holds one attached view and tracks whether it is occupied. Init re-parents and
 * sizes the slot, AttachChild places a view in it at 0.7 scale and marks it taken, and Free
 * destroys the children and marks it free. rectTransform is cached in Awake, so these calls rely
 * on Awake having already run.
 */
using UnityEngine;

public class ItemSlot : MonoBehaviour
{
    public const float ATTACHED_SCALE = 0.7f;
    [HideInInspector]
    public RectTransform rectTransform;

    bool m_isFree = true;
    
    public bool isFree => m_isFree;

    void Awake() {
        rectTransform = GetComponent<RectTransform>();
    }

    public void Init(Transform newParent, Vector2 newSize) {
        rectTransform.SetParent(newParent);
        rectTransform.SetLocalZ(0);
        rectTransform.localScale = Vector3.one;
        rectTransform.SetSize(newSize);
        rectTransform.gameObject.SetActive(true);
    }

    public Vector2 GetSize() {
        return rectTransform.GetSize();
    }

    public void Free() {
        // Unity's Destroy defers the actual removal until later in the frame, so the children are
        // still present while this loop walks them.
        foreach (Transform child in rectTransform) {
            if (child != null) {
                GameObject.Destroy(child.gameObject);
            }
        }

        m_isFree = true;
    }

    public void AttachChild(Transform child) {
        if (child != null) {
            child.SetParent(rectTransform);
            child.localScale = Vector3.one * ATTACHED_SCALE;
            child.localPosition = Vector3.zero;
            child.gameObject.SetActive(true);
            m_isFree = false;
        }
    }
}
