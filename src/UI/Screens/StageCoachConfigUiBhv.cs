/*
 * Runs the stage coach sheet sub-screen, which fills four upgrade slot containers from the current
 * run's stage coach inventories and shows coach stats through a data context. It also handles
 * renaming the coach and, in inn mode, offers armour and wheel repair buttons. A push clears the
 * slots, decides editability, sets the title and repair buttons by game mode, then calls Refresh,
 * plays open audio, lays the panel out for the input device and selects the first general slot.
 * Renaming goes from OnEditNameButtonPressed to OnEdittingName to OnEditNameComplete. These share
 * m_lastValidName and a can-drive delegate that stops the vehicle from driving while text is
 * typed. The notification checks compare the player's items, empty coach slots and affordable inn
 * repairs.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Map;
using Assets.Code.Math;
using Assets.Code.Platform;
using Assets.Code.Player;
using Assets.Code.Profile;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Source;
using Assets.Code.Tutorial;
using Assets.Code.Tutorial.Events;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using FMODUnity;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Code.UI.Screens
{
	public class StageCoachConfigUiBhv : SubScreenElementBhv
	{
		public const string INPUT_ACTION_ID = "StageCoach";

		private const string DATA_VALUE_STAGECOACH_TITLE = "stagecoach_title";

		private const string DATA_VALUE_STAGECOACH_CARGO_SLOTS = "stagecoach_cargo_slots";

		private const string DATA_VALUE_STAGECOACH_SCOUT_CHANCE = "stagecoach_scout_chance";

		private const string DATA_VALUE_SHOW_INN_OBJECTS = "show_wainwright";

		[SerializeField]
		private InventoryItemContainerStageCoachUpgradeBhv m_generalSlots;

		[SerializeField]
		private InventoryItemContainerStageCoachUpgradeBhv m_trophySlots;

		[SerializeField]
		private InventoryItemContainerStageCoachUpgradeBhv m_petSlots;

		[SerializeField]
		private InventoryItemContainerStageCoachUpgradeBhv m_flameSlot;

		[SerializeField]
		private Assets.Code.Data.DataContextBhv m_DataContextBhv;

		[SerializeField]
		private CanvasGroup m_baseCanvasGroup;

		[SerializeField]
		private Button m_scSkinButton;

		[SerializeField]
		private TextTooltipBhv m_cargoTooltip;

		[SerializeField]
		private TextTooltipBhv m_scoutChanceTooltip;

		[SerializeField]
		private TMP_InputField m_coachNameInputLabel;

		[SerializeField]
		private Transform m_3DRoot;

		/// <summary>
		/// The 3D root is moved here in world space once it is detached in Awake; the default puts
		/// it 500 units back along negative z.
		/// </summary>
		[SerializeField]
		private Vector3 m_3DWorldSpacePosition = new Vector3(0f, 0f, -500f);

		[SerializeField]
		private Button m_coachSkinCycleButton;

		[SerializeField]
		private GameObject m_repairButtonObj;

		[SerializeField]
		private Transform m_armorRepairBtnContainer;

		[SerializeField]
		private Transform m_wheelRepairBtnContainer;

		[SerializeField]
		private CanvasGroup m_infoSectionCanvasGroup;

		[SerializeField]
		private TabGroupBhv m_tabGroup;

		[SerializeField]
		private RectTransform m_infoSectionContainer;

		/// <summary>
		/// Anchored position for the info section when not in inn controller layout; the controller
		/// value is applied instead by CheckInputDevicePositioning.
		/// </summary>
		[SerializeField]
		private Vector3 m_defaultInfoSectionPosition;

		[SerializeField]
		private Vector3 m_controllerInfoSectionPosition;

		[SerializeField]
		private GameObject m_coachItemContainer;

		[SerializeField]
		private GameObject m_repairTabNotification;

		/// <summary>
		/// Repair button clones made on the first inn push and kept for this object's lifetime, so
		/// later pushes refresh them instead of creating more.
		/// </summary>
		private GameObject m_wheelRepairButton;

		private GameObject m_armourRepairButton;

		private bool m_IsEditable;

		private bool m_IsInputtingText;

		/// <summary>
		/// The coach name as it was before a rename began; it is restored if the rename ends with
		/// an empty field.
		/// </summary>
		private string m_lastValidName;

		/// <summary>
		/// The UI selection before a rename, given back to the EventSystem when the rename
		/// completes.
		/// </summary>
		private GameObject m_selectedGameObjectBeforeRename;

		public bool IsInputtingText => m_IsInputtingText;

		public bool IsEditable => m_IsEditable;

		private static bool IsInn => GameModeMgr.CurrentMode == GameModeType.INN;

		/// <summary>
		/// Closing is blocked while a shared confirmation dialog is showing, so that dialog cannot
		/// be left without its owning screen.
		/// </summary>
		public override bool IsAllowedToClose => base.IsAllowedToClose && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsConfirmationDialogActive;

		protected override bool HasFocus => SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus == InputSystemBhv.InputFocus.STAGECOACH_SHEET;

		public override void OnScreenPushed(UiScreenPushParams pushParams)
		{
			// Slots are cleared before the base push, so elements left from a previous opening are
			// never shown again.
			ClearSlots();
			base.OnScreenPushed(pushParams);
			SetCanvasGroupInteractable(interactable: true);
			StageCoachScreenPushParams stageCoachScreenPushParams = (StageCoachScreenPushParams)pushParams;
			// A null push params object counts as editable. A params object of any other type
			// would make this cast throw.
			m_IsEditable = stageCoachScreenPushParams == null || stageCoachScreenPushParams.m_isEditable;
			// The localized "coach_name_limit" string gives the maximum name length, which is
			// applied to the input field on every push.
			ParseInvariantUtils.TryParse(Singleton<Localization>.Instance.GetString("coach_name_limit", showMissingLocWarning: true), out int nameLimit);
			m_coachNameInputLabel.characterLimit = nameLimit;
			if (IsInn)
			{
				m_DataContextBhv.SetStringValue("stagecoach_title", Singleton<Localization>.Instance.GetString("inn_screen_name_stage_coach", showMissingLocWarning: true));
				m_DataContextBhv.SetBoolValue("show_wainwright", value: true);
				EventTutorialTypeTriggered.Trigger(TutorialType.WAINWRIGHT);
				InnDefinition activeInnDefinition = SingletonMonoBehaviour<InnPresentationBhv>.Instance.ActiveInnDefinition;
				if (activeInnDefinition.SourceRunValueTransactions != null)
				{
					// Only the first armour and the first wheel transaction get a button, because
					// each branch checks that its button has not been made yet.
					for (int i = 0; i < activeInnDefinition.SourceRunValueTransactions.Count; i++)
					{
						SourceDefinition<RunValueTransactionDefinition> sourceDefinition = activeInnDefinition.SourceRunValueTransactions[i];
						EventReference openAudio;
						if (sourceDefinition.Definition.m_RunValueType == RunValueType.STAGE_COACH_ARMOR && m_armourRepairButton == null)
						{
							m_armourRepairButton = UnityEngine.Object.Instantiate(m_repairButtonObj, m_armorRepairBtnContainer);
							openAudio = AudioPathsBhv.StagecoachRepairArmor;
							m_armourRepairButton.GetComponent<RunValueTransactionButtonBhv>().Init(sourceDefinition, openAudio);
						}
						else if (sourceDefinition.Definition.m_RunValueType == RunValueType.STAGE_COACH_WHEELS && m_wheelRepairButton == null)
						{
							m_wheelRepairButton = UnityEngine.Object.Instantiate(m_repairButtonObj, m_wheelRepairBtnContainer);
							openAudio = AudioPathsBhv.StagecoachRepairWheel;
							m_wheelRepairButton.GetComponent<RunValueTransactionButtonBhv>().Init(sourceDefinition, openAudio);
						}
					}
				}
			}
			else
			{
				m_DataContextBhv.SetStringValue("stagecoach_title", Singleton<Localization>.Instance.GetString("stagecoach_sheet_driving_title", showMissingLocWarning: true));
				m_DataContextBhv.SetBoolValue("show_wainwright", value: false);
			}
			// The template button is hidden after any clones are made, so only the instantiated
			// copies show.
			m_repairButtonObj.SetActive(value: false);
			Refresh();
			HandleOpenSfx();
			HandleOpenNarration();
			CheckInputDevicePositioning();
			// The player inventory is filtered to stage coach upgrades only on a plain push; with
			// null params, m_IsEditable is always true here.
			if (stageCoachScreenPushParams == null && m_IsEditable && !SingletonMonoBehaviour<CommonUiBhv>.Instance.TrySetPlayerInventoryFilter(ItemType.STAGE_COACH_UPGRADE))
			{
				Debug.LogWarning("Couldn't set player inventory filter to \"" + ItemType.STAGE_COACH_UPGRADE.GetName() + "\".", base.gameObject);
			}
			// Refresh has just populated the general slots, so element 0 is expected to exist as
			// the initial selection.
			SetFirstSelectedObject(m_generalSlots.GetElement(0).gameObject);
		}

		protected override void OnFinishedOpening()
		{
			base.OnFinishedOpening();
			StageCoachScreenPushParams stageCoachScreenPushParams = (StageCoachScreenPushParams)m_pushParams;
			// When the sheet was opened to equip a particular item, slot selection for that item
			// starts only after the open transition ends.
			if (stageCoachScreenPushParams != null && stageCoachScreenPushParams.m_itemEquipAttemptBhv != null)
			{
				SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.BeginSlotSelect(stageCoachScreenPushParams.m_itemEquipAttemptBhv);
				EventBeginInventoryItemSlotSelect.Trigger(stageCoachScreenPushParams.m_itemEquipAttemptBhv.Item.GetItemType(), stageCoachScreenPushParams.m_itemEquipAttemptBhv);
			}
		}

		public override void OnScreenPopped()
		{
			base.OnScreenPopped();
			ClearSlots();
			// tryToFind is false so the lookup does not search for a GameUIBhv when none is
			// registered.
			if (SingletonMonoBehaviour<GameUIBhv>.HasInstance(tryToFind: false))
			{
				SingletonMonoBehaviour<GameUIBhv>.Instance.CheckToHighlightHUDButtons();
			}
		}

		public override void TryCloseScreen()
		{
			if (HasFocus)
			{
				// Input focus is released before closing, but only if this sheet holds it, so
				// another owner's focus is left alone.
				EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.NO_FOCUS);
			}
			// Close audio plays before the base call. HandleCloseSfx skips it once the state is
			// Closing, so a repeated close does not play it twice.
			HandleCloseSfx();
			base.TryCloseScreen();
		}

		protected override void Awake()
		{
			base.Awake();
			bool isInPrefabEditingScene = GameObjectUtils.IsGameObjectInPrefabEditingScene(base.gameObject);
			// The 3D root is detached only in Play mode and outside prefab editing, so the prefab
			// itself is never restructured.
			if (Application.isPlaying && !isInPrefabEditingScene && m_3DRoot != null)
			{
				m_3DRoot.transform.SetParent(null);
				// The 3D root is moved to the first loaded scene so it no longer lives under the
				// UI hierarchy. Its scale is reset because the canvas scaling it inherited is
				// gone.
				SceneManager.MoveGameObjectToScene(m_3DRoot.gameObject, SceneManager.GetSceneAt(0));
				m_3DRoot.transform.localScale = Vector3.one;
				m_3DRoot.transform.position = m_3DWorldSpacePosition;
			}
		}

		protected void OnDestroy()
		{
			// Once detached, the 3D root is no longer destroyed together with this object, so it
			// is destroyed here. This happens only if it is still unparented.
			if (m_3DRoot != null && m_3DRoot.transform.parent == null)
			{
				UnityEngine.Object.Destroy(m_3DRoot.gameObject);
			}
		}

		protected override void Update()
		{
			// A negative cancel axis ends typing in the name field, unless the platform virtual
			// keyboard is open and handling input itself.
			if (SingletonMonoBehaviour<InputSystemBhv>.Instance.GetAxis("CancelAxis") < 0f && !PlatformMgr.Instance.VirtualKeyboardActive && IsInputtingText)
			{
				m_coachNameInputLabel.DeactivateInputField();
			}
		}

		protected override void AddListeners()
		{
			base.AddListeners();
			// All four handlers use the same priority argument, and RemoveListeners undoes each
			// registration made here.
			EventManager.AddListener<EventInventorySlotsChanged>(HandleEventInventorySlotsChanged, false, -1000);
			EventManager.AddListener<EventBeginInventoryItemSlotSelect>(HandleBeginSlotSelect, false, -1000);
			EventManager.AddListener<EventEndInventoryItemSlotSelect>(HandleEndSlotSelect, false, -1000);
			EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, -1000);
			InputSystemBhv.AddListener("Rename", HandleRename);
			InputSystemBhv.AddListener("PrevTab", HandlePrevFilter);
			InputSystemBhv.AddListener("NextTab", HandleNextFilter);
		}

		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			EventManager.RemoveListener<EventInventorySlotsChanged>(HandleEventInventorySlotsChanged);
			EventManager.RemoveListener<EventBeginInventoryItemSlotSelect>(HandleBeginSlotSelect);
			EventManager.RemoveListener<EventEndInventoryItemSlotSelect>(HandleEndSlotSelect);
			EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
			InputSystemBhv.RemoveListener("Rename", HandleRename);
			InputSystemBhv.RemoveListener("PrevTab", HandlePrevFilter);
			InputSystemBhv.RemoveListener("NextTab", HandleNextFilter);
		}

		private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
		{
			CheckInputDevicePositioning();
		}

		private void HandlePrevFilter(string actionName, InputActionDelegateValues values)
		{
			// Tab switching happens only while the tab group is visible, which is the inn
			// controller layout, and only while this sheet has input focus.
			if (m_tabGroup.gameObject.activeSelf && HasFocus)
			{
				m_tabGroup.SetPrevTabActive();
				UpdateTabLabel();
			}
		}

		private void HandleNextFilter(string actionName, InputActionDelegateValues values)
		{
			if (m_tabGroup.gameObject.activeSelf && HasFocus)
			{
				m_tabGroup.SetNextTabActive();
				UpdateTabLabel();
			}
		}

		/// <summary>
		/// The label follows whichever panel is visible after the switch: the items container,
		/// otherwise the repairs panel.
		/// </summary>
		private void UpdateTabLabel()
		{
			if (m_coachItemContainer.activeInHierarchy)
			{
				m_DataContextBhv.SetStringValue("tab_label", Singleton<Localization>.Instance.GetString("stage_coach_items_tab_label", showMissingLocWarning: true));
			}
			else
			{
				m_DataContextBhv.SetStringValue("tab_label", Singleton<Localization>.Instance.GetString("stage_coach_repairs_tab_label", showMissingLocWarning: true));
			}
		}

		protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
		{
			// Every element of the four slot containers is refreshed so that item text picks up
			// the new language fallbacks.
			int elementCount = m_generalSlots.GetElementCount();
			for (int i = 0; i < elementCount; i++)
			{
				m_generalSlots.GetElement(i).Refresh();
			}
			elementCount = m_petSlots.GetElementCount();
			for (int j = 0; j < elementCount; j++)
			{
				m_petSlots.GetElement(j).Refresh();
			}
			elementCount = m_trophySlots.GetElementCount();
			for (int k = 0; k < elementCount; k++)
			{
				m_trophySlots.GetElement(k).Refresh();
			}
			elementCount = m_flameSlot.GetElementCount();
			for (int l = 0; l < elementCount; l++)
			{
				m_flameSlot.GetElement(l).Refresh();
			}
		}

		private void HandleBeginSlotSelect(EventBeginInventoryItemSlotSelect evt)
		{
			// During item slot selection the info section and skin button are locked so they
			// cannot take focus or clicks. HandleEndSlotSelect unlocks them.
			m_infoSectionCanvasGroup.interactable = false;
			m_scSkinButton.interactable = false;
		}

		private void HandleEndSlotSelect(EventEndInventoryItemSlotSelect obj)
		{
			m_infoSectionCanvasGroup.interactable = true;
			m_scSkinButton.interactable = true;
		}

		private void HandleEventInventorySlotsChanged(EventInventorySlotsChanged obj)
		{
			// Any inventory change refreshes the notification badges of the sub-screen collection,
			// if this screen belongs to one.
			if (m_subScreenCollectionBhv != null)
			{
				m_subScreenCollectionBhv.CheckButtonNotifications();
			}
		}

		/// <summary>
		/// Rebuilds the whole sheet from run state: it clears the containers and sets each one's
		/// editability before populating it from the matching stage coach inventory. It then
		/// refreshes stats, the name, badges, repair buttons and the repair tab marker.
		/// </summary>
		public void Refresh()
		{
			ClearSlots();
			m_generalSlots.SetEditable(m_IsEditable);
			m_trophySlots.SetEditable(m_IsEditable);
			m_petSlots.SetEditable(m_IsEditable);
			m_flameSlot.SetEditable(m_IsEditable);
			// Each container's own SlotType picks which stage coach inventory it shows.
			ItemInventory generalInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(m_generalSlots.SlotType);
			ItemInventory trophyInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(m_trophySlots.SlotType);
			ItemInventory petInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(m_petSlots.SlotType);
			ItemInventory flameInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(m_flameSlot.SlotType);
			m_generalSlots.Populate(new InventoryItemContainerStageCoachUpgradeData(generalInventory, shrinkToFit: false, InventoryItemContainerBhv.DefaultInteractivityPredicate));
			m_trophySlots.Populate(new InventoryItemContainerStageCoachUpgradeData(trophyInventory, shrinkToFit: false, InventoryItemContainerBhv.DefaultInteractivityPredicate));
			m_petSlots.Populate(new InventoryItemContainerStageCoachUpgradeData(petInventory, shrinkToFit: false, InventoryItemContainerBhv.DefaultInteractivityPredicate));
			m_flameSlot.Populate(new InventoryItemContainerStageCoachUpgradeData(flameInventory, shrinkToFit: false, InventoryItemContainerBhv.DefaultInteractivityPredicate));
			RefreshStats();
			m_coachNameInputLabel.text = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetStageCoachName();
			if (m_subScreenCollectionBhv != null)
			{
				m_subScreenCollectionBhv.CheckButtonNotifications();
			}
			if (m_armourRepairButton != null)
			{
				m_armourRepairButton.GetComponent<RunValueTransactionButtonBhv>().Refresh();
			}
			if (m_wheelRepairButton != null)
			{
				m_wheelRepairButton.GetComponent<RunValueTransactionButtonBhv>().Refresh();
			}
			m_repairTabNotification.SetActive(GetShouldShowRepairStagecoachNotification());
			// Cycling skins is possible only with at least two unlocked skins in the current
			// profile.
			m_coachSkinCycleButton.interactable = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetUnlockedStageCoachSkins().Count > 1;
		}

		private void ClearSlots()
		{
			m_generalSlots.RemoveAllElements();
			m_trophySlots.RemoveAllElements();
			m_petSlots.RemoveAllElements();
			m_flameSlot.RemoveAllElements();
		}

		private void CheckInputDevicePositioning()
		{
			// An inn with a controller uses a tabbed layout: the items panel shows, the info
			// section is hidden and the tab label starts on items. Every other case shows both
			// panels and hides the tabs.
			if (GameModeMgr.CurrentMode == GameModeType.INN && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				m_tabGroup.gameObject.SetActive(value: true);
				m_coachItemContainer.SetActive(value: true);
				m_infoSectionContainer.gameObject.SetActive(value: false);
				m_infoSectionContainer.anchoredPosition = m_controllerInfoSectionPosition;
				m_DataContextBhv.SetStringValue("tab_label", Singleton<Localization>.Instance.GetString("stage_coach_items_tab_label", showMissingLocWarning: true));
			}
			else
			{
				m_tabGroup.gameObject.SetActive(value: false);
				m_coachItemContainer.SetActive(value: true);
				m_infoSectionContainer.gameObject.SetActive(value: true);
				m_infoSectionContainer.anchoredPosition = m_defaultInfoSectionPosition;
			}
		}

		public void RefreshStats()
		{
			string cargoSlotsFormat = Singleton<Localization>.Instance.GetString("stagecoach_sheet_cargo_slots", showMissingLocWarning: true);
			// The cargo line shows the inventory rules' default size, not any value derived from
			// the coach.
			m_DataContextBhv.SetStringValue("stagecoach_cargo_slots", string.Format(cargoSlotsFormat, RulesManager.GetRules<InventoryRules>().m_defaultSize));
			// The tooltip is filled through a post-start callback so its content is set after the
			// tooltip has finished starting.
			m_cargoTooltip.AddPostStartCallback(delegate
			{
				m_cargoTooltip.Populate(RulesManager.GetRules<InventoryRules>().m_defaultSize + " [base]");
			});
			// Current armour from run values is formatted against the base maximum stat. The wheel
			// line below does the same for wheels.
			m_DataContextBhv.SetStringValue("armor_stat_label", string.Format(Singleton<Localization>.Instance.GetString("stage_coach_sheet_armor_stat_label", showMissingLocWarning: true), SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_ARMOR), SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetBaseStatValue(RunStatType.STAGE_COACH_ARMOR_MAX_VALUE)));
			m_DataContextBhv.SetStringValue("wheel_stat_label", string.Format(Singleton<Localization>.Instance.GetString("stage_coach_sheet_wheel_stat_label", showMissingLocWarning: true), SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_WHEELS), SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetBaseStatValue(RunStatType.STAGE_COACH_WHEELS_MAX_VALUE)));
		}

		private void HandleRename(string actionname, InputActionDelegateValues values)
		{
			// Rename input counts only when performed, while the sheet has focus and no item slot
			// selection is in progress.
			if (values.m_performed && HasFocus && !SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.IsSlotSelect)
			{
				OnEditNameButtonPressed();
			}
		}

		public void OnEditNameButtonPressed()
		{
			m_selectedGameObjectBeforeRename = EventSystem.current.currentSelectedGameObject;
			m_coachNameInputLabel.ActivateInputField();
			// The old name is saved before the field is emptied, so that an empty result can
			// revert to it.
			m_lastValidName = m_coachNameInputLabel.text;
			m_coachNameInputLabel.text = "";
			m_coachNameInputLabel.caretPosition = 0;
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClick);
		}

		public void OnEdittingName()
		{
			// With a controller the platform virtual keyboard opens, prefilled with the saved name
			// and capped by the same localized limit. A coroutine then waits for the keyboard to
			// close.
			if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				ParseInvariantUtils.TryParse(Singleton<Localization>.Instance.GetString("coach_name_limit", showMissingLocWarning: true), out uint nameLimit);
				if (PlatformMgr.Instance.ShowVirtualKeyboard(nameLimit, m_lastValidName))
				{
					StartCoroutine(SetInputFieldOnVirtualKeyboard());
				}
			}
			m_IsInputtingText = true;
			if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(tryToFind: false))
			{
				IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
				if (vehicleControl != null)
				{
					// A can-drive delegate is registered so the map vehicle is held still while a
					// name is typed. OnEditNameComplete removes it.
					vehicleControl.RegisterCanDriveDelegate(Delegate_CanDrive);
				}
			}
		}

		private IEnumerator SetInputFieldOnVirtualKeyboard()
		{
			// Polls once per frame until the platform keyboard closes.
			while (PlatformMgr.Instance.VirtualKeyboardActive)
			{
				yield return null;
			}
			// An empty keyboard result leaves the input field as it is, so OnEditNameComplete
			// restores m_lastValidName when the field is empty.
			if (string.IsNullOrEmpty(PlatformMgr.Instance.LastVirtualKeyboardInput))
			{
				OnEditNameComplete();
			}
			else
			{
				m_coachNameInputLabel.text = PlatformMgr.Instance.LastVirtualKeyboardInput;
				OnEditNameComplete();
			}
		}

		private bool Delegate_CanDrive()
		{
			// This checks the shared CommonUiBhv typing flag, not this screen's own
			// m_IsInputtingText.
			return !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInputtingText;
		}

		public void OnNameDeselect()
		{
			// Deselecting only clears the typing flag; saving the name and removing the drive
			// delegate happen in OnEditNameComplete.
			m_IsInputtingText = false;
		}

		public void OnEditNameComplete()
		{
			// An empty name is never stored: the name saved when editing began is put back first.
			if (string.IsNullOrEmpty(m_coachNameInputLabel.text))
			{
				m_coachNameInputLabel.text = m_lastValidName;
			}
			SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.SetStageCoachName(m_coachNameInputLabel.text);
			m_IsInputtingText = false;
			if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(tryToFind: false))
			{
				IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
				if (vehicleControl != null)
				{
					vehicleControl.UnregisterCanDriveDelegate(Delegate_CanDrive);
				}
			}
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClickBack);
			// Selection returns to the object recorded when the rename started.
			EventSystem.current.SetSelectedGameObject(m_selectedGameObjectBeforeRename);
		}

		/// <summary>
		/// True when the player holds a general item and the coach has an empty general slot, or
		/// the same holds for trophies, or a repair notification applies. Pet and flame slots are
		/// not checked.
		/// </summary>
		public override bool GetShouldShowNotificationIcon()
		{
			PlayerItemInventory playerInventory = SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory;
			bool hasGeneralItems = playerInventory.HasItemsOfSlotType(ItemSlotType.GENERAL);
			bool hasEmptyGeneralSlot = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL).GetNumberOfEmptySlots() > 0;
			bool canFillGeneralSlot = hasGeneralItems && hasEmptyGeneralSlot;
			bool hasTrophyItems = playerInventory.HasItemsOfSlotType(ItemSlotType.TROPHY);
			bool hasEmptyTrophySlot = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.TROPHY).GetNumberOfEmptySlots() > 0;
			bool canFillTrophySlot = hasTrophyItems && hasEmptyTrophySlot;
			bool shouldShowRepairStagecoachNotification = GetShouldShowRepairStagecoachNotification();
			return canFillTrophySlot || canFillGeneralSlot || shouldShowRepairStagecoachNotification;
		}

		private bool GetShouldShowRepairStagecoachNotification()
		{
			// Only inn mode can set this. The check walks the inn's run value transactions and
			// stops at the first affordable repair that the general slot items do not make
			// unnecessary.
			bool result = false;
			if (IsInn)
			{
				InnDefinition activeInnDefinition = SingletonMonoBehaviour<InnPresentationBhv>.Instance.ActiveInnDefinition;
				if (activeInnDefinition.SourceRunValueTransactions != null)
				{
					for (int i = 0; i < activeInnDefinition.SourceRunValueTransactions.Count; i++)
					{
						SourceDefinition<RunValueTransactionDefinition> sourceDefinition = activeInnDefinition.SourceRunValueTransactions[i];
						// Transactions the run cannot currently pay for are skipped and never
						// raise the notification.
						if (!SingletonMonoBehaviour<RunBhv>.Instance.RunValues.CanDoTransaction(sourceDefinition))
						{
							continue;
						}
						if (sourceDefinition.Definition.m_RunValueType == RunValueType.STAGE_COACH_ARMOR)
						{
							// Missing armour is the rounded maximum stat minus the rounded current
							// value; for example, a maximum of 10 with 7 current gives 3.
							int missingArmor = MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_ARMOR_MAX_VALUE)) - Mathf.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_ARMOR));
							if (missingArmor > 0)
							{
								DataItemInventory generalInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL);
								bool isArmorGapCovered = false;
								// Each effect of each general slot item is checked on its own.
								// Bonuses are not added together, so two +2 effects do not cover a
								// gap of 3.
								foreach (IReadOnlyItemInstance validItem in generalInventory.GetValidItems())
								{
									ActorDataEffects actorDataSkillEffects = validItem.GetItemDefinition().GetActorDataSkillEffects();
									if (actorDataSkillEffects != null)
									{
										foreach (EffectGroup<ActorDataEffectType> effectGroup in actorDataSkillEffects.EffectGroups)
										{
											foreach (SourceDefinition<EffectDefinition> sourceEffect in effectGroup.SourceEffects)
											{
												if (sourceEffect.Definition.RunValues == null)
												{
													continue;
												}
												// Effects that set a run value outright are logged
												// as an error and ignored when judging coverage.
												if (sourceEffect.Definition.m_RunValuesIsSetTo)
												{
													Debug.LogError("Effect: " + sourceEffect.Definition.m_Id + " Unsupported m_RunValuesIsSetTo");
													continue;
												}
												sourceEffect.Definition.RunValues.TryGetValue(RunValueType.STAGE_COACH_ARMOR, out var armorBonus);
												// A missing key leaves armorBonus at 0, so an effect only
												// counts if it adds at least the whole missing
												// amount. With 3 missing, a +3 armour effect
												// suppresses the flag and a +2 effect does not.
												if (armorBonus >= (float)missingArmor)
												{
													isArmorGapCovered = true;
												}
											}
										}
									}
								}
								// When some slotted item covers the missing armour, this
								// transaction is passed over and the loop moves to the next one.
								if (isArmorGapCovered)
								{
									continue;
								}
							}
							result = true;
							break;
						}
						if (sourceDefinition.Definition.m_RunValueType == RunValueType.STAGE_COACH_WHEELS)
						{
							// Same rule as armour, applied to wheels: for example, a maximum of 4
							// with 4 current gives 0 missing.
							int missingWheels = MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_WHEELS_MAX_VALUE)) - Mathf.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_WHEELS));
							if (missingWheels > 0)
							{
								DataItemInventory generalInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL);
								bool isWheelGapCovered = false;
								foreach (IReadOnlyItemInstance validItem in generalInventory.GetValidItems())
								{
									ActorDataEffects actorDataSkillEffects = validItem.GetItemDefinition().GetActorDataSkillEffects();
									if (actorDataSkillEffects != null)
									{
										foreach (EffectGroup<ActorDataEffectType> effectGroup in actorDataSkillEffects.EffectGroups)
										{
											foreach (SourceDefinition<EffectDefinition> sourceEffect in effectGroup.SourceEffects)
											{
												if (sourceEffect.Definition.RunValues == null)
												{
													continue;
												}
												if (sourceEffect.Definition.m_RunValuesIsSetTo)
												{
													Debug.LogError("Effect: " + sourceEffect.Definition.m_Id + " Unsupported m_RunValuesIsSetTo");
													continue;
												}
												sourceEffect.Definition.RunValues.TryGetValue(RunValueType.STAGE_COACH_WHEELS, out var wheelBonus);
												// Missing keys leave wheelBonus at 0, so one effect
												// must supply the whole missing amount by itself.
												if (wheelBonus >= (float)missingWheels)
												{
													isWheelGapCovered = true;
												}
											}
										}
									}
								}
								// A covered wheel gap moves on to the next transaction instead of
								// flagging.
								if (isWheelGapCovered)
								{
									continue;
								}
							}
							result = true;
							break;
						}
					}
				}
			}
			return result;
		}

		private void HandleOpenSfx()
		{
			// Open and close audio play only outside the inn. The inn instead queues the
			// wainwright narration.
			if (!IsInn)
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.DrivingStagecoachScreenOpen);
			}
		}

		private void HandleCloseSfx()
		{
			if (!IsInn && ScreenState != UiScreenState.Closing)
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.DrivingStagecoachScreenClose);
			}
		}

		private void HandleOpenNarration()
		{
			if (IsInn)
			{
				SingletonMonoBehaviour<NarrationMgr>.Instance.Queue(NarrationType.INN_WAINWRIGHT);
			}
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			// Right click closes the sheet only when hotkey closing is allowed. In an inn it
			// toggles visibility instead of closing.
			if (CanCloseWithHotkey && eventData.button == PointerEventData.InputButton.Right)
			{
				if (IsInn)
				{
					ToggleVisibility();
				}
				else
				{
					TryCloseScreen();
				}
			}
		}

		/// <summary>
		/// Sets interactability on the base canvas group. OnScreenPushed resets it to true on every
		/// push.
		/// </summary>
		public void SetCanvasGroupInteractable(bool interactable)
		{
			m_baseCanvasGroup.interactable = interactable;
		}
	}
}
