/*
 * Abstract base for a Unity UI skill button that shows one actor's skill through a data context, a
 * tooltip and two overlay images. Pointer, selection, submit and hotkey input all lead to one
 * abstract OnClick. Populate stores the actor guid and skill id, refills the DataContextBhv from
 * library lookups, schedules the tooltip fill, and then runs Refresh and PopulateInternal. Event
 * subscriptions follow OnEnable and OnDisable, while hotkey listeners follow the SkillButtonIndex
 * setter.
 */
using System;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Campaign;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Data;
using Assets.Code.Data.Utils;
using Assets.Code.Debugging;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.UI.Events;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	[RequireComponent(typeof(DataContextBhv))]
	[RequireComponent(typeof(Button))]
	public abstract class SkillButtonBhv : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IDeselectHandler, ISelectHandler, IPointerClickHandler, ISubmitHandler
	{
		[SerializeField]
		private GameObject m_OverlaySelectedImage;

		[SerializeField]
		private GameObject m_OverlayHoveredImage;

		[SerializeField]
		private bool m_IsHotkeysEnabled;

		protected DataContextBhv m_DataContextBhv;

		protected Button m_ButtonBhv;

		protected SkillTooltipBhv m_SkillTooltipBhv;

		private bool m_SubscribersAdded;

		private DebugSkillTooltipBhv m_DebugSkillTooltipBhv;

		protected uint m_ActorGuid;

		protected string m_SkillId;

		/// <summary>
		/// -1 means no index is assigned, and the setter treats it as having no hotkey listener
		/// registered.
		/// </summary>
		private int m_skillButtonIndex = -1;

		/// <summary>
		/// Index 0 gives "CombatSkill1" and index 9 gives "CombatSkill10", so only indices below 10
		/// register a hotkey.
		/// </summary>
		private string InputActionName => $"CombatSkill{SkillButtonIndex + 1}";

		public int SkillButtonIndex
		{
			get
			{
				return m_skillButtonIndex;
			}
			set
			{
				// The old listener is removed before the index changes, because InputActionName is
				// derived from the current index. Otherwise the handler would stay on the old
				// action. Setting the same value removes the listener and adds it again.
				if (m_skillButtonIndex != -1)
				{
					RemoveSkillIndexListeners();
				}
				m_skillButtonIndex = value;
				if (value != -1)
				{
					AddSkillIndexListeners();
				}
			}
		}

		public ActorInstance ActorInstance => SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_ActorGuid);

		public uint ActorGuid => m_ActorGuid;

		public string SkillId => m_SkillId;

		public abstract bool IsValid { get; }

		protected virtual void PopulateInternal()
		{
		}

		protected virtual void ClearInternal()
		{
			// Setting the index through the setter also unregisters the hotkey listener. OnDestroy
			// relies on this to clean up.
			SkillButtonIndex = -1;
		}

		protected virtual void RefreshInternal()
		{
			// The components are cached lazily, so Refresh still works if it runs before Awake has
			// cached them.
			if (m_ButtonBhv == null)
			{
				Init();
			}
		}

		public virtual void Submit()
		{
			// Submit asks for target autohighlighting, while pointer clicks and hotkeys use the
			// default of false.
			OnClick(autohighlightTarget: true);
		}

		public virtual void OnDeselect(BaseEventData eventData)
		{
			if (m_SkillId != null)
			{
				EventSkillSelectionHoverChanged.Trigger(isHovered: false, m_ActorGuid, m_SkillId);
			}
			SetIsOverlayHoveredVisible(isVisible: false);
		}

		public virtual void OnSelect(BaseEventData eventData)
		{
			// Pointer enter is routed here, so mouse hover and navigation selection raise the same
			// hover event and overlay.
			m_ButtonBhv.Select();
			EventSkillSelectionHoverChanged.Trigger(isHovered: true, m_ActorGuid, m_SkillId);
			SetIsOverlayHoveredVisible(isVisible: true);
		}

		protected virtual void Awake()
		{
			Init();
		}

		protected void OnDestroy()
		{
			ClearInternal();
		}

		protected virtual void OnEnable()
		{
			AddEventListeners();
		}

		protected virtual void OnDisable()
		{
			RemoveEventListeners();
			// Hides the hover overlay so that a button disabled while hovered does not come back
			// still highlighted.
			SetIsOverlayHoveredVisible(isVisible: false);
		}

		private void Init()
		{
			m_DataContextBhv = GetComponent<DataContextBhv>();
			m_ButtonBhv = GetComponent<Button>();
			m_SkillTooltipBhv = GameObjectUtils.GetComponentIfEnabled<SkillTooltipBhv>(this);
			m_DebugSkillTooltipBhv = GameObjectUtils.GetComponentIfEnabled<DebugSkillTooltipBhv>(this);
		}

		private void AddEventListeners()
		{
			// The flag stops a second OnEnable from subscribing twice and stops the public
			// RemoveEventListeners from unsubscribing when nothing was added.
			if (!m_SubscribersAdded)
			{
				AddEventListenersInternal();
				m_SubscribersAdded = true;
			}
		}

		public void RemoveEventListeners()
		{
			if (m_SubscribersAdded)
			{
				RemoveEventListenersInternal();
				m_SubscribersAdded = false;
			}
		}

		protected abstract void AddEventListenersInternal();

		protected abstract void RemoveEventListenersInternal();

		public void AddSkillIndexListeners()
		{
			if (m_IsHotkeysEnabled && SkillButtonIndex < 10)
			{
				InputSystemBhv.AddListener(InputActionName, HandleInputHotkeyAction);
			}
		}

		public void RemoveSkillIndexListeners()
		{
			if (m_IsHotkeysEnabled && SkillButtonIndex < 10)
			{
				InputSystemBhv.RemoveListener(InputActionName, HandleInputHotkeyAction);
			}
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			OnSelect(eventData);
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			OnDeselect(eventData);
		}

		private void HandleInputHotkeyAction(string actionName, InputActionDelegateValues values)
		{
			if (!m_IsHotkeysEnabled)
			{
				return;
			}
			// The hotkey is ignored unless the action was performed, the button is active and
			// interactable, IsValid holds, and the skill id does not contain "pass".
			if (!values.m_performed || !base.gameObject.activeInHierarchy || !m_ButtonBhv.interactable || !IsValid || m_SkillId.Contains("pass"))
			{
				return;
			}
			// Hotkeys never fire a click while combat is presenting.
			QueryIsCombatPresenting queryDataCombatIsPresenting = QueryIsCombatPresenting.Trigger();
			if (!queryDataCombatIsPresenting.m_IsCombatPresenting)
			{
				OnClick();
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			OnClick();
		}

		public void OnSubmit(BaseEventData eventData)
		{
			Submit();
		}

		public void Populate(uint actorGuid, string skillId, ResourceSkillBase skillResource, ResourceActor actorResource)
		{
			m_ActorGuid = actorGuid;
			m_SkillId = skillId;
			// The actor lookup uses the guid assigned just above, so these assignments must come
			// first.
			ActorInstance actorInstance = ActorInstance;
			if (m_DataContextBhv == null)
			{
				Init();
			}
			// Flushing first keeps values from a previously shown skill out of the context.
			m_DataContextBhv.Flush();
			SkillDataContextUtil.PopulateActorDataContextFromActorDataSkill(m_DataContextBhv, SkillButtonIndex, actorInstance, actorResource, SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId));
			SkillDataContextUtil.PopulateArtDataContextFromResourceSkill(m_DataContextBhv, skillResource);
			UnlockDataContextUtil.PopulateUnlockDataFromUnlockId(m_DataContextBhv, actorInstance.UnlockContainer, skillId);
			bool isInlineItem = false;
			if (skillResource is ResourceInLineSkill resourceInLineSkill)
			{
				isInlineItem = resourceInLineSkill.IsItem;
			}
			// Actors that start with the HIRE roster status see their skills as unlocked, unless
			// the skill resource is an inline item.
			if (actorInstance.ActorDataClass.m_StartingRosterStatusType == RosterStatusType.HIRE && !isInlineItem)
			{
				m_DataContextBhv.SetBoolValue("unlock_is_unlocked", value: true);
			}
			PopulateTooltip();
			m_OverlaySelectedImage.SetActive(value: false);
			Refresh();
			PopulateInternal();
		}

		public void PopulateTooltip()
		{
			// The debug tooltip is used only when its component is present and the editor pref is
			// set; otherwise the regular tooltip is used. The delegates read m_SkillId when they
			// run, not when they are added.
			if (m_DebugSkillTooltipBhv != null && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_DEBUG_DD1_TOOLTIP))
			{
				m_DebugSkillTooltipBhv.AddPostStartCallback(delegate
				{
					m_DebugSkillTooltipBhv.Populate(m_SkillId);
				});
			}
			else if (m_SkillTooltipBhv != null)
			{
				m_SkillTooltipBhv.AddPostStartCallback(delegate
				{
					m_SkillTooltipBhv.Populate(m_SkillId, m_ActorGuid);
				});
			}
		}

		public void Clear()
		{
			ClearInternal();
		}

		public void Refresh()
		{
			RefreshInternal();
		}

		protected void Repopulate()
		{
			// Repopulation is requested through an event carrying the skill id instead of calling
			// Populate directly.
			EventSkillButtonRepopulate.Trigger(m_SkillId);
		}

		protected void SetIsOverlayVisible(bool isVisible)
		{
			m_OverlaySelectedImage.SetActive(isVisible);
		}

		protected virtual void SetIsOverlayHoveredVisible(bool isVisible)
		{
			m_OverlayHoveredImage.SetActive(isVisible);
		}

		public abstract void OnClick(bool autohighlightTarget = false);

		public void ClearOverlay()
		{
			SetIsOverlayVisible(isVisible: false);
		}

		public void SetNavigationMode(Navigation.Mode mode)
		{
			// Navigation is a struct returned by value, so it is copied, changed and then written
			// back to the button.
			Navigation navigation = m_ButtonBhv.navigation;
			navigation.mode = mode;
			m_ButtonBhv.navigation = navigation;
		}

		public bool GetIsValid()
		{
			return IsValid;
		}
	}
}
