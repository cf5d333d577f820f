/*
 * Publishes this GameObject to a shared ScriptableGameObjectParameter while it is clicked,
 * selected or hovered, and withdraws it on deselect, cancel or pointer exit. With no parameter
 * assigned, every handler does nothing.
 */
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.Data.Bhv
{
    public class InjectScriptableGameObjectOnClickBhv : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler, ICancelHandler, IPointerEnterHandler, IPointerExitHandler
    {
#pragma warning disable CS0649 // Field 'fieldName' is never assigned to, and will always have its default value
        [SerializeField]
        private ScriptableGameObjectParameter m_SetOnSelection;
#pragma warning restore CS0649 // Field 'fieldName' is never assigned to, and will always have its default value

        public void OnPointerClick(PointerEventData eventData)
        {
            Select();
        }

        public void OnSelect(BaseEventData eventData)
        {
            Select();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            Deselect();
        }

        public void OnCancel(BaseEventData eventData)
        {
            Deselect();
        }

        public void Select()
        {
            if (m_SetOnSelection == null)
            {
                return;
            }
            m_SetOnSelection.SetValue(gameObject);
        }

        public void Deselect()
        {
            if (m_SetOnSelection == null)
            {
                return;
            }
            // Clears only when the parameter still holds this object, so if another object has
            // since selected itself, this one leaving does not wipe that newer value.
            if(m_SetOnSelection.value == gameObject)
            {
                m_SetOnSelection.value = null;
            }
		}

        public void OnPointerEnter(PointerEventData eventData)
        {
            Select();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Deselect();
        }
    }
}
