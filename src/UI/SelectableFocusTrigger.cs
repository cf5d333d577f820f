/*
 * Raises EventInputFocusChanged with the configured focus whenever this object is selected;
 * deselection does nothing.
 */
using Assets.Code.Inputs;
using Assets.Code.UI.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI
{
    public class SelectableFocusTrigger : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public InputSystemBhv.InputFocus m_focus;

        public void OnSelect(BaseEventData eventData)
        {
            EventInputFocusChanged.Trigger(m_focus);
        }

        public void OnDeselect(BaseEventData eventData)
        {

        }
    }
}
