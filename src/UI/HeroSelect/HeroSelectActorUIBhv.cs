/*
 * Drives one slot on the hero selection screen, which is either a hero in the selectable list or a
 * position in the roster, as set by m_IsRosterSlot. The parent HeroSelectBhv puts the slot into
 * one mode by calling Init, InitLocked, InitDLCLocked or InitRosterSlot. The actor GUID stored by
 * that call decides whether the slot counts as occupied and whether it can be dragged, selected or
 * hovered. Mouse drag-and-drop and gamepad submit both send roster changes to the parent, which
 * holds the roster, while this class updates only its own portrait, outlines and tooltips. The
 * locked state lives in the data context's "locked_container" flag, which IsLocked and both drop
 * checks read back.
 */
using Assets.Code.Actor;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.Data;
using Assets.Code.DLC;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.Platform;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Assets.Code.Audio;
using Assets.Code.UI.Canvases;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Library;
using Assets.Code.Inputs;

namespace Assets.Code.UI.HeroSelect
{
	/// <summary>
	/// The required Button is fetched lazily by InitButton and toggled by the init, refresh and
	/// SetInteractable methods.
	/// </summary>
	[RequireComponent(typeof(Button))]
	public class HeroSelectActorUIBhv : DragElementBhv
	{
		[SerializeField]
		private DataContextBhv m_DataContextBhv;
		[SerializeField]
		private bool m_IsRosterSlot;
		[SerializeField]
		private Image m_HeroIcon;
		[SerializeField]
		private GameObject m_SelectedOutline;
		[SerializeField]
		private GameObject m_RosteredOutline;
		[SerializeField]
		private GameObject m_blankRosterPortrait;
		/// <summary>
		/// Applied to the hero icon when the hero is not in the roster (OnRosterRemoved, Reset) and
		/// replaced by null when the hero is added.
		/// </summary>
		[SerializeField]
		private Material m_greyscaleMaterial;
		[SerializeField]
		private Image m_backgroundDiamond;
		/// <summary>
		/// Tint applied to the hero icon by RefreshLocked and RefreshDLCLocked; it defaults to
		/// black.
		/// </summary>
		[SerializeField]
		private Color m_lockedColor = Color.black;
		/// <summary>
		/// Shown by Init only when the actor's memory inventory has at least one filled slot; every
		/// other init and reset path hides it.
		/// </summary>
		[SerializeField]
		private GameObject m_memoriedObject;

		[SerializeField]
		private LocalizedTextTooltipBhv m_tooltipBhv;

		[Header("Locked")]
		[SerializeField]
		private TextTooltipBhv m_lockedClassTooltip;
		/// <summary>
		/// A value of 0 marks an empty or locked slot. IsOccupied compares against 0, while the
		/// interaction gates below use ActorUtils.IsValid instead.
		/// </summary>
		private uint m_ActorGuid = 0;
		// Do not serialize
		private ResourceActor m_ResourceActor;
		/// <summary>
		/// Non-null only after InitDLCLocked; OnClicked and OnSubmit branch on it, and every other
		/// Init method clears it.
		/// </summary>
		private DLCConfig m_dlcConfig = null;
		private HeroSelectBhv m_ScreenParent;
		/// <summary>
		/// Set only by InitRosterSlot. It is passed to SetHeroSelection when a list hero is dropped
		/// here and to ClearRosterIndex when the slot is cleared.
		/// </summary>
		private int m_RosterIndex;
		/// <summary>
		/// Filled by InitButton, so SetInteractable and the refresh methods need one of the init
		/// methods to have run first.
		/// </summary>
		private Button m_button;

