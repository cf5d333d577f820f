/*
 * Shows one slot of the profile list, either bound to a ProfileInstance or empty as a create-new
 * slot, and exposes select, delete and rename actions. A DataContextBhv receives named flags for
 * the slot's state. The name input field shows either the profile name or a localized create
 * label. Renaming and deleting change the profile through ProfileInstance or ProfileBhv, then ask
 * the owning ProfileSelectBhv to rebuild the whole list. Pooled instances are reset by OnRecycle
 * and set up again by Init or InitEmpty.
 */
using Assets.Code.Audio;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Platform;
using Assets.Code.Profile;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class ProfileSelectItemBhv : UiBaseBhv
    {
        [SerializeField] Outline m_selectedOutline;
        [SerializeField] DataContextBhv m_dataContextBhv;
        [SerializeField] GameObject m_selectedSeal;
        [SerializeField] GameObject m_createdBG;
        [SerializeField] TMP_InputField m_nameInputField;
        [SerializeField] ScrollRect m_scrollRect;
        [SerializeField] SelectOnEmptyFallbackBhv m_selectOnEmptyNavBhv;
        /// <summary>
        /// Name shown before editing began; it is restored when an edit ends with empty text.
        /// </summary>
        string m_lastValidName;

        ProfileInstance m_profileInstance;

        ProfileSelectBhv m_profileSelect;

        bool m_isEmpty;
        public bool IsEmpty => m_isEmpty;

        public void Init(ProfileInstance instance, ProfileSelectBhv profileSelect)
        {
            // Deselect first so the slot starts unhighlighted, whatever state it last had.
            Deselect();
            m_profileInstance = instance;
            m_profileSelect = profileSelect;
            m_isEmpty = false;
            m_createdBG.SetActive(true);
            Refresh();
            // The selection fallback navigation stays off until Select turns it on.
            m_selectOnEmptyNavBhv.enabled = false;
        }

        public void InitEmpty()
        {
            Deselect();
            m_isEmpty = true;
            m_createdBG.SetActive(false);
            Refresh();
            m_selectOnEmptyNavBhv.enabled = false;
        }

        void Refresh()
        {
            if (m_isEmpty)
            {
                // Empty slots also clear the notification flag; filled slots leave it unchanged
                // here.
                m_dataContextBhv.SetBoolValue("created_profile", false);
                m_nameInputField.text = Localization.Instance.GetString("profile_select_create_new_btn_label");
                m_dataContextBhv.SetBoolValue("profile_item_notification", false);
            }
            else
            {
                m_dataContextBhv.SetBoolValue("created_profile", true);
                m_nameInputField.text = m_profileInstance.GetName();
            }
        }

        public void OnRecycle()
        {
            Deselect();
            // Clears the shown level, the name and the profile reference so a recycled slot holds
            // no stale profile.
            m_dataContextBhv.SetStringValue("profile_level", String.Empty);
            m_nameInputField.text = string.Empty;
            m_profileInstance = null;
            transform.SetAsLastSibling();
        }

        void OnDrawGizmosSelected()
        {
        }

        public void Select()
        {
            // Only the selected slot has the fallback navigation enabled; Deselect turns it off
            // together with the outline and seal.
            m_selectOnEmptyNavBhv.enabled = true;
            m_selectedOutline.enabled = true;
            m_selectedSeal.SetActive(true);
        }

        public void Deselect()
        {
            m_selectOnEmptyNavBhv.enabled = false;
            m_selectedOutline.enabled = false;
            m_selectedSeal.SetActive(false);
        }

        public ProfileInstance GetProfileInstance()
        {
            return m_profileInstance;
        }

        #region Delete
        public void OnDeleteProfilePressed()
        {
            if (m_profileSelect.IsCreateProfileWindowActive())
            {
                // Can't delete the profile you just started creating.
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                    AudioPathsBhv.ClickInvalid);
                return;
            }

            if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetNumberOfProfiles() <= 1)
            {
                // Can't delete the last profile.
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                    AudioPathsBhv.ClickInvalid);
                return;
            }

            // The lambda reads m_profileInstance when the dialog confirms, not when it is built.
            // It then rebuilds the list, which recycles this slot too.
            Action completeDeleteCallback = () =>
            {
                SingletonMonoBehaviour<ProfileBhv>.Instance
                    .RemoveProfile(m_profileInstance);

                m_profileSelect.RefreshProfiles();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                    AudioPathsBhv.ClickConfirm);
            };

            Action cancelDeleteCallback = () =>
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                    AudioPathsBhv.ClickConfirm);
            };

            // Nothing is removed until the player confirms; both answers play the confirm click.
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
                CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
                string.Empty,
                Localization.Instance.GetString("profile_select_remove_profile_confirmation_label"),
                completeDeleteCallback,
                Localization.Instance.GetString("profile_select_remove_profile_yes_label"),
                cancelDeleteCallback,
                Localization.Instance.GetString("profile_select_remove_profile_no_label"),
                ScreenStackBhv.Layer.Modal);
        }
        #endregion

        #region Edit Name
        public void OnEditNameButtonPressed()
        {
            m_nameInputField.ActivateInputField();
            // The current text is kept before the field is cleared, so an empty result can restore
            // it.
            m_lastValidName = m_nameInputField.text;
            m_nameInputField.text = "";
            m_nameInputField.caretPosition = 0;
            OnEdittingName();

        }

        public void OnEdittingName()
        {
            // Only controller input opens the platform virtual keyboard. Its character limit is
            // parsed from the localized profile_name_limit string, and the previous name is passed
            // as its initial text.
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice ==
                InputSystemBhv.InputDevice.CONTROLLER)
            {
                ParseInvariantUtils.TryParse(
                    Localization.Instance.GetString("profile_name_limit"),
                    out uint virtualKeyboardCharacterLimit);

                if (PlatformMgr.Instance.ShowVirtualKeyboard(virtualKeyboardCharacterLimit,
                        m_lastValidName))
                {
                    // Runs only when the keyboard opened, to collect its result after it closes.
                    StartCoroutine(SetInputFieldOnVirtualKeyboard());
                }
            }
        }

        public void OnDeselect()
        {

        }

        public void OnEditNameComplete()
        {
            if (string.IsNullOrEmpty(m_nameInputField.text))
            {
                m_nameInputField.text = m_lastValidName;
            }

            // Applies the name to the profile; RefreshProfiles then rebuilds every slot, so this
            // item's displayed text is replaced from the profile.
            m_profileInstance.ChangeName(m_nameInputField.text);

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                AudioPathsBhv.MinorClickBack);

            m_profileSelect.RefreshProfiles();
        }

        IEnumerator SetInputFieldOnVirtualKeyboard()
        {
            // Polls once per frame until the keyboard closes.
            while (PlatformMgr.Instance.VirtualKeyboardActive)
            {
                yield return null;
            }

            // Empty keyboard input leaves the cleared field empty, so OnEditNameComplete restores
            // the old name. Editing Player1 and submitting nothing keeps Player1.
            if (string.IsNullOrEmpty(PlatformMgr.Instance.LastVirtualKeyboardInput))
            {
                OnEditNameComplete();
            }
            else
            {
                m_nameInputField.text = PlatformMgr.Instance.LastVirtualKeyboardInput;
                OnEditNameComplete();
            }

        }
        #endregion

        public void OnSelect()
        {
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice ==
                InputSystemBhv.InputDevice.CONTROLLER)
            {
                // Controller navigation centers the focused slot in the scroll view.
                m_scrollRect.ScrollToCeneter(GetComponent<RectTransform>());
            }
        }
    }
}
