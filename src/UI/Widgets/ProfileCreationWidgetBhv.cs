/*
 * Drives a profile-creation form made of a name field, a language dropdown, an analytics toggle
 * and a create button. Init resets the form and starts a name edit, and Update revalidates
 * whenever the field text differs from m_lastValidName. That field is the shared state:
 * CheckValidity records any non-blank text in it and can restore it when the field is blanked, and
 * OnAddProfileContinue saves it to the current profile. With a controller, editing opens the
 * platform virtual keyboard, and a coroutine waits for it to close, applies its text, completes
 * the edit and moves selection to the language dropdown.
 */
using Assets.Code.Audio;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Options;
using Assets.Code.Platform;
using Assets.Code.Profile;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
  public class ProfileCreationWidgetBhv : MonoBehaviour
  {
    [SerializeField] private TMP_InputField m_nameInputLabel;
    [SerializeField] private LanguageWidgetBhv m_languageDropdownBhv;
    [SerializeField] private Toggle m_analyticsToggle;
    [SerializeField] private Button m_createButton;
    [SerializeField] private TextMeshProUGUI m_analyticsCheckLabel;

    public bool IsInputtingText => m_IsInputtingText;

    /// <summary>
    /// True from the start of a name edit until deselection or completion, and read by other code
    /// through IsInputtingText.
    /// </summary>
    private bool m_IsInputtingText; 
    /// <summary>
    /// The last non-blank name seen in the field, and the value that is saved to the profile.
    /// </summary>
    private string m_lastValidName;

    public void Init()
    {
      m_lastValidName = string.Empty;
      m_analyticsToggle.isOn = false;
      m_createButton.interactable = false;
      EventSystem.current.SetSelectedGameObject(m_nameInputLabel.gameObject);
      // With m_lastValidName empty, a blank field stays blank and the create button stays
      // disabled.
      CheckValidity(true);
      m_languageDropdownBhv.Init();
      m_nameInputLabel.ActivateInputField();
      // Keyboard users start with an empty field, while other devices get a fixed default name. On
      // the next frame Update sees it differs from the empty m_lastValidName, records it and
      // enables the button.
      m_nameInputLabel.text = SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD ? "" : "Darkest";
      m_nameInputLabel.caretPosition = 0;
      OnEdittingName();
    }

    public void Update()
    {
      // Passing false here means clearing the field while typing disables the button instead of
      // putting the old name back, for example text "" with m_lastValidName "Bob".
      if (!string.Equals(m_lastValidName, m_nameInputLabel.text))
      {
        CheckValidity(false);
      }

      float cancel_axis = SingletonMonoBehaviour<InputSystemBhv>.Instance.GetAxis("CancelAxis");
      // A negative cancel axis ends field input, except while the virtual keyboard is open, which
      // takes its own input.
      if (cancel_axis < 0.0f && !PlatformMgr.Instance.VirtualKeyboardActive)
      {
        m_nameInputLabel.DeactivateInputField();
      }
    }

    public void OnGDPRAnalyticsToggle()
    {
      OptionsGame.Instance.ProfileOptions.SetBoolValue(OptionsValue.ANALYTICS_ENABLED, m_analyticsToggle.isOn);
      SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClick);
    }

    public void OnEditNameButtonPressed()
    {
      m_nameInputLabel.ActivateInputField();
      // The current text is kept before clearing, so an empty submission restores it and the
      // virtual keyboard is seeded with it.
      m_lastValidName = m_nameInputLabel.text;
      m_nameInputLabel.text = "";
      m_nameInputLabel.caretPosition = 0;
      OnEdittingName();
    }

    public void OnEdittingName()
    {
      m_IsInputtingText = true;

      InputSystemBhv inputSystem = SingletonMonoBehaviour<InputSystemBhv>.Instance;
      if (inputSystem.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
      {
        ParseInvariantUtils.TryParse(Singleton<Localization>.Instance.GetString("profile_name_limit", true), out uint profile_name_limit);
        if (PlatformMgr.Instance.ShowVirtualKeyboard(profile_name_limit, m_lastValidName))
        {
          // The coroutine runs only if the platform actually showed a keyboard.
          StartCoroutine(SetInputFieldOnVirtualKeyboard());
        }
      }
    }

    private System.Collections.IEnumerator SetInputFieldOnVirtualKeyboard()
    {
      while (PlatformMgr.Instance.VirtualKeyboardActive)
      {
        yield return null;
      }

      // An empty keyboard result leaves the field as it is, and OnEditNameComplete then restores
      // the last valid name if the field is blank.
      if (string.IsNullOrEmpty(PlatformMgr.Instance.LastVirtualKeyboardInput))
      {
        OnEditNameComplete();
      }
      else
      {
        m_nameInputLabel.text = PlatformMgr.Instance.LastVirtualKeyboardInput;
        OnEditNameComplete();
      }
    }

    public void OnNameDeselect()
    {
      m_IsInputtingText = false;
      CheckValidity(true);
    }

    public void OnEditNameComplete()
    {
      m_IsInputtingText = false;
      CheckValidity(true);

      InputSystemBhv inputSystem = SingletonMonoBehaviour<InputSystemBhv>.Instance;
      if (inputSystem.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
      {
        m_languageDropdownBhv.SelectDropdown();
      }
    }

    /// <summary>
    /// Non-blank text becomes the new valid name and enables the button. Blank text is replaced by
    /// the last valid name only when resetToLastValid is set, and the button follows whether the
    /// field is then empty.
    /// </summary>
    private void CheckValidity(bool resetToLastValid)
    {
      if(string.IsNullOrWhiteSpace(m_nameInputLabel.text))
      {
        if(resetToLastValid)
          m_nameInputLabel.text = m_lastValidName;

        m_createButton.interactable = !string.IsNullOrEmpty(m_nameInputLabel.text);
      }
      else
      {
        m_createButton.interactable = true;
        m_lastValidName = m_nameInputLabel.text;
      }
    }

    public void OnAddProfileContinue()
    {
      ProfileInstance currentProfile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
      // The stored name is used instead of the field text, so a blank field still saves the last
      // non-blank name.
      currentProfile.ChangeName(m_lastValidName);
      SaveUtils.SaveAllProfiles();
    }

    public void OnLanguageChange()
    {
      m_analyticsCheckLabel.text = Singleton<Localization>.Instance.GetString("options_menu_analytics_allowed_toggle", true);
      m_languageDropdownBhv.Init();
    }
  }
}
