/*
 * Drives one skill button on the character sheet. Init or PopulateDebug fetches the data context
 * and tooltip components, then sets up tooltips, overlay, greyscale and the new-skill notification
 * from actor and skill data. Outside combat, a click toggles the actor's combat-skill equipped
 * flag and updates the visuals and audio. Hover and selection raise
 * EventSkillSelectionHoverChanged. The registered listeners block interaction while an inventory
 * slot is being picked and refill the data context when equipped skills change. PopulateLocked
 * uses the components that Init fetches, so Init runs first.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Data;
using Assets.Code.Data.Utils;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Skill;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Assets.Code.UI.Events;
using Assets.Code.Events;
using Assets.Code.Item.Events;
using Assets.Code.Actor.Events;
using Assets.Code.Source;
using Assets.Code.Item;
using System;

namespace Assets.Code.UI
{
	public class CharacterSheetSkillButtonBhv : SkillButtonBhv, IPointerClickHandler
	{
		/// <summary>
		/// Combat is the only value, and OnClick logs an error and returns for anything else.
		/// </summary>
		public enum ButtonType
		{
			Combat
		}

		[SerializeField]
		private ButtonType m_buttonType = ButtonType.Combat;

		[SerializeField]
		private CharacterSheetTopBarUiBhv m_charSheetTopBarBhv;

		[SerializeField]
		private GameObject m_notificationIcon;

		[SerializeField]
		private TextTooltipBhv m_textTooltipBhv;

		[SerializeField]
		private UpgradeSkillTooltipBhv m_upgradeTooltipBhv;

		[SerializeField]
		private Material m_greyscaleMaterial;

		/// <summary>
		/// SetIsGreyScale switches every image here between the greyscale material and null, which
		/// returns the Image to its default material.
		/// </summary>
		[SerializeField]
		private UnityEngine.UI.Image[] m_skillIconImages;

		/// <summary>
		/// Set only by Init. While false, OnClick plays the invalid sound and does nothing else.
		/// </summary>
		private bool m_IsEditable;

		private bool m_isEmbarkRelationshipBtn;

		protected override void AddEventListenersInternal()
		{
			// Each listener added here is removed with the same handler in
			// RemoveEventListenersInternal, so the two lists must be kept in step.
			EventManager.AddListener<EventBeginInventoryItemSlotSelect>(HandleBeginInventoryItemSlotSelect, false, -100);
			EventManager.AddListener<EventEndInventoryItemSlotSelect>(HandleEndInventoryItemSlotSelect, false, -100);
			EventManager.AddListener<EventActorChangeSkillEquipped>(HandleEventActorChangeSkillEquipped, false, -100);
		}

		protected override void RemoveEventListenersInternal()
		{
			EventManager.RemoveListener<EventBeginInventoryItemSlotSelect>(HandleBeginInventoryItemSlotSelect);
			EventManager.RemoveListener<EventEndInventoryItemSlotSelect>(HandleEndInventoryItemSlotSelect);
			EventManager.RemoveListener<EventActorChangeSkillEquipped>(HandleEventActorChangeSkillEquipped);
		}

		public override bool IsValid
		{
			get
			{
				// Example: an editable button during inventory slot selection has m_IsInteractable
				// false, so it is invalid. An embark relationship button is valid regardless of
				// both flags.
				return (m_IsEditable && m_IsInteractable) || m_isEmbarkRelationshipBtn;
			}
		}

		protected void SetIsGreyScale(bool isGreyScale)
		{
			if (isGreyScale)
			{
				foreach (UnityEngine.UI.Image image in m_skillIconImages)
					image.material = m_greyscaleMaterial;
			}
			else
			{
				foreach (UnityEngine.UI.Image image in m_skillIconImages)
					image.material = null;
			}
		}

		/// <summary>
		/// OnPointerClick reaches this only in the DRIVING, INN or HERO_SELECT modes. Other callers
		/// still hit the COMBAT check below.
		/// </summary>
		public override void OnClick(bool autohighlightTarget = false)
		{
			if (!m_IsEditable)
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
				return;
			}

			// In combat the click is dropped silently, after the editable check has already had
			// its chance to play a sound.
			if (Singleton<GameModeMgr>.Instance.GetCurrentMode() == GameModeType.COMBAT)
			{
				return;
			}

			bool originallyEquipped = false;
			bool equipped = false;
			if (m_buttonType == ButtonType.Combat)
			{
				originallyEquipped = ActorInstance.GetCombatSkillEquipped(m_SkillId);
				ActorInstance.SetCombatSkillEquipped(m_SkillId, !originallyEquipped);
				// The flag is read back after the set, not assumed to be flipped. If it did not
				// change, the else branch below plays the invalid click.
				equipped = ActorInstance.GetCombatSkillEquipped(m_SkillId);
			}
			else
			{
				Debug.LogError(string.Format("Unrecognized {0} {1}.", "ButtonType", m_buttonType), gameObject);
				return;
			}

			// The overlay shows equipped skills and greyscale marks unequipped ones, matching what
			// Init does when both valid flags are true.
			SetIsOverlayVisible(equipped);
			SetIsGreyScale(!equipped);

			// Play an audio cue.
			if (originallyEquipped != equipped)
			{
				EventReference selectedAudio = equipped ? AudioPathsBhv.SkillEquip : AudioPathsBhv.SkillUnequip;
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(selectedAudio);
			}
			else
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid);
			}

			// Tell the charSheetTopBar to refresh itself.
			if (m_charSheetTopBarBhv != null)
			{
				m_charSheetTopBarBhv.CheckForNotificationIcons();
			}
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);

			// Only deselection guards against a null skill id. The pointer enter, exit and select
			// handlers trigger the event unchecked.
			if (m_SkillId != null)
			{
				EventSkillSelectionHoverChanged.Trigger(false, m_ActorGuid, m_SkillId, SourceType.CLASS);
			}

			SetIsOverlayHoveredVisible(false);
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			if (!CursorUtils.IsCursorActive)
			{
				return;
			}

			// If the actor has a new skill in a notification state,
			// remove that to let the player know they saw it.
			if (m_notificationIcon != null && m_ActorGuid != 0u)
			{
				// An actor guid of 0 is treated as no actor, and a missing library entry leaves
				// the notification icon showing.
				ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);
				if (actor != null)
				{
					actor.ViewSkill(m_SkillId);
					m_notificationIcon.SetActive(false);
				}
			}

			EventSkillSelectionHoverChanged.Trigger(true, m_ActorGuid, m_SkillId, SourceType.CLASS);
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			EventSkillSelectionHoverChanged.Trigger(false, m_ActorGuid, m_SkillId, SourceType.CLASS);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.CHARACTER_SHEET);
			if (m_ButtonBhv != null)
			{
				m_ButtonBhv.Select();
			}

			EventSkillSelectionHoverChanged.Trigger(true, m_ActorGuid, m_SkillId, SourceType.CLASS);

			// The hovered overlay is turned on here only for controller input. OnDeselect clears
			// it.
			if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
				SetIsOverlayHoveredVisible(true);
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			if (GameModeMgr.CurrentMode == GameModeType.DRIVING ||
				GameModeMgr.CurrentMode == GameModeType.INN ||
				GameModeMgr.CurrentMode == GameModeType.HERO_SELECT)
			{
				OnClick();
			}
		}

		/// <summary>
		/// The overlay shows only when isOverlayValid and isEquipped are both true. Greyscale
		/// applies only when isGreyScaleValid is true and isEquipped is false. For example, an
		/// unequipped skill with isGreyScaleValid true is grey with no overlay.
		/// </summary>
		public void Init(uint actorGuid, ResourceActor actorResource, string skillId, ResourceSkillBase skillResource, bool isEquipped, bool isEditable, bool isOverlayValid, bool isGreyScaleValid, bool isEmbarkRelationshipBtn)
		{
			m_DataContextBhv = GetComponent<DataContextBhv>();
			m_SkillTooltipBhv = GetComponent<SkillTooltipBhv>();

			m_IsEditable = isEditable;
			m_isEmbarkRelationshipBtn = isEmbarkRelationshipBtn;

			m_SkillTooltipBhv.enabled = true;
			m_textTooltipBhv.enabled = false;

			Populate(actorGuid, skillId, skillResource, actorResource);

			// When an upgrade tooltip exists, it takes the place of the plain skill tooltip.
			if (m_upgradeTooltipBhv != null)
			{
				m_upgradeTooltipBhv.enabled = true;
				m_SkillTooltipBhv.enabled = false;

				// Population is deferred to the tooltip's post-start callback, so it runs after
				// the tooltip has started.
				m_upgradeTooltipBhv.AddPostStartCallback(
				() =>
				{
					string upgradedId = m_SkillId;
					// m_SkillId, set by Populate, is compared with the resource's base id. If they
					// match, for example both are "a", the tooltip shows "a_u" as locked.
					// Otherwise it shows m_SkillId as unlocked.
					if (string.Compare(upgradedId, skillResource.GetSkillId()) == 0)
					{
						upgradedId += "_u";
						m_upgradeTooltipBhv.SetIsUnlocked(false);
					}
					else
					{
						m_upgradeTooltipBhv.SetIsUnlocked(true);
					}

					m_upgradeTooltipBhv.Populate(upgradedId, actorGuid);
				});
			}

			SetIsOverlayVisible(isOverlayValid && isEquipped);
			SetIsGreyScale(isGreyScaleValid && !isEquipped);

			if (m_notificationIcon != null)
			{
				ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid);
				// There is no null check on this lookup, so an actor for actorGuid must exist in
				// the library whenever a notification icon is assigned.
				m_notificationIcon.SetActive(actor.UnviewedNewSkills.Contains(skillId));
			}
		}

		public void PopulateLocked(ResourceActor actorResource, Sprite lockSprite, string lockedSkillId)
		{
			// A locked slot is always grey with no overlay, whatever Init set before.
			SetIsOverlayVisible(false);
			SetIsGreyScale(true);

			m_DataContextBhv.SetSpriteValue("skill_bg", actorResource.m_SkillIconBG);
			m_DataContextBhv.SetSpriteValue("skill_icon", lockSprite);

			m_DataContextBhv.SetBoolValue("unlock_is_unlocked", false);

			m_SkillTooltipBhv.Reset();
			// Replacing m_SkillId means the name lookup below and later hover events use the
			// locked skill's id.
			m_SkillId = lockedSkillId;

			// The text tooltip replaces both the skill and upgrade tooltips only when it is
			// assigned. Otherwise the reset skill tooltip stays enabled.
			if (m_textTooltipBhv != null)
			{
				m_SkillTooltipBhv.enabled = false;
				m_textTooltipBhv.enabled = true;

				if (m_upgradeTooltipBhv != null)
				{
					m_upgradeTooltipBhv.enabled = false;
				}

				ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(m_SkillId);
				// The braced token is left in the string for GetSubstitutedText to resolve when
				// the callback runs.
				string skillName = "<size=120%><font=\"NDDunkelD-Bold SDF\"><color=#{item_nameline}>" + SkillDescription.GetNameText(actorDataSkill);

				m_textTooltipBhv.AddPostStartCallback(() => m_textTooltipBhv.Populate(Singleton<Localization>.Instance.GetSubstitutedText(skillName)));
			}
		}

		/// <summary>
		/// Fills the button with no actor instance: it passes null to the data-context helper and 0
		/// as the guid to the upgrade tooltip, and always shows the "_u" upgrade as locked.
		/// </summary>
		public void PopulateDebug(string skillId, ResourceSkillBase skillResource, ResourceActor actorResource)
		{
			m_DataContextBhv = GetComponent<DataContextBhv>();
			m_SkillTooltipBhv = this.GetComponentIfEnabled<SkillTooltipBhv>();

			m_DataContextBhv.Flush();
			m_notificationIcon.SetActive(false);
			SkillDataContextUtil.PopulateArtDataContextFromResourceSkill(m_DataContextBhv, skillResource);
			SkillDataContextUtil.PopulateActorDataContextFromActorDataSkill(m_DataContextBhv, SkillButtonIndex, null, actorResource, SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId));

			// Clears the order number so no value remains from earlier use of this data context.
			m_DataContextBhv.SetStringValue("order_number", "");

			m_upgradeTooltipBhv.AddPostStartCallback(
				() =>
				{
					string upgradedId = skillId;
					upgradedId += "_u";
					m_upgradeTooltipBhv.SetIsUnlocked(false);
					m_upgradeTooltipBhv.Populate(upgradedId, 0u);
				});
		}

		/// <summary>
		/// Starts true and is toggled only through SetButtonInteractable, which the inventory slot
		/// selection handlers call.
		/// </summary>
		private bool m_IsInteractable = true;

		private void HandleBeginInventoryItemSlotSelect(EventBeginInventoryItemSlotSelect evt)
		{
			// Disable equip button while selecting an item in the inventory.
			SetButtonInteractable(false);

			// Refreshes right away so the disabled state shows while the slot is being picked.
			RefreshInternal();
		}

		private void HandleEndInventoryItemSlotSelect(EventEndInventoryItemSlotSelect evt)
		{
			SetButtonInteractable(true);
			RefreshInternal();
		}

		/// <summary>
		/// The event's contents are not read, so every live button refreshes on any equip change,
		/// using its own actor and skill id.
		/// </summary>
		private void HandleEventActorChangeSkillEquipped(EventActorChangeSkillEquipped evt)
		{
			if (ActorInstance != null)
			{
				ResourceActor actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(ActorInstance.ActorDataId);
				SkillDataContextUtil.PopulateActorDataContextFromActorDataSkill(m_DataContextBhv, SkillButtonIndex, ActorInstance, actorResource, SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(m_SkillId));
			}
		}

		/// <summary>
		/// Keeps the IsValid flag and the underlying Button's interactable state in step. The
		/// Button is skipped when absent.
		/// </summary>
		public void SetButtonInteractable(bool isInteractable)
		{
			m_IsInteractable = isInteractable;
			if (m_ButtonBhv != null)
			{
				m_ButtonBhv.interactable = isInteractable;
			}
		}
	}
}