		public uint ActorGuid { get { return m_ActorGuid; } }
		/// <summary>
		/// Looked up in the actor library on every access instead of being cached, so it follows
		/// the current m_ActorGuid.
		/// </summary>
		public ActorInstance ActorInstance { get { return SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid); } }
		public int RosterIndex { get { return m_RosterIndex; } }
		public bool IsRosterSlot { get { return m_IsRosterSlot; } }
		public override Sprite DragSprite { get { return m_HeroIcon.sprite; } }
		public override bool IsOccupied { get { return m_ActorGuid != 0; } }
		protected override int? DropCount { get { return 1; } }
		/// <summary>
		/// Interactable, draggable, selectable and hoverable all share the same ActorUtils.IsValid
		/// check on the current GUID.
		/// </summary>
		protected override bool IsInteractable { get { return ActorUtils.IsValid(ActorGuid); } }
		protected override bool IsDraggable { get { return ActorUtils.IsValid(ActorGuid); } }
		protected override bool IsSelectable { get { return ActorUtils.IsValid(ActorGuid); } }
		protected override bool IsHoverable { get { return ActorUtils.IsValid(ActorGuid); } }

		protected override void Awake()
		{
			base.Awake();

			// Clicks on diamond pixels with alpha below 0.1 fall through, so only the visible
			// diamond shape receives pointer hits.
			m_backgroundDiamond.alphaHitTestMinimumThreshold = 0.1f;
		}

		public void Init(uint actorGuid, ResourceActor resourceActor, HeroSelectBhv screenBhv)
		{
			m_dlcConfig = null;
			m_ActorGuid = actorGuid;
			m_ScreenParent = screenBhv;
			m_ResourceActor = resourceActor;

			// Both branches write the sprite so that a missing portrait clears the portrait left
			// over from a previous use of this slot.
			if (resourceActor.m_ColorPortrait != null)
			{
				m_DataContextBhv.SetSpriteValue("hero_icon", resourceActor.m_ColorPortrait);
			}
			else
			{
				m_DataContextBhv.SetSpriteValue("hero_icon", null);
			}

			ActorInstance actorInstance = this.ActorInstance;
			ItemInventory memInventory = actorInstance.GetMemoryInventory();
			int filledMemorySlots = memInventory.GetNumberOfFilledSlots();

			bool ShowMemoryObj = filledMemorySlots > 0;

			m_memoriedObject.SetActive(ShowMemoryObj);

			m_DataContextBhv.SetBoolValue("locked_container", false);
			InitButton();
			m_button.interactable = true;
			// The tooltip is enabled only for mouse and keyboard; OnActiveInputDeviceChanged keeps
			// it in sync after later device switches.
			m_tooltipBhv.enabled = SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD;
		}

		/// <summary>
		/// Sets up a class-locked entry. The GUID becomes 0, and resourceActor must be non-null
		/// because RefreshLocked reads its portrait and name.
		/// </summary>
		public void InitLocked(ResourceActor resourceActor, HeroSelectBhv screenBhv)
		{
			m_dlcConfig = null;
			m_ResourceActor = resourceActor;
			m_ActorGuid = 0;
			m_ScreenParent = screenBhv;
			m_memoriedObject.SetActive(false);
			InitButton();
			m_button.interactable = false;
			RefreshLocked();
			m_tooltipBhv.enabled = false;
		}

		public void InitDLCLocked(DLCConfig config, HeroSelectBhv screenBhv)
		{
			m_dlcConfig = config;
			m_ActorGuid = 0;
			m_ScreenParent = screenBhv;
			m_memoriedObject.SetActive(false);
			InitButton();
			m_button.interactable = false;
			RefreshDLCLocked();
			m_tooltipBhv.enabled = false;
		}

		private void InitButton()
		{
			if (m_button == null)
			{
				m_button = GetComponent<Button>();
			}
		}

