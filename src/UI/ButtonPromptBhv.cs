/*
 * Shows the icon for an input action as a button prompt and swaps the sprite whenever the active
 * input device changes. OnEnable subscribes to the device-change event and refreshes at once.
 * UpdateIcon picks the sprite: the Switch map on Switch, the default sprite for mouse and
 * keyboard, or the active controller's map. SetIconImage applies that sprite, and the same
 * visibility decision drives every object in the toggle list. With m_onlyActiveOnSelect set,
 * OnSelect and OnDeselect show or hide the stored icon without looking it up again. m_selected is
 * shared by all of these, so a refresh while unselected keeps the prompt hidden.
 */
using System.Collections.Generic;

using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Platform;
using Assets.Code.UI.Events;
using Assets.Code.Utils;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Assets.Code.UI
{

public class ButtonPromptBhv : MonoBehaviour,
ISelectHandler,
IDeselectHandler
{

[SerializeField]
private Image m_iconImage = null;
[SerializeField]
private Sprite m_defaultSprite = null;
[SerializeField]
private InputActionReference m_inputActionReference = null;
//If an input action reference is not found just use a string
[SerializeField]
private string m_forcedActionName = null;
[SerializeField]
private List<GameObject> m_toggleableGameObjects = new List<GameObject>(); 
[SerializeField]
private bool m_onlyActiveOnSelect = false;

private bool m_selected = false;

private void OnEnable()
{
    // Refreshes immediately so the prompt is correct even if the device changed while this was
    // disabled.
    EventManager.AddListener<EventActiveInputDeviceChanged>(HandleInputDeviceChanged, false, -100);
    UpdateIcon();
}

private void OnDisable()
{
    EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleInputDeviceChanged);
    UpdateIcon();
    // Cleared after the refresh, so the icon computed above still uses the old selection state,
    // and a later enable starts unselected.
    m_selected = false;
}

private void HandleInputDeviceChanged(EventActiveInputDeviceChanged obj)
{
    UpdateIcon();
}

private void UpdateIcon()
{
    // With neither action source there is nothing to look up, so the icon keeps whatever it last
    // showed.
    if(m_inputActionReference == null && 
        StringUtils.IsNullOrEmpty(m_forcedActionName))
    {
        Debug.LogWarning("No input action set for " + gameObject.name);
        return;
    }
    // Returns early while the input system singleton isn't available, leaving the icon unchanged.
    if(!SingletonMonoBehaviour<InputSystemBhv>.HasInstance(false))
    {
        return;
    }
    // A non-empty forced name wins; otherwise the reference asset's name is the lookup key.
    string actionName = StringUtils.IsNullOrEmpty(m_forcedActionName) ? 
        m_inputActionReference.name : m_forcedActionName;

    // On Switch the Switch map is used whatever the active input device is.
    if(PlatformMgr.Instance.Type == PlatformMgr.PlatformType.SWITCH)
    {
        SetIconImage(InputSystemBhv.GetIconFromMap(ButtonPromptMap.ControllerType.SWITCH, actionName));
        return;
    }
    // A device value not listed below falls through without touching the icon.
    switch(SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice)
    {
        case InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD:
            SetIconImage(m_defaultSprite);
            break;
        case InputSystemBhv.InputDevice.CONTROLLER:
            SetIconImage(InputSystemBhv.GetIconFromMap(PlatformMgr.Instance.GetActiveControllerType(), actionName));
            break;
    }
}

private void SetIconImage(Sprite image)
{
    // A null sprite always hides the prompt, and with m_onlyActiveOnSelect a found sprite also
    // needs selection; for example, a found sprite on an unselected button stays hidden.
    bool targetState = m_onlyActiveOnSelect ? ((image != null) && m_selected) : (image != null);

    m_iconImage.enabled = targetState;
    foreach(GameObject go in m_toggleableGameObjects)
    {
        go.SetActive(targetState);
    }
    // The sprite is stored even when hidden, so OnSelect can later decide visibility from it.
    m_iconImage.sprite = image;
}

public void OnSelect(BaseEventData eventData)
{
    m_selected = true;

    if(m_onlyActiveOnSelect)
    {
        // Reuses the sprite UpdateIcon last stored rather than resolving the action again.
        bool targetState = m_iconImage.sprite != null;

        m_iconImage.enabled = targetState;
        foreach(GameObject go in m_toggleableGameObjects)
        {
            go.SetActive(targetState);
        }
    }
}

public void OnDeselect(BaseEventData eventData)
{
    m_selected = false;

    if(m_onlyActiveOnSelect)
    {
        m_iconImage.enabled = false;
        foreach(GameObject go in m_toggleableGameObjects)
        {
            go.SetActive(false);
        }
    }
}

}

}
