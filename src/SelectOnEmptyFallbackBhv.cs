/*
 * Provides a fallback selection for controller navigation. It waits for the InputSystemBhv
 * singleton and then subscribes to the "SelectOnEmpty" action. When the action is performed and
 * the current selection is missing, non-navigable or inactive, it selects a replacement one frame
 * later. The replacement is the object set through SetGameObjectToAutoSelect if there is one,
 * otherwise the Selectable found to the right of this one.
 */
using System.Collections;
using Assets.Code.Inputs;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//================================================================
//! Watch for the SelectOnEmpty input event,
//! and auto-select an alternate element on empty selection.
//================================================================
[RequireComponent(typeof(Selectable))]
public class SelectOnEmptyFallbackBhv : MonoBehaviour
{
  //================================================================
  //================================================================
  private const string INPUT_NAVIGATE = "SelectOnEmpty";

  //================================================================
  //================================================================
  private Selectable m_selectable;
  /// <summary>
  /// When set, this takes priority over the right-hand neighbour search.
  /// </summary>
  private GameObject m_onEmptySelectable;

  //================================================================
  //================================================================
  private IEnumerator Start()
  {
    // Polls once per frame, so the listener is only added after the input singleton exists.
    while (!SingletonMonoBehaviour<InputSystemBhv>.HasInstance())
    {
      yield return null;
    }

    m_selectable = GetComponent<Selectable>();

    InputSystemBhv.AddListener(INPUT_NAVIGATE, HandleNavigateEvent);
  }

  //================================================================
  //================================================================
  private void OnDestroy()
  {
    InputSystemBhv.RemoveListener(INPUT_NAVIGATE, HandleNavigateEvent);
  }

  //================================================================
  //! Check if we have a null selection.
  //================================================================
  private void HandleNavigateEvent(string actionname, InputActionDelegateValues values)
  {
    // Returning while this object is inactive also avoids starting a coroutine on it, which Unity
    // does not allow.
    if(!EventSystem.current.sendNavigationEvents || !this.gameObject.activeInHierarchy)
    {
      return;
    }

    if (values.m_performed)
    {
      GameObject currentSelection = EventSystem.current.currentSelectedGameObject;
      // A selected object that has no Selectable component takes the else branch and triggers the
      // fallback.
      if (currentSelection != null && currentSelection.TryGetComponent<Selectable>(out Selectable selectableComponent))
      {
        // A selection whose navigation mode is None, or whose object is inactive, is treated the
        // same as no selection.
        if (selectableComponent.navigation.mode == Navigation.Mode.None || !currentSelection.activeInHierarchy)
        {
          StartCoroutine(SelectOnRight());
        }
      }
      else
      {
        StartCoroutine(SelectOnRight());
      }
    }
  }

  //================================================================
  //! Select the element on the right edge... if one exists.
  //================================================================
  private IEnumerator SelectOnRight()
  {
    // The choice is made on the next frame, not inside the input handler.
    yield return null;
    if (m_onEmptySelectable != null)
    {
      EventSystem.current.SetSelectedGameObject(m_onEmptySelectable);
    }
    else
    {
      // FindSelectableOnRight follows this Selectable's navigation settings; it may find nothing,
      // and then the selection is left unchanged.
      var autoSelection = m_selectable.FindSelectableOnRight();
      if (autoSelection != null)
      {
        EventSystem.current.SetSelectedGameObject(autoSelection.gameObject);
      }
    }
  }

  //================================================================
  //! External API to set which game object is automatically selected
  //================================================================
  public void SetGameObjectToAutoSelect(GameObject obj)
  {
    m_onEmptySelectable = obj;
  }
}
