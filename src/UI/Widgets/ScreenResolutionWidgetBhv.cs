/*
 * Fills a resolution dropdown from the rendering manager's resolution list and applies the picked
 * entry behind a timed keep-or-revert dialog. Entries are filtered by aspect ratio, and outside
 * windowed mode also by what the display reports. RefreshResolution rebuilds the options together
 * with m_dropdownIndexMappings, which turns a dropdown position into an index of
 * GetScreenResolutions(); lookups made from a dropdown position go through it. UpdateResolution
 * stores the old size before switching. Update then counts the dialog down with unscaled time and
 * reverts when it runs out, and closing the screen also reverts. Monitor swaps and window-mode
 * changes rebuild the list and store the selected size in PlayerPrefs.
 */
using Assets.Code.Audio;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Locale;
using Assets.Code.Rendering;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    public class ScreenResolutionWidgetBhv : UiScreenWidgetBhv
    {
        /// <summary>
        /// Seconds the keep/revert dialog stays open before the change is reverted on its own; it
        /// is counted with unscaled time, so it still runs while Time.timeScale is zero.
        /// </summary>
        private const float RESOLUTION_CONFIRMATION_DIALOG_DISPLAY_TIME = 15f;
        private const int RESOLUTION_CONFIRMATION_DIALOG_TITLE_FONT_SIZE = 84;

        [SerializeField] private TMP_Dropdown m_resolutionDropdown = null;
        [SerializeField] private Button m_resolutionUpdateButton = null;

        /// <summary>
        /// Size that was in effect just before the last UpdateResolution call; ButtonRevert
        /// restores it.
        /// </summary>
        private int m_previousWidth;
        private int m_previousHeight;
        /// <summary>
        /// Entry picked in the dropdown, or the one matched to the current screen after a refresh;
        /// UpdateResolution applies it and the keep and event handlers write it to PlayerPrefs.
        /// </summary>
        private ScreenResolution m_selectedResolution;
        private float m_remainingDialogDisplayTime;
        private bool m_confirmationDialogVisible;
        /// <summary>
        /// Stays false until Start has done its first refresh, so OnResolutionSelectionChanged
        /// plays no click sound before then.
        /// </summary>
        private bool m_canPlaySfx;
        /// <summary>
        /// Screen size captured when a monitor swap starts, compared after the swap to decide
        /// whether EventResolutionChanged is raised.
        /// </summary>
        private int m_preSwapResolutionWidth;
        private int m_preSwapResolutionHeight;

        // List with mapping: dropdownEntryIndex -> resolutionEntryIndex.
        private List<int> m_dropdownIndexMappings = new List<int>();

        // Index of the resolution currently being used.
        private int m_currentResolutionIndex = -1;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();

            // The initial list uses the current mode; the listeners added in OnEnable rebuild it
            // on later monitor or window-mode changes.
            RefreshResolution(Screen.fullScreenMode);
            m_canPlaySfx = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Each listener added here has a matching removal in OnDisable, so a disabled widget
            // does not react to these events.
            EventManager.AddListener<EventMonitorSwapStarted>(HandleEventMonitorSwapStarted);
            EventManager.AddListener<EventMonitorSwapped>(HandleEventMonitorSwapped);
            EventManager.AddListener<EventWindowModeChanged>(HandleEventWindowModeChanged);
        }

        private void OnDisable()
        {
            EventManager.RemoveListener<EventMonitorSwapStarted>(HandleEventMonitorSwapStarted);
            EventManager.RemoveListener<EventMonitorSwapped>(HandleEventMonitorSwapped);
            EventManager.RemoveListener<EventWindowModeChanged>(HandleEventWindowModeChanged);
        }

        protected override void Update()
        {
            // The dialog text and timer are only touched while the confirmation dialog is shown.
            if (m_confirmationDialogVisible)
            {
                m_remainingDialogDisplayTime -= Time.unscaledDeltaTime;
                if (m_remainingDialogDisplayTime <= 0f)
                {
                    // Returns at once because the timeout has closed the dialog and there is no
                    // text left to update.
                    OnConfirmationDialogTimeout();
                    return;
                }

                // Rounds up, so 14.2 seconds left shows 15 and 0.3 seconds shows 1, which selects
                // the singular suffix below.
                int remainingTimeInt = Mathf.CeilToInt(m_remainingDialogDisplayTime);

                string timeSuffixString;
                if (remainingTimeInt == 1)
                {
                    timeSuffixString = Singleton<Localization>.Instance.GetString("options_menu_resolution_change_line_two_suffix_singular", true);
                }
                else
                {
                    timeSuffixString = Singleton<Localization>.Instance.GetString("options_menu_resolution_change_line_two_suffix", true);
                }

                string dialogDescriptionString = Singleton<Localization>.Instance.GetString("options_menu_resolution_change_line_two_prefix", true)
                    + " " + remainingTimeInt.ToString() + " "
                    + timeSuffixString;

                // The description is rebuilt and pushed every frame so the countdown number stays
                // current.
                SingletonMonoBehaviour<CommonUiBhv>.Instance.UpdateConfirmationDialogDesc(CommonUiBhv.ConfirmationDialogType.Default, dialogDescriptionString);
            }
        }

        /// <summary>
        /// Reached when no button was pressed in time; the old size is restored first, then the
        /// dialog is closed by force.
        /// </summary>
        private void OnConfirmationDialogTimeout()
        {
            ButtonRevert();
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ForceConfirmationDialogClose(CommonUiBhv.ConfirmationDialogType.Default);
        }

        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            // Closing the screen with the dialog still open counts as a timeout, so an unconfirmed
            // resolution is reverted rather than kept.
            if (m_confirmationDialogVisible)
            {
                OnConfirmationDialogTimeout();
            }
        }

        /// <summary>
        /// Rebuilds the options and the mapping list from scratch, putting entries of the display's
        /// own aspect ratio first and the other ratio after them. RefreshDropdownValue then selects
        /// the entry equal to the current screen size. If no entry matched, the closest entry from
        /// RenderingManager is selected instead.
        /// </summary>
        public void RefreshResolution(FullScreenMode currentWindowMode)
        {
            // Becomes true if any added entry equals the current Screen.width and Screen.height.
            bool isResolutionCurrent = false;

            Resolution[] displayResolutions = Screen.resolutions;
            ResolutionAspectRatio currentDisplayRatio = GetDisplayAspectRatio();

            // Cleared here because AddResolutionsMatchingAspectRatio only appends.
            m_resolutionDropdown.options.Clear();

            // Consider first suggested options
            m_dropdownIndexMappings = new List<int>();
            // Example: a display whose largest mode is 2560x1440 lists 16:9 entries before 16:10
            // ones; one topping out at 1920x1200 lists 16:10 first.
            if (currentDisplayRatio == ResolutionAspectRatio.AR_16x9)
            {
                isResolutionCurrent = AddResolutionsMatchingAspectRatio(ResolutionAspectRatio.AR_16x9, currentWindowMode, displayResolutions);
                isResolutionCurrent |= AddResolutionsMatchingAspectRatio(ResolutionAspectRatio.AR_16x10, currentWindowMode, displayResolutions);
            }
            else
            {
                isResolutionCurrent = AddResolutionsMatchingAspectRatio(ResolutionAspectRatio.AR_16x10, currentWindowMode, displayResolutions);
                isResolutionCurrent |= AddResolutionsMatchingAspectRatio(ResolutionAspectRatio.AR_16x9, currentWindowMode, displayResolutions);
            }

            // Refreshes the dropdown to consist of the elements in list.
            RefreshDropdownValue();

            // Correct the value shown in the dropdown if the screen is using custom resolution (does not correspond to game suggested options).
            // (Scenario when game is first launched)
            if (!isResolutionCurrent)
            {
                // This index points into the full resolution list; it is translated through the
                // mapping to the matching dropdown entry.
                int closestIndex = SingletonMonoBehaviour<RenderingManager>.Instance.DetermineClosestResolutionIndex(Screen.width, Screen.height);
                // Converts the full-list index into a dropdown position through the mapping built
                // above.
                int closestDropdownIndex = m_dropdownIndexMappings.IndexOf(closestIndex);
                SetSelectedResolution(SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[closestIndex], closestDropdownIndex, true);

                m_resolutionDropdown.value = closestDropdownIndex;

                // Overrides the false that SetSelectedResolution just set, so the player can apply
                // the closest listed size in place of the unlisted current one.
                m_resolutionUpdateButton.interactable = true;
            }
        }

        private string DetermineLabel(ScreenResolution resolution)
        {
            // Example: 1920 by 1080 with AR_16x9 gives "1920 x 1080 (16 : 9)"; any other ratio
            // gets no suffix.
            string outputString = string.Format("{0} x {1}", resolution.width, resolution.height);

            if (resolution.aspectRatio == ResolutionAspectRatio.AR_16x9)
            {
                outputString += " (16 : 9)";
            }
            else if (resolution.aspectRatio == ResolutionAspectRatio.AR_16x10)
            {
                outputString += " (16 : 10)";
            }

            return outputString;
        }

        /// <summary>
        /// Appends every RenderingManager entry of the given ratio, recording its full-list index
        /// in m_dropdownIndexMappings at the same position as its option. In windowed mode all
        /// entries of the ratio are added. Otherwise only those matching a display mode are added.
        /// Returns whether any added entry equals the current screen size.
        /// </summary>
        private bool AddResolutionsMatchingAspectRatio(ResolutionAspectRatio aspectRatio, FullScreenMode currentWindowMode, Resolution[] displayResolutions)
        {
            bool isResolutionPresentInDropdown = false;

            for (int i = 0; i < SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions().Count; i++)
            {
                if (SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[i].aspectRatio == aspectRatio)
                {
                    if (currentWindowMode != FullScreenMode.Windowed)
                    {
                        // Skip if resolution is unsupported by display.
                        bool isResolutionSupported = false;
                        // The loop stops at the first display mode wider than the entry, so it
                        // only finds matches listed before any wider mode; it expects
                        // displayResolutions ordered by ascending width.
                        for (int k = 0; k < displayResolutions.Length; k++)
                        {
                            if (displayResolutions[k].width > SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[i].width)
                            {
                                break;
                            }
                            if (displayResolutions[k].width == SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[i].width && displayResolutions[k].height == SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[i].height && SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[i].aspectRatio == aspectRatio)
                            {
                                isResolutionSupported = true;
                                break;
                            }
                        }
                        if (!isResolutionSupported)
                        {
                            continue;
                        }
                    }

                    ScreenResolution resolution = SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[i];
                    string label = DetermineLabel(resolution);
                    m_resolutionDropdown.options.Add(new TMP_Dropdown.OptionData(label));
                    // Keeps option position and mapping position aligned, which every
                    // dropdown-index lookup depends on.
                    m_dropdownIndexMappings.Add(i);

                    if (Screen.width == resolution.width && Screen.height == resolution.height)
                    {
                        isResolutionPresentInDropdown = true;
                    }
                }
            }

            return isResolutionPresentInDropdown;
        }

        /// <summary>
        /// Refreshes dropdown value to use the current system resolution and aspect ratio.
        /// </summary>
        private void RefreshDropdownValue()
        {
            //Compare all shown options with current display aspect ratio and resolution.
            for (int i = 0; i < m_dropdownIndexMappings.Count; i++)
            {
                // Each matching entry is made current; if more than one entry matched, the last
                // one would stay selected.
                if (Screen.width == SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[m_dropdownIndexMappings[i]].width &&
                    Screen.height == SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[m_dropdownIndexMappings[i]].height)
                {
                    //If equal, set it as the currently used resolution.
                    SetSelectedResolution(SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[m_dropdownIndexMappings[i]], i, true);
                    m_resolutionDropdown.value = i;
                    m_resolutionDropdown.RefreshShownValue();
                }
            }
        }

        /// <summary>
        /// Takes the display's largest mode by area and classifies it by width over height.
        /// Example: 1920x1200 gives 1.6, below 1.7, so AR_16x10; 2560x1440 gives about 1.78, so
        /// AR_16x9. Any ratio of 1.7 or more, wider ones included, returns AR_16x9. With no modes
        /// reported, 0/0 is NaN, the comparison is false, and AR_16x9 is returned.
        /// </summary>
        private ResolutionAspectRatio GetDisplayAspectRatio()
        {
            Resolution[] resolutions = Screen.resolutions;

            // Determine maximum resolution.
            int maxResolutionWidth = 0;
            int maxResolutionHeight = 0;
            int maxResolutionArea = 0;
            foreach (var resolution in resolutions)
            {
                if (resolution.width * resolution.height > maxResolutionArea)
                {
                    maxResolutionWidth = resolution.width;
                    maxResolutionHeight = resolution.height;
                    maxResolutionArea = resolution.width * resolution.height;
                }
            }

            // Length of longer side divided by the shorter side must be atleast 1.7f for 16:9 aspect ratio.
            if ((float)maxResolutionWidth / (float)maxResolutionHeight < 1.7f)
            {
                return ResolutionAspectRatio.AR_16x10;
            }

            return ResolutionAspectRatio.AR_16x9;
        }

        /// <summary>
        /// index is a dropdown position. makeCurrent marks it as the applied entry, and the update
        /// button is enabled only when the selection differs from that entry. Example: current 2,
        /// player picks 4, so the button is enabled; picking 2 again disables it.
        /// </summary>
        private void SetSelectedResolution(ScreenResolution resolution, int index, bool makeCurrent)
        {
            m_selectedResolution = resolution;
            if (makeCurrent)
            {
                m_currentResolutionIndex = index;
            }

            if (m_resolutionUpdateButton != null)
            {
                m_resolutionUpdateButton.interactable = m_currentResolutionIndex != index ? true : false;
            }
        }

        #region Button Events

        public void OnResolutionSelectionChanged(int index)
        {
            // The dropdown position is mapped to the full list; the selection is not made current
            // until it is kept.
            SetSelectedResolution(SingletonMonoBehaviour<RenderingManager>.Instance.GetScreenResolutions()[m_dropdownIndexMappings[index]], index, false);

            if (m_canPlaySfx)
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
            }
        }

        public void UpdateResolution()
        {
            // Documentation states this is the previous resolution, not the preferred resolution that was just set.
            m_previousWidth = Screen.width;
            m_previousHeight = Screen.height;

            Debug.Log(string.Format("Setting screen resolution to {0}x{1} in {2}", m_selectedResolution.width, m_selectedResolution.height, Screen.fullScreenMode.ToString()));
            // Keeps the current full-screen mode and changes only the size.
            Screen.SetResolution(m_selectedResolution.width, m_selectedResolution.height, Screen.fullScreenMode);
            EventResolutionChanged.Trigger(m_selectedResolution.width, m_selectedResolution.height);

            // Attempt to open confirmation dialog to confirm resolution change.
            m_remainingDialogDisplayTime = RESOLUTION_CONFIRMATION_DIALOG_DISPLAY_TIME;
            string descriptionLine1 = Singleton<Localization>.Instance.GetString("options_menu_resolution_change_line_one", true);
            string descriptionLine2 = Singleton<Localization>.Instance.GetString("options_menu_resolution_change_line_two_prefix", true) + " " + m_remainingDialogDisplayTime.ToString() + " " + Singleton<Localization>.Instance.GetString("options_menu_resolution_change_line_two_suffix", true);
            string keepChangesString = Singleton<Localization>.Instance.GetString("options_menu_resolution_change_keep_changes", true);
            string revertChangesString = Singleton<Localization>.Instance.GetString("options_menu_resolution_change_revert", true);
            // Both dialog actions hand UI focus back to the dropdown and play the confirm sound;
            // they differ only in keeping or reverting.
            Action confirmButtonOnClickAction = () =>
            {
                ButtonKeepResolution();
                EventSystem.current.SetSelectedGameObject(m_resolutionDropdown.gameObject);
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
            };
            Action cancelButtonOnClickAction = () =>
            {
                ButtonRevert();
                EventSystem.current.SetSelectedGameObject(m_resolutionDropdown.gameObject);
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm);
            };
            SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.Default,
                descriptionLine1, descriptionLine2, confirmButtonOnClickAction, keepChangesString, cancelButtonOnClickAction, revertChangesString, ScreenStackBhv.Layer.PauseModal, false);
            // Applied after ShowConfirmationDialog, on the dialog that was just shown.
            SingletonMonoBehaviour<CommonUiBhv>.Instance.SetConfirmationDialogTitleFontSize(CommonUiBhv.ConfirmationDialogType.Default, RESOLUTION_CONFIRMATION_DIALOG_TITLE_FONT_SIZE);

            // If confirmation dialog is opened on the main menu, disable the blur effect.
            if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
            {
                SingletonMonoBehaviour<ScreenStackBhv>.Instance.SetBlurCanvasEnabled(false);
            }

            // Start timer if confirmmationDialog is confirmed open.
            m_confirmationDialogVisible = true;
        }

        private void HandleEventMonitorSwapStarted(EventMonitorSwapStarted evt)
        {
            // Recorded before the swap so HandleEventMonitorSwapped can tell whether the size
            // changed.
            m_preSwapResolutionWidth = Screen.width;
            m_preSwapResolutionHeight = Screen.height;
        }

        private void HandleEventMonitorSwapped(EventMonitorSwapped evt)
        {
            // The refresh reads the post-swap display modes and screen size, then
            // m_selectedResolution holds the matched or closest entry that is saved below.
            RefreshResolution(Screen.fullScreenMode);

            // Save new prefs to save previously used resolution.
            PlayerPrefs.SetInt("RHResolutionHeight", m_selectedResolution.height);
            PlayerPrefs.SetInt("RHResolutionWidth", m_selectedResolution.width);

            // The event is raised only when the swap actually changed the size.
            if (Screen.width != m_preSwapResolutionWidth ||
                Screen.height != m_preSwapResolutionHeight)
            {
                EventResolutionChanged.Trigger(Screen.width, Screen.height);
            }
        }

        private void HandleEventWindowModeChanged(EventWindowModeChanged evt)
        {
            // Uses the mode from the event rather than Screen.fullScreenMode, so the filtering
            // matches the new mode.
            RefreshResolution(evt.m_NewMode);

            // Save new prefs to save previously used resolution.
            PlayerPrefs.SetInt("RHResolutionHeight", m_selectedResolution.height);
            PlayerPrefs.SetInt("RHResolutionWidth", m_selectedResolution.width);
        }

        private void ButtonKeepResolution()
        {
            m_confirmationDialogVisible = false;
            // The dropdown position becomes the applied one, so the update button stays disabled
            // until a different entry is picked.
            m_currentResolutionIndex = m_resolutionDropdown.value;
            m_resolutionUpdateButton.interactable = false;

            // Save new prefs to save previously used resolution.
            PlayerPrefs.SetInt("RHResolutionHeight", m_selectedResolution.height);
            PlayerPrefs.SetInt("RHResolutionWidth", m_selectedResolution.width);

            Debug.Log(string.Format("Screen resolution accepted at {0}x{1} in {2}", Screen.width, Screen.height, Screen.fullScreenMode.ToString()));
        }

        private void ButtonRevert()
        {
            m_confirmationDialogVisible = false;

            // Screen.SetResolution takes effect when the current frame ends, so the log below
            // still reports the size being reverted from.
            Screen.SetResolution(m_previousWidth, m_previousHeight, Screen.fullScreenMode);
            EventResolutionChanged.Trigger(m_previousWidth, m_previousHeight);

            Debug.Log(string.Format("Screen resolution reverted from {0}x{1} in {2}", Screen.width, Screen.height, Screen.fullScreenMode.ToString()));
            // The rebuild is deferred one frame so RefreshResolution reads the restored size.
            StartCoroutine(UpdateResolutionAfterRevert());
        }

        private IEnumerator UpdateResolutionAfterRevert()
        {
            // Waits one frame for the reverted resolution to take effect.
            yield return null;
            RefreshResolution(Screen.fullScreenMode);
        }

        #endregion
    }
}
