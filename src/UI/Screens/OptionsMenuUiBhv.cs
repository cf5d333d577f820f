/*
 * Runs the options screen, where one tab and page is shown per option group. Start records the
 * audio driver name and vSync count into the data context, sets up the entry pools, optionally
 * fills the editor-prefs debug tab, and hides every page. Each push registers listeners, spawns a
 * toggle or slider entry for every OptionsValue not excluded on the current platform, and picks
 * each tab's first selectable. The toggle and slider callbacks look up an entry's OptionsValue by
 * its GameObject in m_populatedOptions and write the value to the store named by its save type.
 * Popping the screen saves the game options and profile and removes the listeners, and
 * m_buttonIndex records the open tab, or -1 when none is open.
 */
using Assets.Code.Actor;
using ActorController = Assets.Code.Actor.ActorController;
using Assets.Code.Actor.Events;
using Assets.Code.Audio;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Options;
using Assets.Code.Platform;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Screens {

/// <summary>
/// Carries whether the screen was opened as the primary pause menu, which adds an open sound on
/// push and a close sound on pop.
/// </summary>
public class OptionsMenuPushParams : UiScreenPushParams
{
	public readonly bool m_isPrimaryPauseMenu;

	public OptionsMenuPushParams(bool isPrimaryPauseMenu)
	{
		m_isPrimaryPauseMenu = isPrimaryPauseMenu;
	}
}


public class OptionsMenuUiBhv : UiScreenBhv
{
	/// <summary>
	/// One entry per tab: m_group is matched against OptionsValue groups, m_layout is the parent
	/// that spawned entries go under, and m_firstSelected is filled in during each push rather than
	/// in the inspector.
	/// </summary>
	[Serializable]
	public class OptionsTab
	{
		public OptionsValue.OptionGroup m_group;
		public Button m_button;
		public GameObject m_page;
		public Transform m_layout;
		public CanvasGroup m_highlightCanvasGroup;

		[HideInInspector]
		public GameObject m_firstSelected;
	}

	#region Fields

	/// <summary>
	/// Keys into data contexts: c_audioDeviceName and c_graphicsvSync for this screen's context,
	/// and c_optionName for each spawned entry's context.
	/// </summary>
	const string c_audioDeviceName = "audio_device_name";
	const string c_graphicsvSync = "graphics_vSyncCount";
	const string c_optionName = "option_name";
	const string c_uiBlurOn = "UI_BLUR_ON";

	[Header("Options Menu")]
	[SerializeField]
	private DataContextBhv m_dataContextBhv;
	/// <summary>
	/// Write-only: it only forwards the value to the data context, so there is nothing to read
	/// back.
	/// </summary>
	private string AudioDeviceName
	{
		set
		{
			m_dataContextBhv.SetStringValue(c_audioDeviceName, value);
		}
	}
	[SerializeField]
	private List<OptionsTab> m_tabs;
	[SerializeField]
	private List<GameObject> m_debugButtons;
	[SerializeField]
	private GameObject m_experimentalSection;
	[SerializeField]
	private Transform m_contentTransform;
	[SerializeField]
	private TMP_InputField m_filterTextInputField;
	[SerializeField]
	private PlayableDirector m_panelDirector;
	[SerializeField]
	private Transform m_tabsParent;
	[SerializeField]
	private PlayableAsset m_keybindingOpen;
	[SerializeField]
	private PlayableAsset m_keybindingClose;

	[Header("Debug Editor Prefs")]
	[SerializeField]
	private GameObjectPoolBhv m_editorPrefsTogglePool;
	[SerializeField]
	private GameObjectPoolBhv m_editorPrefsTextEntryPool;
	[SerializeField]
	private GameObjectPoolBhv m_editorPrefsLabelPool;

	[Header("Population")]
	[SerializeField]
	private GameObjectPoolBhv m_optionsTogglePool;
	[SerializeField]
	private GameObjectPoolBhv m_optionsSliderPool;

	#endregion

	#region Common Functions

	protected override void Awake()
	{
		base.Awake();

		// The experimental section stays hidden unless the experimental build command-line
		// argument is set.
		if (m_experimentalSection != null && !CommandLineUtils.IsExperimentalBuildArgSet())
		{
			m_experimentalSection.SetActive(false);
		}
	}

	protected override void Start()
	{
		bool audioNameResult = AudioSystemUtils.TryGetActiveDriverName(out string activeDriverName);
		// A fixed placeholder is shown when the active driver name cannot be read.
		AudioDeviceName = audioNameResult ? activeDriverName : "<unknown>";

		m_optionsTogglePool.Init();
		m_optionsSliderPool.Init();

		// This one flag both decides whether the editor-prefs tab is filled and sets whether every
		// debug button is visible.
		bool isEditorPrefsEnabled = Debug.isDebugBuild || CommandLineUtils.IsEditorPrefsEnabled();
		if (isEditorPrefsEnabled)
		{
			FillEditorPrefsTab();
		}

		m_dataContextBhv.SetIntValue(c_graphicsvSync, QualitySettings.vSyncCount);

		foreach (OptionsTab tab in m_tabs)
		{
			// Every page starts hidden, and a page only appears through HandleTabButtonClick.
			tab.m_page.SetActive(false);
		}

		foreach (GameObject debugButton in m_debugButtons)
		{
			debugButton.SetActive(isEditorPrefsEnabled);
		}

		base.Start();
	}

	/// <summary>
	/// Has an effect only while a controller is the active device: it selects the open tab's first
	/// selectable, or the first tab's button when no tab is open.
	/// </summary>
	public void ResetSelection()
	{
		if (m_buttonIndex != -1)
		{
			OptionsTab tab = m_tabs[m_buttonIndex];

			if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				EventSystem.current.SetSelectedGameObject(tab.m_firstSelected);
			}
		}
		else if (m_tabs.Count > 0)
		{
			OptionsTab tab = m_tabs[0];
			if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				EventSystem.current.SetSelectedGameObject(tab.m_button.gameObject);
			}
		}
	}

	#endregion

	#region Tab Button Management

	/// <summary>
	/// Shows only the page whose index matches and hides the rest, so passing -1, as GoBack does,
	/// hides every page. With a controller it selects m_firstSelected, which can be null if no
	/// selectable was found for that tab.
	/// </summary>
	void HandleTabButtonClick(int buttonIndex)
	{
		m_buttonIndex = buttonIndex;

		for (int i = 0; i < m_tabs.Count; i++)
		{
			OptionsTab tab = m_tabs[i];

			if (i == buttonIndex)
			{
				tab.m_page?.SetActive(true);

				if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
				{
					EventSystem.current.SetSelectedGameObject(tab.m_firstSelected);
				}
			}
			else
			{
				tab.m_page?.SetActive(false);
			}
		}
	}

	#endregion
	#region UiScreenBhv Overrides

	public override void OnScreenPushed(UiScreenPushParams pushParams)
	{
		base.OnScreenPushed(pushParams);

		AddScreenListeners();

		UiUtils.BuildNavigationFromLayoutTransformVertical(m_tabsParent);

		// Entries must be spawned before the per-group navigation below, because that navigation
		// reads the layout children and, for CONTROL, m_populatedOptions.
		BuildOptionsFromOptionsValues();

		SetupButtonNavigationForOptionGroup(OptionsValue.OptionGroup.AUDIO);
		SetupButtonNavigationForOptionGroup(OptionsValue.OptionGroup.GAME);
		SetupButtonNavigationForOptionGroup(OptionsValue.OptionGroup.GRAPHICS);
		SetupButtonNavigationForOptionGroup(OptionsValue.OptionGroup.CONTROL);

		if (pushParams is OptionsMenuPushParams optionsParams && optionsParams.m_isPrimaryPauseMenu)
		{
			AudioMgr.Instance.Play(AudioPathsBhv.MainMenuOptionsMenuOpen);
		}

		// Mouse and keyboard users land straight on the first tab. Controller users stay on the
		// tab list until they pick a tab.
		if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD)
		{
			HandleTabButtonClick(0);
		}

		if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
		{
			// On the main menu the blur comes from this shader keyword, and the screen stack's
			// blur canvas is turned off instead.
			Shader.EnableKeyword(c_uiBlurOn);
			ScreenStackBhv.Instance.SetBlurCanvasEnabled(false);

			MainMenuUiBhv.Instance.OnMainMenuOptionsActive(true);
		}
	}

	/// <summary>
	/// Each of the four groups passed from OnScreenPushed needs a tab in m_tabs, because the tab
	/// returned here is used without a null check. If no selectable is found, m_firstSelected keeps
	/// whatever it held before.
	/// </summary>
	void SetupButtonNavigationForOptionGroup(OptionsValue.OptionGroup optionGroup)
	{
		OptionsTab tab = GetOptionsTab(optionGroup);

		Transform layoutTransform = tab.m_layout;
		UiUtils.BuildNavigationFromLayoutTransformVertical(layoutTransform);

		if (optionGroup == OptionsValue.OptionGroup.CONTROL)
		{
			// The control group takes its first selectable from its own populated entries, not
			// from its layout.
			foreach (KeyValuePair<GameObject, OptionsValue> pair in m_populatedOptions)
			{
				// Dictionary enumeration order decides which CONTROL entry counts as first, taking
				// the first one that has a Selectable in its children.
				if (pair.Value.m_optionGroup == optionGroup && GameObjectUtils.TryGetComponentInChildren(pair.Key, out Selectable selectable))
				{
					tab.m_firstSelected = selectable.gameObject;
					return;
				}
			}
		}
		else
		{
			if (GameObjectUtils.TryGetComponentInChildren(layoutTransform, out Selectable selectable))
			{
				tab.m_firstSelected = selectable.gameObject;
				return;
			}
		}
	}

	/// <summary>
	/// Goes through every OptionsValue instance. Option types other than TOGGLE and SLIDER spawn
	/// nothing, and each spawned entry is keyed by its GameObject so the UI callbacks can find its
	/// OptionsValue.
	/// </summary>
	void BuildOptionsFromOptionsValues()
	{
		foreach (OptionsValue optionsValue in CustomEnum<OptionsValue>.GetInstances())
		{
			OptionsTab optionsTab = GetOptionsTab(optionsValue.m_optionGroup);
			Transform content = optionsTab.m_layout;

			if (!optionsValue.m_excludeFromPlatforms.Contains(PlatformMgr.Instance.Type))
			{
				GameObject optionsEntry = null;
				switch (optionsValue.m_optionType)
				{
					case OptionsValue.OptionType.TOGGLE:
						optionsEntry = m_optionsTogglePool.Spawn(content);
						m_populatedOptions.Add(optionsEntry, optionsValue);
						OptionsPoolItemBhv optionsTogglePoolItemBhv = optionsEntry.GetComponent<OptionsPoolItemBhv>();
						optionsTogglePoolItemBhv.Init(optionsValue);
						break;
					case OptionsValue.OptionType.SLIDER:
						optionsEntry = m_optionsSliderPool.Spawn(content);
						m_populatedOptions.Add(optionsEntry, optionsValue);

						OptionsPoolItemBhv optionsSliderPoolItemBhv = optionsEntry.GetComponent<OptionsPoolItemBhv>();
						optionsSliderPoolItemBhv.Init(optionsValue);
						break;
				}
			}
		}
	}

	public void OnOptionHover(GameObject gameObject)
	{
	}

	public override void OnScreenPopped()
	{
		base.OnScreenPopped();

		// Saving happens on every pop, whichever tab was changed.
		OptionsGame.SaveToJson();
		SaveUtils.SaveCurrentProfile();

		RemoveScreenListeners();

		// The back sound plays only when the screen was pushed with OptionsMenuPushParams, and the
		// close sound is added for the primary pause menu.
		if (PushParams is OptionsMenuPushParams optionsParams)
		{
			AudioMgr.Instance.Play(AudioPathsBhv.SharedBack);

			if (optionsParams.m_isPrimaryPauseMenu)
			{
				AudioMgr.Instance.Play(AudioPathsBhv.MainMenuOptionsMenuClose);
			}
		}

		if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
		{
			// Undoes the blur keyword enabled in OnScreenPushed on the main menu.
			Shader.DisableKeyword(c_uiBlurOn);

			MainMenuUiBhv.Instance.OnMainMenuOptionsActive(false);
		}
	}

	/// <summary>
	/// These change listeners are paired one-to-one with RemoveScreenListeners.
	/// </summary>
	void AddScreenListeners()
	{
		TextBasedEditorPrefsBaseType.ENABLE_CHEATS.AddChangeListener(OnEnableCheatsToggle);
		TextBasedEditorPrefsBaseType.BATTLE_TEST_CONTROLS.AddChangeListener(OnBattleTestControlsToggle);
		TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_1_CONTROLLER.AddChangeListener(OnBattleTestTeam1ControllerChange);

		int buttonTabIndex = 0;
		foreach (OptionsTab tab in m_tabs)
		{
			// A fresh copy is taken each pass so that each lambda keeps its own index. With four
			// tabs, capturing buttonTabIndex directly would make every button call
			// HandleTabButtonClick(4).
			int capturedIndex = buttonTabIndex;
			tab.m_button?.onClick.AddListener(
				() =>
				{ HandleTabButtonClick(capturedIndex); }
			);
			buttonTabIndex++;
		}

		InputSystemBhv.AddListener(c_selectOnEmpty, HandleInputSelectOnEmpty);
	}

	void RemoveScreenListeners()
	{
		TextBasedEditorPrefsBaseType.ENABLE_CHEATS.RemoveChangeListener(OnEnableCheatsToggle);
		TextBasedEditorPrefsBaseType.BATTLE_TEST_CONTROLS.RemoveChangeListener(OnBattleTestControlsToggle);
		TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_1_CONTROLLER.RemoveChangeListener(OnBattleTestTeam1ControllerChange);

		InputSystemBhv.RemoveListener(c_selectOnEmpty, HandleInputSelectOnEmpty);
	}

	/// <summary>
	/// If a tab is open, it closes the tab and returns true only when the pause menu is active with
	/// mouse and keyboard, otherwise false. With no tab open it returns true. Under a controller,
	/// the tab's button is selected first so focus returns to the tab list.
	/// </summary>
	public override bool GoBack()
	{
		if (m_buttonIndex != -1)
		{
			if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				EventSystem.current.SetSelectedGameObject(m_tabs[m_buttonIndex].m_button.gameObject);
			}
			HandleTabButtonClick(-1);

			if (CommonUiBhv.Instance.IsPauseMenuActive() && InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		return true;
	}

	protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
	{
		// update the labels
		foreach (var kvp in m_populatedOptions)
		{
			// Sets each entry's name key again so its label is refreshed after the language
			// fallbacks change.
			kvp.Key.GetComponent<DataContextBhv>().SetStringValue(c_optionName, kvp.Value.m_locKey);
		}
	}

	#endregion

	#region Input

	const string c_selectOnEmpty = "SelectOnEmpty";

	/// <summary>
	/// Gives focus back when the SelectOnEmpty action fires while nothing is selected.
	/// </summary>
	void HandleInputSelectOnEmpty(string actionName, InputActionDelegateValues values)
	{
		if (EventSystem.current.currentSelectedGameObject == null)
		{
			ResetSelection();
		}
	}

	#endregion

	#region Handlers

	void OnEnableCheatsToggle()
	{
		// Subscribes or unsubscribes the cheat buttons to match the pref's current value.
		bool enableCheats = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ENABLE_CHEATS);

		if (enableCheats)
		{
			Cheats.SubscribeCheatButtons();
		}
		else
		{
			Cheats.UnsubscribeCheatButtons();
		}
	}

	void OnBattleTestControlsToggle()
	{
		// Does nothing when no combat UI exists.
		if (!CombatUiBhv.HasInstance())
		{
			return;
		}

		CombatUiBhv.Instance.CheckToEnableDebugObjects();
	}

	void OnBattleTestTeam1ControllerChange()
	{
		// The comparison ignores case, so "test" gives TEST. Any value other than INPUT or TEST
		// sends COUNT.
		string team1Value = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.BATTLE_TEST_TEAM_1_CONTROLLER);

		ActorController.ActorControllerType controllerType = ActorController.ActorControllerType.COUNT;
		if (team1Value.ToUpperInvariant() == "INPUT")
		{
			controllerType = ActorController.ActorControllerType.INPUT;
		}
		else if (team1Value.ToUpperInvariant() == "TEST")
		{
			controllerType = ActorController.ActorControllerType.TEST;
		}

		EventDebugUpdateEnemyTeamControllers.Trigger(controllerType);
	}

	#endregion

	#region EditorPrefs

	const string c_labelText = "LabelText";

	/// <summary>
	/// Holds the group labels spawned in FillEditorPrefsTab so that filtering always keeps them
	/// visible.
	/// </summary>
	List<Transform> m_groupLabelList = new List<Transform>();

	/// <summary>
	/// For each group it spawns a label named "Group - " plus the group name, then widgets for the
	/// members marked m_displaysInGame. Labels and widgets all go under m_contentTransform. It does
	/// nothing without a content transform.
	/// </summary>
	void FillEditorPrefsTab()
	{
		if (m_contentTransform == null)
		{
			return;
		}

		// add new ones to the tab
		foreach (TextBasedEditorPrefsGroup group in TextBasedEditorPrefsBaseType.GetTextBasedEditorPrefsGroupDictionary().Values)
		{
			GameObject tabLabel = m_editorPrefsLabelPool.Spawn(m_contentTransform);
			if (tabLabel != null)
			{
				tabLabel.name = "Group - " + group.GetName();

				// set the text
				GameObject tabLabelTextChild = tabLabel.transform.Find(c_labelText)?.gameObject;
				if (tabLabelTextChild != null)
				{
					TextMeshProUGUI tabText = tabLabelTextChild.GetComponent<TextMeshProUGUI>();
					if (tabText != null)
					{
						tabText.text = group.GetName();
					}
				}

				// keep a list of these labels to show/hide
				m_groupLabelList.Add(tabLabel.transform);
			}

			foreach (TextBasedEditorPrefsBaseType editorPref in group.GetMembers())
			{
				if (!editorPref.m_displaysInGame)
				{
					continue;
				}
				editorPref.GenerateUIWidget(m_editorPrefsTogglePool, m_editorPrefsTextEntryPool, m_contentTransform);
			}
		}
	}

	/// <summary>
	/// Works on the direct children of m_contentTransform. An empty filter shows them all, and
	/// group labels always stay shown. Any other child is shown when its GameObject name contains
	/// the filter, ignoring case, so "cam" keeps a child named "ShowCamera". Displayed text is not
	/// matched.
	/// </summary>
	public void OnFilterTextChanged()
	{
		string filter = m_filterTextInputField.text;

		foreach (Transform t in m_contentTransform)
		{
			if (StringUtils.IsNullOrEmpty(filter) || (m_groupLabelList != null && m_groupLabelList.Contains(t)))
			{
				t.gameObject.SetActive(true);
				continue;
			}

			t.gameObject.SetActive(t.gameObject.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
		}
	}

	public void ClearFilter()
	{
		// Clearing the text only empties the field. Children are shown again the next time
		// OnFilterTextChanged runs.
		m_filterTextInputField.text = "";
	}

	#endregion

	#region Misc

	const string c_userReportPrivacyNoticeTitle = "user_report_privacy_notice_title";
	const string c_userReportPrivacyNoticeDescription = "user_report_privacy_notice_description";
	const string c_userReportPrivacyNoticeSendReportButton = "user_report_privacy_notice_send_report_button";
	const string c_userReportPrivacyNoticeCancelButton = "user_report_privacy_notice_cancel_button";

	public void ButtonCredits()
	{
		StartCoroutine(CommonUiBhv.Instance.ShowCredits());
	}

	/// <summary>
	/// Shows a localized privacy notice. Confirming plays a click and opens the user report screen
	/// on the Pause layer, while the second button only plays the click.
	/// </summary>
	public void ButtonFeedback()
	{
		string userReportPrivacyNoticeTitle = Singleton<Localization>.Instance.GetString(c_userReportPrivacyNoticeTitle, true);
		string userReportPrivacyNoticeDescription = Singleton<Localization>.Instance.GetString(c_userReportPrivacyNoticeDescription, true);
		string userReportPrivacyNoticeSendReportButton = Singleton<Localization>.Instance.GetString(c_userReportPrivacyNoticeSendReportButton, true);
		string userReportPrivacyNoticeCancelButton = Singleton<Localization>.Instance.GetString(c_userReportPrivacyNoticeCancelButton, true);

		Action confirmAction = () =>
		{
			AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
			OnUserReportConsentReceived();
		};

		Action secondAction = () =>
		{
			AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
			// No action needed - just close the dialog
		};

		CommonUiBhv.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, userReportPrivacyNoticeTitle,
			userReportPrivacyNoticeDescription, confirmAction, userReportPrivacyNoticeSendReportButton,
			secondAction, userReportPrivacyNoticeCancelButton, ScreenStackBhv.Layer.PauseModal);

		if (GameModeMgr.CurrentMode == GameModeType.MAIN_MENU)
		{
			// On the main menu the blur canvas is turned off again after the dialog is shown.
			ScreenStackBhv.Instance.SetBlurCanvasEnabled(false);
		}
	}

	void OnUserReportConsentReceived()
	{
		UserReportingUiBhv.UserReportingUiPushParams userReportingUiPushParams = new UserReportingUiBhv.UserReportingUiPushParams(false);
		CommonUiBhv.Instance.ShowUserReportScreen(userReportingUiPushParams, ScreenStackBhv.Layer.Pause);
	}
	#endregion

	/// <summary>
	/// Linear search that returns the first tab with the group, or null when none has it.
	/// </summary>
	OptionsTab GetOptionsTab(OptionsValue.OptionGroup group)
	{
		foreach (OptionsTab tab in m_tabs)
		{
			if (tab.m_group == group)
			{
				return tab;
			}
		}

		return null;
	}

	/// <summary>
	/// Fills up on each push, keyed by entry GameObject. The toggle and slider callbacks index it
	/// directly, so the GameObject they pass must be a populated entry.
	/// </summary>
	Dictionary<GameObject, OptionsValue> m_populatedOptions = new Dictionary<GameObject, OptionsValue>();

	/// <summary>
	/// -1 means no page is open, and ResetSelection and GoBack branch on it.
	/// </summary>
	int m_buttonIndex = -1;

	#region Options Functions

	public void OnOptionsToggle(GameObject parent)
	{
		OptionsValue optionValue = m_populatedOptions[parent];

		// Reads the first Toggle found under the entry.
		Toggle toggle = parent.GetComponentInChildren<Toggle>();

		// Only GAME, DEVICE and RUN are handled; any other save type is silently ignored. The
		// RUN branch assumes a RunBhv instance exists.
		if (optionValue.m_saveType == OptionsValue.OptionSaveType.GAME)
		{
			OptionsGame.Instance.ProfileOptions.SetBoolValue(optionValue, toggle.isOn);
		}
		else if (optionValue.m_saveType == OptionsValue.OptionSaveType.DEVICE)
		{
			OptionsDeviceBhv.Instance.SaveBoolPref(optionValue, toggle.isOn);
		}
		else if (optionValue.m_saveType == OptionsValue.OptionSaveType.RUN)
		{
			RunBhv.Instance.RunOptions.SetBoolValue(optionValue, toggle.isOn);
		}
	}

	public void OnSliderValueChanged(GameObject parent)
	{
		OptionsValue optionValue = m_populatedOptions[parent];

		Slider slider = parent.GetComponentInChildren<Slider>();

		float minValue = optionValue.m_minValue;
		float maxValue = optionValue.m_maxValue;
		float currentValue = slider.value;
		// Maps the slider linearly onto the option's range, treating the slider as running from 0
		// to 1. For example, min 0.5, max 2 and value 0.5 gives 1.5 × 0.5 + 0.5 = 1.25.
		float scaledValue = ((maxValue - minValue) * currentValue) + minValue;

		if (optionValue.m_saveType == OptionsValue.OptionSaveType.GAME)
		{
			OptionsGame.Instance.ProfileOptions.SetFloatValue(optionValue, scaledValue);
		}
		else if (optionValue.m_saveType == OptionsValue.OptionSaveType.DEVICE)
		{
			OptionsDeviceBhv.Instance.SaveFloatPref(optionValue, scaledValue);
		}
		else if (optionValue.m_saveType == OptionsValue.OptionSaveType.RUN)
		{
			RunBhv.Instance.RunOptions.SetFloatValue(optionValue, scaledValue);
		}
	}

	public void OnTooltipTestButton()
	{
		CommonUiBhv.Instance.ShowDebugTooltipScreen();
	}

	public void OnEditorPrefPartyBuilderButton()
	{
		CommonUiBhv.Instance.ShowEditorPrefPartyBuilderScreen();
	}

	public void OnKeybindingContainerOpen()
	{
		// The director is reset before playing the open timeline so that it starts from the
		// beginning.
		PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_panelDirector, null);
		m_panelDirector.Play(m_keybindingOpen);
	}

	public void OnKeybindingContainerClose()
	{
		// Same reset as the open path, before playing the close timeline.
		PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_panelDirector, null);
		m_panelDirector.Play(m_keybindingClose);
	}

	#endregion
}

} // namespace Assets.Code.UI.Screens
