/*
 * Mirrors a Toggle on the same GameObject into Animator bools: IsSelected follows the toggle, and
 * the expand and hide handlers set IsFriendListOpened. Awake seeds IsSelected from the toggle's
 * initial state so the animator starts in sync.
 */
using UnityEngine;
using UnityEngine.UI;
namespace UI.UGUI
{
    public class StageItemHandler : MonoBehaviour
    {
        Animator m_animator;
        Toggle m_toggle;

        void Awake()
        {
            m_animator = GetComponent<Animator>();
            m_toggle = GetComponent<Toggle>();
            m_animator.SetBool("IsSelected", m_toggle.isOn);
        }

        public void OnToggleValueChanged(bool newValue)
        {
            m_animator.SetBool("IsSelected", newValue);
            // Deselecting also closes the friend list, so it never stays open on an unselected
            // item.
            if (!newValue)
            {
                m_animator.SetBool("IsFriendListOpened", false);
            }
        }

        public void OnExpandButtonPressed()
        {
            m_animator.SetBool("IsFriendListOpened", true);
        }

        public void OnHideButtonPressed()
        {
            m_animator.SetBool("IsFriendListOpened", false);
        }
    }
}
