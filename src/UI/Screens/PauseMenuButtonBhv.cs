/*
 * Runs one pause-menu button. When its screen starts opening, and again on each screen update, it
 * passes its Button to the selectable callback. It shows its highlight by setting a CanvasGroup's
 * alpha to 1 on pointer enter or selection, and hides it by setting the alpha to 0 on pointer exit
 * or deselection. The same toggle event fires on both enable and disable.
 */
using Assets.Code.UI.Events;
using Assets.Code.UI.Widgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Screens
{
  public class PauseMenuButtonBhv : UiScreenWidgetBhv, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
  {
    [SerializeField]
    private Button m_button;

    [SerializeField]
    [Tooltip("The callback for setting this button selectable in-game.")]
    private ButtonSelectableEvent m_selectableEvent;

    [SerializeField]
    private UnityEvent m_toggleEvent;

    [SerializeField]
    private CanvasGroup m_highlightCanvasGroup;

    protected override void Awake()
    {
      base.Awake();
    }

    public override void OnScreenOpenStart()
    {
      base.OnScreenOpenStart();

      m_selectableEvent?.Invoke(m_button);
    }

    public override void OnScreenUpdate()
    {
      base.OnScreenUpdate();

      // Invoked again on every screen update, so the callback can change whether the button is
      // selectable while the screen stays open.
      m_selectableEvent?.Invoke(m_button);
    }

    #region PointerHandling
    public void OnPointerEnter(PointerEventData eventData)
    {
      m_highlightCanvasGroup.alpha = 1.0f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      m_highlightCanvasGroup.alpha = 0.0f;
    }

    public void OnSelect(BaseEventData eventData)
    {
      m_highlightCanvasGroup.alpha = 1.0f;
    }

    public void OnDeselect(BaseEventData eventData)
    {
      m_highlightCanvasGroup.alpha = 0.0f;
    }
    #endregion

    #region OnEnabled/OnDisabled
    protected override void OnEnable()
    {
      base.OnEnable();

      m_toggleEvent?.Invoke();
    }

    protected void OnDisable()
    {
      m_toggleEvent?.Invoke();
    }
    #endregion
  }
}
