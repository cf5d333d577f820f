/*
 * Two components forward Unity pointer events to UnityEvents assigned in the inspector. Each
 * handler first raises its own event, then gives CallActionOnChildren a lambda that raises the
 * matching event on each child it supplies; the lambdas can read those private fields because the
 * child has the same class. Pointer down and pointer up fire for any button, and scroll passes no
 * data to listeners.
 */
using Assets.Code.Source;
using Assets.Code.UI;
using UnityEngine;
using UnityEngine.EventSystems;

#region PointerDown

namespace Assets.Code.ui
{
    public class UIPointerDownBhv : UIPointerBaseBhv<UIPointerDownBhv>, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
   {
     [Header("Event Receiver")]
     [SerializeField]
     private UnityEngine.Events.UnityEvent m_pointerDownEvent;
     [SerializeField]
     private UnityEngine.Events.UnityEvent m_pointerUpEvent;
     [SerializeField]
     private UnityEngine.Events.UnityEvent m_pointerClickEvent;
     [SerializeField]
     private UnityEngine.Events.UnityEvent m_pointerRightClickEvent;

     /// <summary>
     /// Only the left and right buttons raise events on click; a middle click raises none.
     /// </summary>
     public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                m_pointerClickEvent.Invoke();
                CallActionOnChildren(child => child.m_pointerClickEvent.Invoke());
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                m_pointerRightClickEvent.Invoke();
                CallActionOnChildren(child => child.m_pointerRightClickEvent.Invoke());
            }
        }

        /// <summary>
        /// Fires for every button, unlike the click handler, so a left click raises down, up and
        /// click events.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            m_pointerDownEvent.Invoke();
            CallActionOnChildren(child => child.m_pointerDownEvent.Invoke());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            m_pointerUpEvent.Invoke();
            CallActionOnChildren(child => child.m_pointerUpEvent.Invoke());
        }
    }
}

#endregion

#region Scroll

namespace Assets.Code.ui
{
    public class UIPointerScrollBhv : UIPointerBaseBhv<UIPointerScrollBhv>, IScrollHandler
    {
        [Header("Event Receiver")]
        [SerializeField]
        private UnityEngine.Events.UnityEvent m_onScrollEvent;

        /// <summary>
        /// Listeners get no scroll delta, only the notice that a scroll occurred.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            m_onScrollEvent.Invoke();
            CallActionOnChildren(child => child.m_onScrollEvent.Invoke());
        }
    }
}
#endregion
