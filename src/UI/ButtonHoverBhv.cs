/*
 * Forwards a Button's pointer and navigation events to inspector-set UnityEvents. Hover-begin
 * fires on pointer enter (only while the button is interactable), on select, and on OnClick.
 * Hover-end fires on pointer exit, deselect, cancel and disable. Submit has its own event. The Add
 * and Remove methods let code attach or detach hover listeners at runtime.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(Button))]
    public class ButtonHoverBhv : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ICancelHandler, ISubmitHandler
    {
        [SerializeField] UnityEvent m_hoverBeginEvent = null;
        [SerializeField] UnityEvent m_hoverEndEvent = null;
        [SerializeField] UnityEvent m_onSubmitAction = null;

        Button m_Button = null;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Only pointer enter checks interactable. Select and OnClick fire hover-begin
            // regardless.
            if (m_Button.interactable)
            {
                m_hoverBeginEvent?.Invoke();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_hoverEndEvent?.Invoke();
        }

        public void OnClick()
        {
            m_hoverBeginEvent?.Invoke();
        }

        void Awake()
        {
            m_Button = GetComponent<Button>();
        }

        public void OnSelect(BaseEventData eventData)
        {
            m_hoverBeginEvent?.Invoke();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            m_hoverEndEvent?.Invoke();
        }

        public void OnCancel(BaseEventData eventData)
        {
            m_hoverEndEvent?.Invoke();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            m_onSubmitAction?.Invoke();
        }

        public void OnDisable()
        {
            // Disabling the object fires hover-end even when no pointer exit or deselect arrives
            // first.
            m_hoverEndEvent?.Invoke();
        }

        public void AddOnHoverBeginEvent(UnityAction evt)
        {
            // The Add and Remove methods call the serialized events directly, so those events must
            // be assigned.
            m_hoverBeginEvent.AddListener(evt);
        }

        public void AddOnHoverEndEvent(UnityAction evt)
        {
            m_hoverEndEvent.AddListener(evt);
        }

        public void RemoveOnHoverBeginEvent(UnityAction evt)
        {
            m_hoverBeginEvent.RemoveListener(evt);
        }

        public void RemoveOnHoverEndEvent(UnityAction evt)
        {
            m_hoverEndEvent.RemoveListener(evt);
        }
    }
}
