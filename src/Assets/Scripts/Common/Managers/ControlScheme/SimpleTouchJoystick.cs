/*
 * Two button wrappers around a TouchZone on the same object, added if missing, expose its pressed
 * state to the control scheme. Awake must run before isPressed is read. The plain wrapper only
 * forwards touchability. The sprite wrapper swaps its image between the original, touched and
 * touchable sprites on press, release and touchability changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PelvaLix.InputControl
{
    public class EmptySimpleTouchJoystick : MonoBehaviour
    {
        private TouchZone m_touchZone;
        
        public bool isPressed => m_touchZone.isPressed;

        private void Awake()
        {
            m_touchZone = gameObject.GetOrAddComponent<TouchZone>();
        }

        public void SetTouchable(bool isTouchable)
        {
            if (m_touchZone)
            {
                m_touchZone.SetTouchable(isTouchable);
            }
        }
    }

    public class SimpleTouchJoystick : MonoBehaviour
    {
        public Image targetImage;
        public Sprite touchableSprite;
        public Sprite touchedSprite;

        private Sprite m_offSprite;
        private Color m_offColor;
        private Color m_onColor;
        private TouchZone m_touchZone;

        public bool isPressed => m_touchZone.isPressed;

        private void Awake()
        {
            m_offSprite = targetImage.sprite;
            m_offColor = targetImage.color;
            // The on colour is the starting colour with alpha forced to 1. For example, a starting
            // alpha of 0.5 shows 0.5 when idle and 1 when pressed or touchable.
            m_onColor = new Color(m_offColor.r, m_offColor.g, m_offColor.b, 1);
            m_touchZone = gameObject.GetOrAddComponent<TouchZone>();
            m_touchZone.OnUpEvent.AddListener(OnPointerUp);
            m_touchZone.OnDownEvent.AddListener(OnPointerDown);
        }

        void OnPointerDown()
        {
            targetImage.sprite = touchedSprite;
            UpdateSpriteColor();
        }

        private void UpdateSpriteColor()
        {
            targetImage.color = (isPressed) ? m_onColor : m_offColor;
        }

        void OnPointerUp()
        {
            targetImage.sprite = m_offSprite;
            UpdateSpriteColor();
        }

        public void SetTouchable(bool isTouchable)
        {
            // This only changes the look and never forwards touchability to the TouchZone. Without
            // a touchable sprite, it changes nothing.
            if(touchableSprite != null)
            {
                targetImage.sprite = (isTouchable) ? touchableSprite : m_offSprite;
                if (isTouchable)
                {
                    targetImage.color = m_onColor;
                }
                else
                {
                    UpdateSpriteColor();
                }
            }
        }
    }
}
