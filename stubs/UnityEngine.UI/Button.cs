// Stand-in for Unity's UnityEngine.UI.Button: OnPointerClick (the host's press) and OnSubmit invoke onClick when active and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        protected Button() { }

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        // The host's click: presses the button, and hands the click to the GameObject's other IPointerClickHandler components
        // unless it is already being delivered to all of them through ExecuteEvents.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            eventData = MakeClickData(eventData);
            bool deliverToOthers = IsActive() && IsInteractable();
            Press();
            if (deliverToOthers) ExecuteEvents.ExecuteClickOnOthers(gameObject, eventData, this);
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }
}