		/// <summary>
		/// Shows the portrait darkened with m_lockedColor and builds the locked tooltip from the
		/// ActorDataClass found by the resource actor's name. For an actor Id "x", the key is
		/// "hero_x_locked". If DLCManager reports a DLC for that Id, the DLC icon is shown and the
		/// "dlc_complete_quest_label" text is appended on a second line.
		/// </summary>
		public void RefreshLocked()
		{
			if (m_ResourceActor.m_ColorPortrait != null)
			{
				m_DataContextBhv.SetSpriteValue("hero_icon", m_ResourceActor.m_ColorPortrait);
			}
			else
			{
				m_DataContextBhv.SetSpriteValue("hero_icon", null);
			}

			m_HeroIcon.color = m_lockedColor;
			ActorDataClass actorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(m_ResourceActor.name);
			m_DataContextBhv.SetBoolValue("locked_container", true);
			DLCConfig dlcConfig;
			DLCManager.Instance.TryGetDLCConfigForActor(actorDataClass.Id, out dlcConfig);
			string lockedClassTooltipString;
			if (dlcConfig != null)
			{
				m_DataContextBhv.SetBoolValue("dlc_container", true);
				m_DataContextBhv.SetSpriteValue("dlc_icon", dlcConfig.DLCIcon);
				lockedClassTooltipString =
					Singleton<Localization>.Instance.GetString("hero_" + actorDataClass.Id + "_locked") +
					"\n" +
					Singleton<Localization>.Instance.GetString("dlc_complete_quest_label");
			}
			else
			{
				m_DataContextBhv.SetBoolValue("dlc_container", false);
				lockedClassTooltipString = Singleton<Localization>.Instance.GetString("hero_" + actorDataClass.Id + "_locked");
			}
			m_button.interactable = false;
			// The tooltip text is computed now and captured by the lambda, so Populate later uses
			// this exact string once the tooltip has started.
			m_lockedClassTooltip.AddPostStartCallback(new System.Action(() =>
			{
				m_lockedClassTooltip.Populate(lockedClassTooltipString);
			}));
		}

		/// <summary>
		/// Hides the portrait and shows only the DLC icon. The tooltip comes from the DLC's
		/// localization key instead of any hero key.
		/// </summary>
		public void RefreshDLCLocked()
		{
			m_DataContextBhv.SetSpriteValue("hero_icon", null);

			m_HeroIcon.color = m_lockedColor;
			m_DataContextBhv.SetBoolValue("locked_container", true);
			m_DataContextBhv.SetBoolValue("dlc_container", true);
			m_DataContextBhv.SetSpriteValue("dlc_icon", m_dlcConfig.DLCIcon);
			m_button.interactable = true;
			string lockedClassTooltipString = Singleton<Localization>.Instance.GetString(m_dlcConfig.DLCLocKey);
			m_lockedClassTooltip.AddPostStartCallback(new System.Action(() =>
			{
				m_lockedClassTooltip.Populate(lockedClassTooltipString);
			}));
		}

		/// <summary>
		/// Returns whatever the last write to "locked_container" stored. Init clears it and both
		/// locked refreshes set it; roster slots never write it here.
		/// </summary>
		public bool IsLocked()
		{
			return m_DataContextBhv.GetBoolValue("locked_container");
		}

		/// <summary>
		/// Stores the GUID and portrait. For roster slots it also shows the blank portrait when the
		/// GUID is 0 and enables the tooltip only when the slot is occupied and the mouse is in
		/// use.
		/// </summary>
		public void Populate(uint actorGuid, ActorInstance actorInstance, Sprite actorSprite)
		{
			m_ActorGuid = actorGuid;

			m_DataContextBhv.SetSpriteValue("hero_icon", actorSprite);

			if (m_IsRosterSlot)
			{
				m_blankRosterPortrait.SetActive(m_ActorGuid == 0);
				m_tooltipBhv.enabled = m_ActorGuid != 0 && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD;
			}
		}

		/// <summary>
		/// Starts the roster slot empty through Populate(0, null, null), then binds it to the
		/// screen and its fixed roster index.
		/// </summary>
		public void InitRosterSlot(HeroSelectBhv screenBhv, int index)
		{
			Populate(0, null, null);
			InitButton();
			m_ScreenParent = screenBhv;
			m_RosterIndex = index;
			m_tooltipBhv.enabled = false;
		}

		// Ok as long as this is empty, no abstract / virtual exists
		public override void Refresh() { }

