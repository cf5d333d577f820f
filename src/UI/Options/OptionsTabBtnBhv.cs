/*
 * Sets the alpha of a highlight CanvasGroup from UI events: 0.5 on pointer enter or selection, 0
 * on pointer exit or deselection, and 1 on click or submit. Each event overwrites the previous
 * value, so moving the pointer off a clicked tab resets its highlight to 0.
 */
using Assets.Code.Audio;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Options
{
    /// <summary>
    /// Highlights when hovering over, highlights more with "click" activated
    /// </summary>
    public class OptionsTabBtnBhv : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler, IPointerClickHandler
    {
        [SerializeField]
        private Button m_button;
        [SerializeField]
        private CanvasGroup m_highlightCanvasGroup;

        public void OnSelect(BaseEventData eventData)
        {
            OnHoverStarted();
        }

        public void OnDeselect(BaseEventData eventData)
        {
            OnHoverStopped();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            OnHoverStarted();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            OnHoverStopped();
        }

        /// <summary>
        /// Half alpha marks hover or keyboard selection, below the full alpha of a clicked tab.
        /// </summary>
        private void OnHoverStarted()
        {
            m_highlightCanvasGroup.alpha = 0.5f;
        }

        private void OnHoverStopped()
        {
            m_highlightCanvasGroup.alpha = 0f;
        }

        private void OnClickTab()
        {
            m_highlightCanvasGroup.alpha = 1.0f;
        }

        public void OnSubmit(BaseEventData eventData)
        {
            OnClickTab();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClickTab();
        }
    } 
}
