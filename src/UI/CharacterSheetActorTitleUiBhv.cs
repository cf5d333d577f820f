/*
 * Displays and edits an actor's name in the character sheet title. Populate fills the name field
 * and class label, using the class name when the actor has no name, and shows the edit control
 * only while the actor's RUN_SURVIVE count is zero. Holding the Rename action in tooltip view
 * fills a progress bar in Update and, after RENAME_HOLD_TIME, opens the field through
 * OnEditNameButtonPressed. For controller input, OnEdittingName may show a platform virtual
 * keyboard, and it registers a drive check on vehicle control. OnEditNameComplete restores an
 * empty name, saves the name to the actor, raises the name-changed event and unregisters that
 * check.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Map;
using Assets.Code.Platform;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

using System.Collections;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{

using InputFocus = InputSystemBhv.InputFocus;


public class CharacterSheetActorTitleUiBhv : UiBaseBhv
{
[SerializeField]
private DataContextBhv m_dataContextBhv = null;
[SerializeField]
private TMP_InputField m_nameInputField = null;
[SerializeField]
private GameObject m_editNameObj = null;
[SerializeField]
private Image m_renameFill = null;
[SerializeField]
private CharacterSheetUiBhv m_parentCharSheetBhv = null;

private ActorInstance m_actorInstance = null;
private bool m_IsInputtingText = false;
private string m_lastValidName;

private bool m_renameHold = false;
private const float RENAME_HOLD_TIME = 0.5f;
private float m_renameHoldTime = 0.0f;
private GameObject m_selectedGameObjectBeforeRename;

public bool IsInputtingText => m_IsInputtingText;
protected override bool HasFocus => SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus == InputFocus.CHARACTER_SHEET;
private string ActorName { set { m_nameInputField.text = value; } }
private string ActorClassName { set { m_dataContextBhv.SetStringValue("actor_class_name", value); } }

protected override void Awake()
{
    base.Awake();

    // The limit comes from a localized string; if it doesn't parse, TryParse leaves characterLimit
    // at 0, which TMP_InputField treats as no limit.
    ParseInvariantUtils.TryParse(Singleton<Localization>.Instance.GetString("hero_name_limit"), out int characterLimit);
    m_nameInputField.characterLimit = characterLimit;

    // Registered in Awake and removed in OnDestroy, so the listener lives while the object is
    // disabled; HandleRename gates on focus and tooltip view instead.
    InputSystemBhv.AddListener("Rename", HandleRename);
}

protected void OnDestroy()
{
    InputSystemBhv.RemoveListener("Rename", HandleRename);
}

private void HandleRename(string actionname, InputActionDelegateValues values)
{
    if(HasFocus && m_parentCharSheetBhv.InTooltipView)
    {
        // Performed starts the hold, and a cancel before the timer completes resets the fill and
        // the timer, so a short press does nothing.
        if(values.m_performed)
        {
            m_renameHold = true;
        }
        if(values.m_canceled && m_renameHold)
        {
            m_renameHold = false;
            m_renameFill.fillAmount = 0.0f;
            m_renameHoldTime = 0.0f;
        }
    }
}

protected override void Update()
{
    base.Update();

    if(m_renameHold)
    {
        m_renameHoldTime += Time.deltaTime;
        // The fill runs from 0 to 1 over the hold; for example, after 0.25s it shows 0.5.
        m_renameFill.fillAmount = m_renameHoldTime / RENAME_HOLD_TIME;
        // The strict comparison fires on the first frame past 0.5s, and all hold state then
        // resets, so the rename opens only once per press.
        if(m_renameHoldTime > RENAME_HOLD_TIME)
        {
            m_renameHold = false;
            m_renameHoldTime = 0.0f;
            m_renameFill.fillAmount = 0.0f;
            OnEditNameButtonPressed();
        }
    }
    // A negative CancelAxis ends inline editing, but not while a virtual keyboard is up; in that
    // case the coroutine reports the result instead.
    if(SingletonMonoBehaviour<InputSystemBhv>.Instance.GetAxis("CancelAxis") < 0.0f)
    {
        if(!PlatformMgr.Instance.VirtualKeyboardActive && IsInputtingText)
        {
            m_nameInputField.DeactivateInputField();
        }
    }
}

public void Populate(ActorInstance actorInstance)
{
    m_actorInstance = actorInstance;
    string actorName = actorInstance.ActorName;
    string actorClass = Singleton<Localization>.Instance.GetString(actorInstance.ActorDataId);

    m_editNameObj.SetActive(actorInstance.GetActorCount(ActorCountType.RUN_SURVIVE) == 0);

    // Unnamed actors show the localized class as their name and leave the class label empty, so
    // the class doesn't appear twice.
    if(!string.IsNullOrEmpty(actorName))
    {
        ActorName = actorName;
        ActorClassName = actorClass;
    }
    else
    {
        ActorName = actorClass;
        ActorClassName = string.Empty;
    }
    // Forces layout now so the title resizes to the new text in the same frame.
    LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
}

public void OnEditNameButtonPressed()
{
    m_selectedGameObjectBeforeRename = EventSystem.current.currentSelectedGameObject;
    m_nameInputField.ActivateInputField();
    // Saved before clearing so OnEditNameComplete can put it back if nothing is entered.
    m_lastValidName = m_nameInputField.text;
    m_nameInputField.text = ""; // Clear the input field to bring up virtual keyboard on windows 
    m_nameInputField.caretPosition = 0;
}

/// <summary>
/// Waits a frame at a time until the virtual keyboard closes, copies any text it returned into the
/// field, and then completes the edit. Empty keyboard input leaves the field empty, so completion
/// restores the previous name.
/// </summary>
private IEnumerator SetInputFieldOnVirtualKeyboard()
{
    // Check state of keyboard.
    while(PlatformMgr.Instance.VirtualKeyboardActive)
    {
        yield return null;
    }

    if(string.IsNullOrEmpty(PlatformMgr.Instance.LastVirtualKeyboardInput))
    {
        // If we didn't enter anything ourselves, the input field is empty.
        OnEditNameComplete();
    }
    else
    {
        m_nameInputField.text = PlatformMgr.Instance.LastVirtualKeyboardInput;
        OnEditNameComplete();
    }
}

public void OnEdittingName()
{
    // The keyboard is requested only for controller input, capped at the same localized limit and
    // pre-filled with the last valid name. The coroutine starts only if the platform reports that
    // the keyboard was shown.
    if(SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
    {
        ParseInvariantUtils.TryParse(Singleton<Localization>.Instance.GetString("hero_name_limit"), out uint characterLimit);
        if(PlatformMgr.Instance.ShowVirtualKeyboard(characterLimit, m_lastValidName))
        {
            StartCoroutine(SetInputFieldOnVirtualKeyboard());
        }
    }
    m_IsInputtingText = true;
    if(SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
    {
        var control = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
        if(control != null)
        {
            // Lets vehicle control ask whether text entry is in progress; OnEditNameComplete
            // unregisters it.
            control.RegisterCanDriveDelegate(Delegate_CanDrive);
        }
    }
}

private bool Delegate_CanDrive()
{
    // Reads CommonUiBhv's IsInputtingText rather than this object's own flag.
    return !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInputtingText;
}

public void OnDeselect()
{
    m_IsInputtingText = false;
}

public void OnEditNameComplete()
{
    // An empty submission falls back to the name saved in OnEditNameButtonPressed, so the actor
    // keeps its previous name.
    if(string.IsNullOrEmpty(m_nameInputField.text))
    {
        m_nameInputField.text = m_lastValidName;
    }
    m_IsInputtingText = false;
    m_actorInstance.SetActorName(m_nameInputField.text);
    EventHeroNameChanged.Trigger(m_actorInstance.ActorGuid);

    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClickBack);
    if(SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
    {
        var control = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
        if(control != null)
        {
            control.UnregisterCanDriveDelegate(Delegate_CanDrive);
        }
    }
}
}

}