		/// <summary>
		/// Roster slots also require an occupant before showing the tooltip, matching the rule in
		/// Populate.
		/// </summary>
		public void OnActiveInputDeviceChanged()
		{
			if (m_IsRosterSlot)
			{
				m_tooltipBhv.enabled = (m_ActorGuid != 0) && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD;
			}
			else
			{
				m_tooltipBhv.enabled = SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD;
			}
		}

		/// <summary>
		/// A roster target accepts any dragged slot holding a different GUID, so dropping a slot
		/// onto itself is refused. A list target accepts only a dragged roster slot, and only when
		/// the list entry is not locked. Example: roster slot with GUID 5 dragged onto a roster
		/// slot with GUID 5 returns false.
		/// </summary>
		protected override bool IsDropAccepted(DragElementBhv droppedElement)
		{
			HeroSelectActorUIBhv droppedActorBhv = droppedElement as HeroSelectActorUIBhv;

			if (m_IsRosterSlot)
			{
				if (droppedActorBhv.ActorGuid != ActorGuid) return true;
			}
			else
			{
				if (m_DataContextBhv.GetBoolValue("locked_container"))
					return false;

				if (droppedActorBhv.IsRosterSlot) return true;
			}

			return false;
		}

		/// <summary>
		/// Same rules as IsDropAccepted, except that a non-slot element is rejected and a list
		/// target must also be selectable, meaning it holds a valid GUID.
		/// </summary>
		protected override bool IsDropValid(DragElementBhv droppedElement)
		{
			HeroSelectActorUIBhv droppedActorBhv = droppedElement as HeroSelectActorUIBhv;

			if (droppedActorBhv != null)
			{
				if (m_IsRosterSlot)
				{
					// This is a roster slot. Swapping roster slots is valid.
					// clearing from a roster slot is also valid.
					// Dragging on top of a roster slot you are already on top of is not acceptable.
					if (droppedActorBhv.ActorGuid != ActorGuid) return true;
				}
				else
				{
					if (m_DataContextBhv.GetBoolValue("locked_container"))
						return false;

					// This is a hero select slot. Dropping a roster slot is acceptable.
					if (IsSelectable && droppedActorBhv.IsRosterSlot) return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Selects the dragged slot before anything else. The drag sound plays only when the slot
		/// holds a hero, so dragging an empty roster slot is silent.
		/// </summary>
		protected override void OnDragStarted()
		{
			// Always set this character in his dragstate as the only selected hero
			m_ScreenParent.OnActorSelected(this, playAudio: true);

			if (m_IsRosterSlot)
			{
				m_ScreenParent.OnRosterSlotDragStart();
			}
			if (IsOccupied)
			{
				AudioMgr audioMgr = SingletonMonoBehaviour<AudioMgr>.Instance;
				audioMgr.Play(AudioPathsBhv.ItemDragStart, 8, null);
			}
		}

		protected override void OnDragStopped()
		{
			if (m_IsRosterSlot)
			{
				m_ScreenParent.OnRosterSlotDragStop();
			}
		}

		/// <summary>
		/// `this` is the drop target. Roster onto roster swaps the two slots, and roster onto list
		/// removes that hero from the roster; both then select the target. A list hero dropped onto
		/// a roster slot is placed at this slot's RosterIndex.
		/// </summary>
		protected override void OnDropAccepted(DragElementBhv droppedElement)
		{
			HeroSelectActorUIBhv droppedActorBhv = droppedElement as HeroSelectActorUIBhv;

			if (droppedActorBhv.m_IsRosterSlot)
			{
				// the only combination that will be accepted by OnDropAccepted is the following 2
				if (IsRosterSlot)
				{
					// This is a roster slot. Swapping roster slots is valid.
					Swap(droppedActorBhv);
				}
				else
				{
					// This is a hero select slot. Clearing a roster slot is valid.

					m_ScreenParent.ClearRosterSlotWithActorGuid(droppedActorBhv.ActorGuid);
				}

				m_ScreenParent.OnActorSelected(this, playAudio: true);
			}
			else
			{
				m_ScreenParent.SetHeroSelection(droppedActorBhv.ActorGuid, RosterIndex, true);
				// The dragged list entry stays selected, not the target slot; playAudio is
				// false here.
				m_ScreenParent.OnActorSelected(droppedActorBhv, playAudio: false);
			}
		}

		/// <summary>
		/// The parent's roster is updated first. The dragged element's GUID, instance and sprite
		/// are captured before element.Populate overwrites them. Example: this holds 3 and element
		/// holds 7; afterwards this holds 7, element holds 3, and the event fires with (7, 3).
		/// </summary>
		private void Swap(HeroSelectActorUIBhv element)
		{
			m_ScreenParent.SwapActorGuidsAtRosterIndexes(this, element);

			uint thisActorGuidTemp = element.ActorGuid;
			ActorInstance thisActorInstanceTemp = element.ActorInstance;
			Sprite thisDragSpriteTemp = element.DragSprite;

			uint otherActorGuidTemp = ActorGuid;
			element.Populate(otherActorGuidTemp, this.ActorInstance, this.DragSprite);
			Populate(thisActorGuidTemp, thisActorInstanceTemp, thisDragSpriteTemp);

			EventHeroSelectRosterActorsSwapped.Trigger(thisActorGuidTemp, otherActorGuidTemp);
		}

		/// <summary>
		/// Does nothing on an empty slot; otherwise it empties the slot and then tells the parent
		/// to free this roster index.
		/// </summary>
		private void ClearRosterSlot()
		{
			if (ActorUtils.IsValid(ActorGuid))
			{
				Populate(0, null, null);
				m_ScreenParent.ClearRosterIndex(RosterIndex);
			}
		}

		protected override void OnDropInvalid(DragElementBhv droppedElement) {}
		protected override void OnDropRejected(DragElementBhv droppedElement) {}

		protected override void OnHoverStarted()
		{
		}

		protected override void OnHoverStopped()
		{
		}

		public void SetActiveOutline(bool active)
		{
			m_SelectedOutline.SetActive(active);
		}

		/// <summary>
		/// Handles the auto-transfer action. A roster slot empties itself. A list entry toggles: a
		/// hero already in the roster is removed from it, otherwise the hero goes to the parent's
		/// first free slot.
		/// </summary>
		protected override void OnTryAutoTransfer()
		{
			m_SelectedOutline.SetActive(true);

			if (m_IsRosterSlot)
			{
				ClearRosterSlot();
			}
			else
			{
				if (ActorUtils.IsValid(ActorGuid))
				{
					if (m_ScreenParent.IsSelected(ActorGuid))
					{
						m_ScreenParent.ClearRosterSlotWithActorGuid(ActorGuid);
					}
					else
					{
						m_ScreenParent.AddToFirstPossibleSlot(ActorGuid);
					}
				}
			}
		}

		/// <summary>
		/// The selection outline is shown even for empty slots, but the parent is told about the
		/// selection only when the GUID is valid.
		/// </summary>
		protected override void OnSelected()
		{
			m_SelectedOutline.SetActive(true);

			if (m_IsRosterSlot)
			{
				m_ScreenParent.GetSpawnedActorGuid();
				if (ActorUtils.IsValid(ActorGuid))
				{
					m_ScreenParent.OnActorSelected(this, playAudio: true);
				}
			}
			else
			{
				if (ActorUtils.IsValid(ActorGuid))
				{
					m_ScreenParent.OnActorSelected(this, playAudio: true);
				}
			}
		}

		public void OnRosterAdded()
		{
			// Clearing the material restores the image's default rendering, undoing the greyscale
			// set by OnRosterRemoved or Reset.
			m_HeroIcon.material = null;
			m_RosteredOutline.SetActive(true);
		}

		public void OnRosterRemoved()
		{
			m_HeroIcon.material = m_greyscaleMaterial;
			m_RosteredOutline.SetActive(false);
		}

		/// <summary>
		/// Returns the slot to the unrostered, unselected look. The GUID, lock state and data
		/// context values are left unchanged.
		/// </summary>
		public void Reset()
		{
			m_HeroIcon.material = m_greyscaleMaterial;
			m_RosteredOutline.SetActive(false);
			m_SelectedOutline.SetActive(false);
			m_memoriedObject.SetActive(false);
		}

		public void ResetMemoryObj()
		{
			m_memoriedObject.SetActive(false);
		}

		//================================================================================
		//
		// Gamepad Support

		public override void OnSelect(BaseEventData eventData)
		{
			// Runs the base selection handling first, then the shared OnSelected logic, so gamepad
			// focus behaves like a mouse selection.
			base.OnSelect(eventData);
			OnSelected();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			m_SelectedOutline.SetActive(false);
		}

		/// <summary>
		/// Only DLC placeholders respond. Confirming opens the Steam store URL on Steam and the
		/// Epic Games URL on any other platform; cancelling does nothing.
		/// </summary>
		public void OnClicked()
		{
			if (m_dlcConfig != null)
			{
				System.Action openDLCDelegate = () =>
				{
					Application.OpenURL(PlatformMgr.Instance.Type == PlatformMgr.PlatformType.STEAM ? m_dlcConfig.SteamURL : m_dlcConfig.EpicGamesURL);
				};
				SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
					Singleton<Localization>.Instance.GetString("dlc_confirmation_dialog_title"),
					Singleton<Localization>.Instance.GetString("dlc_confirmation_dialog_desc"),
					openDLCDelegate, Singleton<Localization>.Instance.GetString("continue_label"),
					Assets.Code.Utils.FunctionUtils.DoNothing, Singleton<Localization>.Instance.GetString("cancel_label"),
					ScreenStackBhv.Layer.Modal);
			}
		}
		/// <summary>
		/// Gamepad submit works in two steps. Submitting a list hero removes it from the roster if
		/// it is already there and starts slot selection. Submitting a roster slot while selection
		/// is active swaps the slots if the chosen source is also a roster slot, reports the result
		/// and ends selection. When no selection is active, submitting an occupied roster slot
		/// starts a selection from it.
		/// </summary>
		public override void OnSubmit(BaseEventData eventData)
		{
			// This is a gamepad only thing so far...
			if (!m_IsRosterSlot)
			{
				if (m_dlcConfig != null)
				{
					return;
				}
				if (m_ScreenParent.IsSelected(ActorGuid))
				{
					m_ScreenParent.ClearRosterSlotWithActorGuid(ActorGuid);
				}
				SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.BeginSlotSelect(this);
				m_ScreenParent.OnHeroSelectSubmit(this);
			}
			else
			{
				// Roster Slot
				if (m_ScreenParent.SelectingRosterSlot)
				{
					HeroSelectActorUIBhv temp = m_ScreenParent.SelectedHero;

					if (temp.IsRosterSlot)
						Swap(temp);

					m_ScreenParent.OnRosterSlotSubmit(this, temp.IsRosterSlot);
					SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndSlotSelect();
				}
				else
				{
					if (IsOccupied)
					{
						SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.BeginSlotSelect(this);
						m_ScreenParent.OnRosterSlotSelectHero(this);
					}
				}
			}
		}
		/// <summary>
		/// Notifies the parent and ends slot selection whether or not a selection was in progress.
		/// </summary>
		public override void OnCancel(BaseEventData eventData)
		{
			m_ScreenParent.OnCancel();
			SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndSlotSelect();
		}

		/// <summary>
		/// Requires m_button to have been fetched by one of the init methods.
		/// </summary>
		public void SetInteractable(bool isInteractable)
		{
			m_button.interactable = isInteractable;
		}

		/// <summary>
		/// Opens the character sheet on the Skills tab for this GUID, passing whether this is a
		/// roster slot; slots marked locked open nothing.
		/// </summary>
		protected override void OnRightClick()
		{
			base.OnRightClick();

			if (!IsLocked())
			{
				SingletonMonoBehaviour<CommonUiBhv>.Instance.ToggleCharacterSheet(CharacterSheetUiBhv.Tab.Skills, ActorGuid, true, false, m_IsRosterSlot);
			}
		}
	}
}
