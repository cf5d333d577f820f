/*
 * Drives a linked tooltip from EventSystem selection events rather than pointer events: selecting
 * the object starts its hover state, and deselecting stops it.
 */
using Assets.Code.UI.Tooltips;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.UI {
  public class TooltipOnHover : MonoBehaviour, ISelectHandler, IDeselectHandler {
    [SerializeField] private TooltipUiBhv m_toolTipUi;

    public void OnSelect(BaseEventData eventData) {
      m_toolTipUi.OnHoverStarted();
    }

    public void OnDeselect(BaseEventData eventData) {
      m_toolTipUi.OnHoverStopped();
    }
  }
}
