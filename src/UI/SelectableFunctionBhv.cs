/*
 * Passes the event system's select, deselect and submit callbacks on this object to three
 * UnityEvents set in the inspector. Each UnityEvent is invoked only if it has been assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Assets.Code.UI
{
    public class SelectableFunctionBhv : MonoBehaviour, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        [SerializeField]
        private UnityEvent m_selectEventBhv;

        [SerializeField]
        private UnityEvent m_deselectEventBhv;

        [SerializeField]
        private UnityEvent m_submitEventBhv;

        public void OnDeselect(BaseEventData eventData)
        {
            // Deselection, selection and submission each map to their own event, so any of them
            // can be left empty.
            m_deselectEventBhv?.Invoke();
        }

        public void OnSelect(BaseEventData eventData)
        {
            m_selectEventBhv?.Invoke();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            m_submitEventBhv?.Invoke();
        }
    }
}
