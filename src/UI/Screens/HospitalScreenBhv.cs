/*
 * Runs the hospital screen, where the player spends gold on the party member picked in the party
 * browser, across three tabs: healing, quirk treatment and a store. Opening the screen stores the
 * store's loot tables from the push params and calls InitUI, which opens the first tab and fills
 * every panel through UpdateValues. Browsing the party, inventory changes, language changes and
 * each purchase all call UpdateValues again, so heal costs, the disease slot, the quirk lists and
 * the button states always come from the actor and gold of that moment. A purchase reads its cost
 * from CalculateActiveCost or CalculateHealCost, applies the effect, removes the gold and then
 * raises the hospital and currency events.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Cost;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Math;
using Assets.Code.Quirk;
using Assets.Code.Run;
using Assets.Code.Rules;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Screens
{
	public class HospitalScreenBhv : UiScreenWidgetBhv
	{
		/// <summary>
		/// Screen container used to check for open or close animations, to read the push params and
		/// to force the close.
		/// </summary>
		[SerializeField] private UiScreenBhv m_screenBhv = null;
		/// <summary>
		/// Data-context bindings for titles, cost strings and icon colours; the keys set here must
		/// match the ones the layout reads.
		/// </summary>
		[SerializeField] private DataContextBhv m_dataContextBhv = null;
		[SerializeField] private GameObject m_exitPrompt = null;
		/// <summary>
		/// Radial fill for the hold-to-exit prompt; Update advances it while the exit input is
		/// held.
		/// </summary>
		[SerializeField] private Image m_exitFill = null;

		[Header("Selected Actor")]
		[SerializeField] private Transform m_rosterParent = null;
		[SerializeField] private ActorStatusUiBhv m_statusBarsBhv = null;
		[SerializeField] private PartyBrowserBhv m_partyBrowser = null;
		/// <summary>
		/// Fallback selection for controller navigation, and the target selection after a heal that
		/// leaves no further heal to buy.
		/// </summary>
		[SerializeField] private GameObject m_actorHealthObject = null;

		[Header("Tabs")]
		[SerializeField] private Button[] m_tabs;
		[SerializeField] private Color m_activeTabColor;
		[SerializeField] private Color m_inactiveTabColor;
		private enum ActiveTab { TREATMENT, QUIRKS, STORE }
		/// <summary>
		/// Controller prompt icons for tab switching; they are only visible while a controller is
		/// active and the store inventory has input focus.
		/// </summary>
		[SerializeField] private List<GameObject> m_tabPrompts = new List<GameObject>();

		[Header("Quirks")]
		[SerializeField] private Transform m_positiveQuirksParent = null;
		[SerializeField] private Transform m_negativeQuirksParent = null;
		[SerializeField] private Button m_lockQuirksButton = null;
		[SerializeField] private Button m_removeQuirksButton = null;
		/// <summary>
		/// Marker for the picked quirk row; it is reparented under the clicked row and moved back
		/// under this screen when the selection is cleared.
		/// </summary>
		[SerializeField] private RectTransform m_selectedQuirkPointer = null;
		[SerializeField] private GameObject m_noTreatableQuirksObj = null;

		/// <summary>
		/// The quirks of the selected actor, split by sign, in the same order as the visible rows
		/// under their parents, so a row's sibling index is also its index here.
		/// </summary>
		private List<QuirkInstance> m_negativeQuirks = new List<QuirkInstance>();
		private List<QuirkInstance> m_positiveQuirks = new List<QuirkInstance>();
		/// <summary>
		/// Offset reapplied whenever the pointer is placed under a quirk row, because the anchored
		/// position is relative to the new parent.
		/// </summary>
		private Vector2 m_quirkPointerAnchoredPosition = new Vector2(-20, 5);

		[Header("Heal Screen")]
		[SerializeField] private Button m_minorHealBtn;
		[SerializeField] private PlayableDirector m_minorHealDirector;
		[SerializeField] private PlayableAsset m_minorHealHoverAsset;
		[SerializeField] private PlayableAsset m_minorHealClickAsset;

		[SerializeField] private Button m_fullHealBtn;
		[SerializeField] private PlayableDirector m_fullHealDirector;
		[SerializeField] private PlayableAsset m_fullHealHoverAsset;
		[SerializeField] private PlayableAsset m_fullHealClickAsset;

		[SerializeField] private Button m_cureDiseaseButton;
		[SerializeField] private PlayableDirector m_cureDiseaseDirector;
		[SerializeField] private PlayableAsset m_cureDiseaseHoverAsset;
		[SerializeField] private PlayableAsset m_cureDiseaseClickAsset;

		/// <summary>
		/// Share of maximum health that one minor heal restores and pays for, as a fraction such as
		/// 0.25.
		/// </summary>
		[SerializeField] private float m_minorHealPercent;
		[SerializeField] private Color m_minorHealColor;
		[SerializeField] private Color m_fullHealColor;
		[SerializeField] private Color m_fullHealHighlightColor;
		[SerializeField] private Color m_inactiveHealColor;
		[SerializeField] private Color m_inactiveHealHighlightColor;
		[SerializeField] private GameObject m_diseaseCostGO = null;

		[Header("Store")]
		[SerializeField] private StoreUiBhv m_storeUI = null;
		[SerializeField] private GameObjectPoolBhv m_slotPool = null;

		/// <summary>
		/// True from the start of a hold-exit input until it is cancelled or Update times it out.
		/// </summary>
		private bool m_exitHeld = false;
		private float m_exitAccTimeHeld = 0f;

		/// <summary>
		/// Callback invoked by HandleCloseButton just before the screen is force-closed.
		/// </summary>
		public UnityAction m_onCloseAction;

		public override bool IsBlockingScreenClose => true;

		/// <summary>
		/// Loot table ids from the push params; read only the first time the store tab builds its
		/// inventory.
		/// </summary>
		private List<string> m_storeItemLoot = null;
		private ActorInstance m_selectedActor = null;
		/// <summary>
		/// First quirk on the selected actor tagged "disease", or null; it is what the cure button
		/// treats and what CURE costs are based on.
		/// </summary>
		private QuirkInstance m_ActiveDiseaseQuirk = null;
		/// <summary>
		/// Quirk picked for locking or removal; cleared when the actor changes, after a treatment,
		/// or when UpdateQuirks no longer finds it.
		/// </summary>
		private QuirkInstance m_selectedQuirkToTreat = null;
		private ActiveTab m_activeTab;

		/// <summary>
		/// Tab-switch input is only handled while the store inventory owns input focus.
		/// </summary>
		protected override bool HasFocus =>
			InputSystemBhv.Instance.Focus == InputSystemBhv.InputFocus.STORE_INVENTORY;

		/// <summary>
		/// Index of the active tab in m_tabs, used as the starting point when stepping to the next
		/// or previous tab.
		/// </summary>
		private int m_currentTab;

		private const string INPUT_NEXT_ACTOR = "NextActor";
		private const string INPUT_PREV_ACTOR = "PrevActor";

		/// <summary>
		/// Pooled slots must be initialised before the store can fill them. Invoking the first tab
		/// button runs its own open callback, after which the party browser is initialised and
		/// UpdateValues fills every panel.
		/// </summary>
		public void InitUI()
		{
			m_slotPool.Init();

			m_dataContextBhv.SetStringValue("hospital_title", Localization.Instance.GetString("hospital_title") + " " + Localization.Instance.GetString("hospital_tab_treatment"));
			m_tabs[0].onClick?.Invoke();
			m_activeTab = ActiveTab.TREATMENT;

            m_partyBrowser.Initialize();

            UpdateValues();
		}

		/// <summary>
		/// Callback for loot collection in OnStoreOpen; it logs loot types the store cannot turn
		/// into items.
		/// </summary>
		private void OnInvalidLootType(LootType type)
		{
			Debug.LogError($"LootType.{type.GetName()} is NOT supported.", gameObject);
		}

		public void HandleCloseButton()
		{
			// Ignored while the screen animates, so a second close cannot start before the first
			// one ends.
			if (m_screenBhv.IsAnimating)
			{
				return;
			}

			AudioMgr.Instance.Play(AudioPathsBhv.HospitalExitButton);

            // The shared player inventory is hidden first, then the close callback runs, then the
            // screen is closed without its normal close checks.
            CommonUiBhv.Instance.HidePlayerInventory(true, true);

            m_onCloseAction?.Invoke();
			m_screenBhv.ForceCloseScreen();
		}

		private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt)
		{
			UpdateValues();
		}

		public override void OnScreenOpenStart()
		{
			base.OnScreenOpenStart();

			// The push params are expected to be HospitalUiPushParams; the loot tables must be
			// stored before InitUI, since opening the store tab reads them.
			var pushParams = m_screenBhv.PushParams as HospitalUiPushParams;

			m_storeItemLoot = pushParams.m_lootTables;

			InitUI();
		}

		/// <summary>
		/// Every listener added here has a matching removal in RemoveListeners; adding one here
		/// without removing it there leaves a handler on a closed screen.
		/// </summary>
		protected override void AddListeners()
		{
			base.AddListeners();

			EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
			EventManager.AddListener<EventPartyBrowsed>(HandleEventPartyBrowsed);

			EventManager.AddListener<EventInputFocusChanged>(HandleEventInputFocusChanged);

			InputSystemBhv.AddListener("PrevTab", HandlePrevTab);
			InputSystemBhv.AddListener("NextTab", HandleNextTab);
			InputSystemBhv.AddListener("CycleLeftPanel", HandlePrevActor);
			InputSystemBhv.AddListener("CycleRightPanel", HandleNextActor);
			InputSystemBhv.AddListener("HoldExitMenu", HandleHoldExit);
        }

        public override void OnScreenCloseStart()
		{
			base.OnScreenCloseStart();

			EventPartyBrowsed.Trigger(0);
		}

		public override void OnScreenCloseCompleted()
		{
			base.OnScreenCloseCompleted();
            AudioParamUtils.StopClickToHoldAudio(AudioPathsBhv.StoryChoiceHold);
        }

		protected override void RemoveListeners()
		{
			base.RemoveListeners();

			EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
			EventManager.RemoveListener<EventPartyBrowsed>(HandleEventPartyBrowsed);

			EventManager.RemoveListener<EventInputFocusChanged>(HandleEventInputFocusChanged);

			InputSystemBhv.RemoveListener("PrevTab", HandlePrevTab);
			InputSystemBhv.RemoveListener("NextTab", HandleNextTab);
			InputSystemBhv.RemoveListener("CycleLeftPanel", HandlePrevActor);
			InputSystemBhv.RemoveListener("CycleRightPanel", HandleNextActor);
			InputSystemBhv.RemoveListener("HoldExitMenu", HandleHoldExit);
        }

		private void HandleEventInputFocusChanged(EventInputFocusChanged obj)
		{
			// Tab prompts only matter for controller players and only while the store inventory
			// has focus; any other device or focus hides them all.
			if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER &&
                obj.m_inputFocus == InputSystemBhv.InputFocus.STORE_INVENTORY)
			{
				foreach (GameObject go in m_tabPrompts)
				{
					go.SetActive(true);
				}
			}
			else
			{
				foreach (GameObject go in m_tabPrompts)
				{
					go.SetActive(false);
				}
			}
		}

		private void HandleHoldExit(string actionname, InputActionDelegateValues values)
        {
            // Hold-exit input does nothing while the character sheet is active. A started hold
            // shows the prompt and the hold sound, a cancel resets both, and a completed hold
            // closes the hospital.
            if (!CommonUiBhv.Instance.IsCharacterSheetActive)
            {
                if (values.m_started)
				{
					m_exitHeld = true;
                    m_exitPrompt.SetActive(true);
                    AudioParamUtils.StartClickToHoldAudio(AudioPathsBhv.StoryChoiceHold);
                }

				if (values.m_canceled)
				{
					ResetExitPrompt();
				}

                if (values.m_performed)
                {
                    HandleCloseButton();
                }
            }
        }

        private void HandleNextActor(string actionname, InputActionDelegateValues values)
        {
            // Actor cycling is blocked while the character sheet is open or the store panel is
            // shown; with a controller the selection is moved onto the active panel afterwards.
            if (values.m_performed && !CommonUiBhv.Instance.IsCharacterSheetOpen && !IsStoreScreenVisible) 
            {
				m_partyBrowser.Previous();
                if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
				{
					StartCoroutine(SetFirstSelectedObjectOnActivePanel());
				}
			}
        }

        private void HandlePrevActor(string actionname, InputActionDelegateValues values)
        {
            // Same guards as HandleNextActor, stepping the party browser the other way.
            if (values.m_performed && !CommonUiBhv.Instance.IsCharacterSheetOpen && !IsStoreScreenVisible)
            {
	            m_partyBrowser.Next();
                if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                {
					StartCoroutine(SetFirstSelectedObjectOnActivePanel());
                }
            }
        }

        private void HandlePrevTab(string actionname, InputActionDelegateValues values)
        {
            if (HasFocus && values.m_performed)
            {
                ActivateTabAtIndex(m_currentTab - 1);
            }
        }

        private void HandleNextTab(string actionname, InputActionDelegateValues values)
        {
            if (HasFocus && values.m_performed)
            {
                ActivateTabAtIndex(m_currentTab + 1);
            }
        }

        private void ActivateTabAtIndex(int newIndex)
        {
            // The requested index is passed through MathUtils.WrapInt with the tab count before
            // use, and invoking that tab's click runs its open callback and colour bindings.
            newIndex = MathUtils.WrapInt(newIndex, m_tabs.Length);

            m_tabs[newIndex].onClick?.Invoke();

			m_currentTab = newIndex;
			// Depends on m_tabs being in the same order as ActiveTab.
			m_activeTab = (ActiveTab)m_currentTab;

			if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				StartCoroutine(SetFirstSelectedObjectOnActivePanel());
			}
		}

		/// <summary>
		/// Puts controller selection on the first usable element of the active tab: the first store
		/// slot, the first negative quirk row or else the first positive one, or the health object.
		/// Any pick that is not active in the hierarchy falls back to the health object.
		/// </summary>
		IEnumerator SetFirstSelectedObjectOnActivePanel()
		{
			GameObject firstSelectedOnPanel = null;

			switch (m_activeTab)
			{
				case ActiveTab.STORE:
					firstSelectedOnPanel = m_storeUI.ItemContainerBhv.GetGameObjectAtInventoryIndex(0);
					break;
				case ActiveTab.QUIRKS:
					firstSelectedOnPanel = m_negativeQuirksParent.GetChild(0).gameObject;
					if (!firstSelectedOnPanel.activeInHierarchy)
					{
                        firstSelectedOnPanel = m_positiveQuirksParent.GetChild(0).gameObject;
					}
					break;
				case ActiveTab.TREATMENT:
					firstSelectedOnPanel = m_actorHealthObject;
					break;
			}

			if (!firstSelectedOnPanel.activeInHierarchy)
			{
				firstSelectedOnPanel = m_actorHealthObject;
			}

			// The selection is set one frame later, after the panel has finished its own setup.
			yield return null;	// wait for next frame or it won't set it for store item container

			if (firstSelectedOnPanel != null)
			{
                EventSystem.current.SetSelectedGameObject(firstSelectedOnPanel);
            }
        }

		/// <summary>
		/// After a language change the title is rebuilt for the active tab, then UpdateValues
		/// rewrites the localised cost and label strings.
		/// </summary>
		protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
		{
			base.HandleEventLanguageFallbacksSet(obj);

			if (m_activeTab == ActiveTab.TREATMENT)
            {
                m_dataContextBhv.SetStringValue("hospital_title", Localization.Instance.GetString("hospital_title") + " " + Localization.Instance.GetString("hospital_tab_treatment"));
            }
			else if (m_activeTab == ActiveTab.QUIRKS)
			{
				m_dataContextBhv.SetStringValue("hospital_title", Localization.Instance.GetString("hospital_title") + " " + Localization.Instance.GetString("hospital_tab_therapy"));
			}
            else if (m_activeTab == ActiveTab.STORE)
            {
                m_dataContextBhv.SetStringValue("hospital_title", Localization.Instance.GetString("hospital_title") + " " + Localization.Instance.GetString("hospital_tab_pharmacy"));
            }

            UpdateValues();
        }

		/// <summary>
		/// The data-context key comes from the calling tab button, so each tab colours its own
		/// binding.
		/// </summary>
		public void SetTabColorActive(string dataContextKey)
		{
			m_dataContextBhv.SetColorValue(dataContextKey, m_activeTabColor);
		}

		public void SetTabColorInactive(string dataContextKey)
		{
			m_dataContextBhv.SetColorValue(dataContextKey, m_inactiveTabColor);
		}

		public void OnCharacterSubmit()
		{
			// Only controller players inspect the actor this way; it opens the inspector for the
			// selected actor's guid.
			if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				Actor.Events.EventInspectActor.Trigger(m_selectedActor.m_ActorGuid);
			}
		}

        private void HandleEventPartyBrowsed(EventPartyBrowsed obj)
		{
			// The browsed actor is looked up in the actor library by guid. The quirk selection
			// belongs to the previous actor, so it is cleared and the pointer is moved off the
			// quirk rows before the panels are refreshed.
			ActorInstance selectedActor = Library<uint, ActorInstance>.Instance.GetLibraryElement(obj.m_ActorGuid);

			m_selectedActor = selectedActor;
			m_selectedQuirkToTreat = null;
			m_selectedQuirkPointer.SetParent(transform);

			m_statusBarsBhv.Init(m_selectedActor);

			UpdateValues();
		}

		/// <summary>
		/// Heal costs, the disease slot and the quirk lists are rebuilt in that order, then the
		/// status bars are refreshed; UpdateQuirks may drop a stale quirk selection along the way.
		/// </summary>
		private void UpdateValues()
		{
			UpdateHealCost();
			UpdateDiseases();
			UpdateQuirks();

			m_statusBarsBhv.UpdateValues(true);
        }

		protected override void Update()
		{
			base.Update();

			// Fill reaches full after one second of holding (fill = seconds held / 1); past one
			// second the prompt is reset.
			if (m_exitHeld)
			{
				m_exitAccTimeHeld += Time.deltaTime;
				m_exitFill.fillAmount = m_exitAccTimeHeld / 1f;

				if (m_exitAccTimeHeld > 1f)
				{
					ResetExitPrompt();
				}
			}
		}

        /// <summary>
        /// Returns the hold-exit prompt to its idle state and stops the hold sound; used on cancel
        /// and on timeout.
        /// </summary>
        private void ResetExitPrompt()
        {
            m_exitHeld = false;
            m_exitAccTimeHeld = 0f;
            m_exitFill.fillAmount = 0f;
            m_exitPrompt.SetActive(false);
            AudioParamUtils.StopClickToHoldAudio(AudioPathsBhv.StoryChoiceHold);
        }

        #region Quirks
        /// <summary>
        /// Opening the quirks tab sets the therapy title and re-evaluates the lock and remove
        /// buttons for the current selection.
        /// </summary>
        public void OnQuirksOpen()
		{
            m_dataContextBhv.SetStringValue("hospital_title", Localization.Instance.GetString("hospital_title") + " " + Localization.Instance.GetString("hospital_tab_therapy"));

            UpdateTreatQuirksButtons();
			AudioMgr.Instance.Play(AudioPathsBhv.HospitalQuirksTab);
		}

		public void OnQuirksClose()
		{
		}

		private void UpdateQuirks()
		{
			// All rows are hidden and both lists emptied first, so rows left over from an actor
			// with more quirks stay hidden.
			TransformUtils.HideChildren(m_negativeQuirksParent);
			m_negativeQuirks.Clear();
            TransformUtils.HideChildren(m_positiveQuirksParent);
            m_positiveQuirks.Clear();

            if (m_selectedActor != null)
			{
				int quirkCount = m_selectedActor.QuirkContainer.GetNumberOfInstances();

				for (int i = 0; i < quirkCount; ++i)
				{
					QuirkInstance quirk = m_selectedActor.QuirkContainer.GetInstanceAtIndex(i);
					QuirkDefinition definition = quirk.Definition;

					// The two checks are independent, so a quirk flagged both negative and
					// positive is listed, and drawn, in both panels.
					if (definition.IsNegative)
					{
						m_negativeQuirks.Add(quirk);
					}
					if (definition.IsPositive)
					{
						m_positiveQuirks.Add(quirk);
					}
				}
				UpdateUIElements(m_negativeQuirksParent, m_negativeQuirks, m_selectedActor);
				UpdateUIElements(m_positiveQuirksParent, m_positiveQuirks, m_selectedActor);

				// The "no treatable quirks" notice shows only when neither list has any quirk.
				m_noTreatableQuirksObj.SetActive((m_negativeQuirks.Count + m_positiveQuirks.Count) == 0);
			}

			// A selection that is in neither list (for example, removed by a treatment or
			// belonging to another actor) is dropped so no button acts on it.
			if (m_selectedQuirkToTreat != null && !m_negativeQuirks.Contains(m_selectedQuirkToTreat) && !m_positiveQuirks.Contains(m_selectedQuirkToTreat))
			{
				m_selectedQuirkToTreat = null;
			}

			if (m_selectedQuirkToTreat == null)
			{
				m_selectedQuirkPointer.SetParent(transform);
			}

			UpdateTreatQuirksButtons();
		}

		/// <summary>
		/// Finds the first quirk tagged "disease" in container order; only that one is shown and
		/// curable, so an actor with two diseases needs two cures.
		/// </summary>
		private void UpdateDiseases()
		{
			m_ActiveDiseaseQuirk = null;

			if (m_selectedActor != null)
			{
				int quirkCount = m_selectedActor.QuirkContainer.GetNumberOfInstances();

				for (int i = 0; i < quirkCount; ++i)
				{
					QuirkInstance quirk = m_selectedActor.QuirkContainer.GetInstanceAtIndex(i);

					if (ListUtils.Contains(quirk.Definition.Tags, "disease"))
					{
						m_ActiveDiseaseQuirk = quirk;
						break;
					}
				}
			}

			int playerGold = RunBhv.Instance.PlayerInventory.GetGoldQty();

			// With no disease the slot shows the not-applicable label in grey, hides the cost and
			// disables the cure button, and returns before any cost is worked out.
			if (m_ActiveDiseaseQuirk == null)
			{
				m_dataContextBhv.SetStringValue("disease_name", Localization.Instance.GetString("not_applicable_label"));
				m_dataContextBhv.SetColorValue("disease_name_colour", Color.grey);
				m_diseaseCostGO.SetActive(false);
				m_dataContextBhv.SetColorValue("disease_icon_colour", Color.grey);
				m_cureDiseaseButton.GetComponent<Button>().interactable = false;
				return;
			}
			else
			{
				m_dataContextBhv.SetStringValue("disease_name", QuirkDescription.GetNameString(m_ActiveDiseaseQuirk.Definition, m_selectedActor, true));
				m_dataContextBhv.SetColorValue("disease_icon_colour", Color.white);
			}

			int cost = CalculateActiveCost(TreatmentType.CURE);
			
			m_diseaseCostGO.SetActive(true);
			// The button is enabled when cost is at most the gold held; e.g. cost 40 with 35 gold
			// disables it and wraps the cost text in the insufficient-cost colour.
			bool interactable = cost <= playerGold;
            string formattedCost = string.Format(Localization.Instance.GetString("hospital_treatment_cost"), cost);
            if (!interactable)
            {
                formattedCost = CostDescription.INSUFFICIENT_COST_COLOUR_PREFIX + formattedCost + "</color>";
            }

            m_dataContextBhv.SetStringValue("cure_disease_cost", formattedCost);
			m_cureDiseaseButton.GetComponent<Button>().interactable = interactable;
		}

		/// <summary>
		/// Rows are reused by index; when there are more quirks than rows, the first child is
		/// cloned as a template, so each parent needs at least one child row in the layout.
		/// </summary>
		private void UpdateUIElements(Transform quirkParent, List<QuirkInstance> quirks, ActorInstance actor)
		{
			int quirkCount = quirks.Count;
			for (int i = 0; i < quirkCount; ++i)
			{
				QuirkInstance quirk = quirks[i];
				GameObject currentElement = null;
				if (i < quirkParent.childCount)
				{
					currentElement = quirkParent.GetChild(i).gameObject;
				}
				else
				{
					currentElement = UnityEngine.Object.Instantiate(quirkParent.GetChild(0).gameObject, quirkParent);
				}
				SetElement(currentElement, quirk, actor);
			}
		}

		/// <summary>
		/// Shows the row, turns its second child on only for a locked quirk, writes the quirk name,
		/// and sets up the tooltip text through a post-start callback so it is filled once the
		/// tooltip has started.
		/// </summary>
		private void SetElement(GameObject quirkElement, QuirkInstance quirkInstance, ActorInstance actorIsntance)
		{
			quirkElement.SetActive(true);

            quirkElement.transform.GetChild(1).gameObject.SetActive(quirkInstance.IsLocked());

            quirkElement.GetComponentInChildren<TextMeshProUGUI>().text = QuirkDescription.GetNameString(quirkInstance.Definition, actorIsntance, true);

            TextTooltipBhv tooltipBhv = quirkElement.GetComponent<TextTooltipBhv>();
            tooltipBhv.AddPostStartCallback(() =>
            {
                tooltipBhv.Populate(QuirkDescription.GetDescriptionString(quirkInstance.Definition, actorIsntance));
            });

            // The layout is rebuilt at once so the row fits its new name text in the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(quirkElement.GetComponent<RectTransform>());
            quirkElement.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
        }

        public void HandleOnClickedQuirkToggle(RectTransform clickedTransform)
        {
            // The sibling index lines up with the list index because UpdateUIElements fills rows
            // in list order from child 0.
            int siblingIndex = clickedTransform.GetSiblingIndex();

            if (clickedTransform.parent == m_negativeQuirksParent)
            {
                m_selectedQuirkToTreat = m_negativeQuirks[siblingIndex];
            } 
            else if (clickedTransform.parent == m_positiveQuirksParent)
            {
                m_selectedQuirkToTreat = m_positiveQuirks[siblingIndex];
            }
            else
            {
                return;
            }

            m_selectedQuirkPointer.gameObject.SetActive(true);

            // The click sound only plays when the pointer moves to a different row, not when the
            // same row is clicked again.
            if (m_selectedQuirkPointer.parent != clickedTransform)
            {
                m_selectedQuirkPointer.SetParent(clickedTransform);
                AudioMgr.Instance.Play(AudioPathsBhv.MinorClick);
            }

            m_selectedQuirkPointer.anchoredPosition = m_quirkPointerAnchoredPosition;

            UpdateTreatQuirksButtons();
        }

        /// <summary>
        /// Decides whether a treatment button is shown at all, and if shown, its cost text, icon
        /// colour and whether it can be pressed.
        /// </summary>
        private void UpdateTreatQuirksButton(TreatmentType treatmentType, Button treatmentButton)
        {
            bool active = false;
            if (m_selectedQuirkToTreat != null)
			{
				switch(treatmentType)
				{
					case TreatmentType.LOCK:
						// Locking is limited to one positive quirk: if any positive quirk is
						// already locked, no further quirk can be locked.
						bool isAnyLocked = false;
						foreach (var quirk in m_positiveQuirks)
						{
							if (quirk.IsLocked())
							{
								isAnyLocked = true;
								break;
							}
						}
						// E.g. a lockable, unlocked quirk is only offered while every positive
						// quirk is unlocked; once one is locked the lock button hides for all.
						active = m_selectedQuirkToTreat.Definition.IsLockable() && !m_selectedQuirkToTreat.IsLocked() && !isAnyLocked;
						break;
					case TreatmentType.REMOVE:
						active = m_selectedQuirkToTreat.Definition.IsRemovable();
						break;
					default:
						break;
				}
			}

            // The button is hidden when nothing is selected or the selected quirk does not
            // qualify.
            treatmentButton.gameObject.SetActive(active);

            if (active)
            {
                // The enum name in lower case builds the binding keys, e.g. LOCK gives
                // "lock_quirk_cost" and "lock_quirk_icon_colour".
                string treatmentTypeLower = treatmentType.ToString().ToLower();

                int cost = 0;

                cost = CalculateActiveCost(treatmentType);

                int playerGold = RunBhv.Instance.PlayerInventory.GetGoldQty();

                bool hasCost = cost > 0;
                bool playerCanAfford = cost <= playerGold;

				if (hasCost)
				{
                    string formattedCost = string.Format(Localization.Instance.GetString("hospital_treatment_cost"), cost);
                    if (!playerCanAfford)
                    {
                        formattedCost = CostDescription.INSUFFICIENT_COST_COLOUR_PREFIX + formattedCost + "</color>";
                    }
                    m_dataContextBhv.SetStringValue(treatmentTypeLower + "_quirk_cost", formattedCost);
					m_dataContextBhv.SetColorValue(treatmentTypeLower + "_quirk_icon_colour", Color.white);
				}
				else
				{
                    m_dataContextBhv.SetStringValue(treatmentTypeLower + "_quirk_cost", Localization.Instance.GetString("not_applicable_label"));
                    m_dataContextBhv.SetColorValue(treatmentTypeLower + "_quirk_icon_colour", Color.grey);
                }

                // The button is pressable only with a cost above zero that the player can pay; a
                // zero cost shows the not-applicable label with a grey icon.
                treatmentButton.interactable = (hasCost && playerCanAfford);
            }
        }

        private void UpdateTreatQuirksButtons()
        {
            UpdateTreatQuirksButton(TreatmentType.LOCK, m_lockQuirksButton);
            UpdateTreatQuirksButton(TreatmentType.REMOVE, m_removeQuirksButton);

			m_selectedQuirkPointer.gameObject.SetActive(m_selectedQuirkToTreat != null);
        }

		/// <summary>
		/// The lock itself runs inside HandleOnClickedQuirksTreatButton, after the cost and gold
		/// checks pass.
		/// </summary>
		public void HandleOnClickedQuirksLockButton()
		{
			HandleOnClickedQuirksTreatButton(TreatmentType.LOCK, () => 
			{
                m_selectedQuirkToTreat.Lock();
            });
		}

        /// <summary>
        /// Removal is tagged with the hospital as its source.
        /// </summary>
        public void HandleOnClickedQuirksRemoveButton()
        {
            HandleOnClickedQuirksTreatButton(TreatmentType.REMOVE, () =>
            {
                m_selectedActor.QuirkContainer.Remove(m_selectedQuirkToTreat, Source.SourceType.HOSPITAL, null, 0);
            });
        }

		private void HandleOnClickedQuirksTreatButton(TreatmentType treatmentType, Action treatmentAction)
        {
            // The cost is read before the treatment runs, since it comes from the selected quirk's
            // definition.
            int cost = CalculateActiveCost(treatmentType);

			// A zero cost never starts a treatment, matching the button rule in
			// UpdateTreatQuirksButton.
			if (cost > 0 && RunBhv.Instance.PlayerInventory.GetItemQty(RulesManager.GetRules<InventoryRules>().GOLD) >= cost)
			{
                // The quirk id is kept before the treatment runs, so the event still has it after
                // removal.
                string idForAnalytics = m_selectedQuirkToTreat.Definition.Id;
                treatmentAction.Invoke();
                RunBhv.Instance.PlayerInventory.RemoveItem(RulesManager.GetRules<InventoryRules>().GOLD, cost);
                EventHospitalQuirkTreated.Trigger(m_selectedActor.m_ActorGuid, idForAnalytics, treatmentType == TreatmentType.LOCK);
                // The selection is cleared before UpdateValues so the rebuilt panel hides both
                // buttons and the pointer.
                m_selectedQuirkToTreat = null;
                UpdateValues();
                EventUpdatePlayerCurrency.Trigger();
			}

            // With a controller, selection is placed back on the panel even when the purchase did
            // not go through.
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                StartCoroutine(SetFirstSelectedObjectOnActivePanel());
            }
        }

        public void HandleOnClickedDiseaseBuyButton()
		{
			int cost = CalculateActiveCost(TreatmentType.CURE);
			
			// On a successful cure the hover animation is rewound and stopped and the click
			// animation plays once with no hold at the end; then the disease is removed, gold is
			// paid, and the panels and currency display are refreshed.
			if (RunBhv.Instance.PlayerInventory.GetItemQty(RulesManager.GetRules<InventoryRules>().GOLD) >= cost)
			{
				PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_cureDiseaseDirector, m_cureDiseaseHoverAsset);
				m_cureDiseaseDirector.Stop();
                m_cureDiseaseDirector.extrapolationMode = DirectorWrapMode.None;
                m_cureDiseaseDirector.Play(m_cureDiseaseClickAsset);

                // The disease id is kept before removal for the treated event.
                string idForAnalytics = m_ActiveDiseaseQuirk.Definition.Id;
                m_selectedActor.QuirkContainer.Remove(m_ActiveDiseaseQuirk, Source.SourceType.HOSPITAL, null, 0);
                RunBhv.Instance.PlayerInventory.RemoveItem(RulesManager.GetRules<InventoryRules>().GOLD, cost);
                EventHospitalDiseaseTreated.Trigger(m_selectedActor.m_ActorGuid, idForAnalytics);
                UpdateValues();
                EventUpdatePlayerCurrency.Trigger();
            }
        }
		#endregion

		/// <summary>
		/// Treatments with a gold price; the names also build the data-context keys for lock and
		/// remove.
		/// </summary>
		private enum TreatmentType { LOCK, REMOVE, CURE }

		/// <summary>
		/// Returns the price from the matching quirk definition, or 0 when the quirk it needs is
		/// null; callers treat 0 as "not available".
		/// </summary>
		private int CalculateActiveCost(TreatmentType treatment)
		{
			switch(treatment)
			{
				case TreatmentType.CURE:
					if (m_ActiveDiseaseQuirk != null)
					{
						return m_ActiveDiseaseQuirk.Definition.GetCureCost();
					}
					break;
				case TreatmentType.REMOVE:
					if (m_selectedQuirkToTreat != null)
					{
						return m_selectedQuirkToTreat.Definition.GetRemoveCost();
					}
					break;
				case TreatmentType.LOCK:
					if (m_selectedQuirkToTreat != null)
					{
						return m_selectedQuirkToTreat.Definition.GetLockCost();
					}
					break;
			}
			return 0;
		}

		#region Full Stabilize and Heal
		/// <summary>
		/// Opening the healing tab sets the treatment title and recomputes both heal prices against
		/// current gold.
		/// </summary>
		public void OnHealingOpen()
		{
            m_dataContextBhv.SetStringValue("hospital_title", Localization.Instance.GetString("hospital_title") + " " + Localization.Instance.GetString("hospital_tab_treatment"));

            UpdateHealCost();
			AudioMgr.Instance.Play(AudioPathsBhv.HospitalHealingTab);
		}

		public void OnHealingClose() { }

		/// <summary>
		/// Both heal rows follow the same rule: enabled only with a cost above zero, enough gold,
		/// and health to restore; otherwise the cost text turns to the not-applicable label and the
		/// inactive colours.
		/// </summary>
		private void UpdateHealCost()
		{	
			int gold = RunBhv.Instance.PlayerInventory.GetGoldQty();
			string goldFormat = Localization.Instance.GetString("hospital_treatment_cost");


			// Minor heal price and amount both come from m_minorHealPercent; at full health both
			// are 0 and the row goes inactive.
			int minorCost = CalculateHealCost(m_minorHealPercent);
			bool hasMinorHeal = minorCost > 0;
			bool playerHasEnoughGold = minorCost <= gold;
			int minorHealAmount = CalculateHealAmount(m_minorHealPercent);
			string minorHealString = string.Format(Localization.Instance.GetString("hospital_treatment_heal_minor"), minorHealAmount);
			m_dataContextBhv.SetStringValue("minor_heal_amt", minorHealString);			
			m_minorHealBtn.interactable = hasMinorHeal && playerHasEnoughGold && minorHealAmount > 0;
			if (hasMinorHeal && minorHealAmount > 0)
			{
				string formattedMinorCost = string.Format(goldFormat, minorCost);
                if (!playerHasEnoughGold)
                {
                    formattedMinorCost = CostDescription.INSUFFICIENT_COST_COLOUR_PREFIX + formattedMinorCost + "</color>";
                }
                m_dataContextBhv.SetColorValue("minor_heal_icon_color", m_minorHealColor);
				m_dataContextBhv.SetStringValue("minor_heal_cost", formattedMinorCost);
			}
			else
			{
				m_dataContextBhv.SetColorValue("minor_heal_icon_color", m_inactiveHealColor);
				m_dataContextBhv.SetStringValue("minor_heal_cost", Localization.Instance.GetString("not_applicable_label"));
			}

            // A full heal passes 1 as its share, so its price covers all missing health.
            int fullCost = CalculateHealCost(1);
            bool hasFullHeal = fullCost > 0;
            bool playerHasEnough = fullCost <= gold;
            int fullHealAmount = CalculateHealAmount(1);
            m_fullHealBtn.interactable = hasFullHeal && playerHasEnough && fullHealAmount > 0;
			if (hasFullHeal && fullHealAmount > 0)
			{
                string formattedFullCost = string.Format(goldFormat, fullCost);
                if (!playerHasEnough)
                {
                    formattedFullCost = CostDescription.INSUFFICIENT_COST_COLOUR_PREFIX + formattedFullCost + "</color>";
                }
                m_dataContextBhv.SetColorValue("full_heal_icon_color", m_fullHealColor);
                m_dataContextBhv.SetColorValue("full_heal_icon_highlight_color", m_fullHealHighlightColor);
                m_dataContextBhv.SetStringValue("full_heal_cost", formattedFullCost);
			}
			else
			{
                m_dataContextBhv.SetColorValue("full_heal_icon_color", m_inactiveHealColor);
                m_dataContextBhv.SetColorValue("full_heal_icon_highlight_color", m_inactiveHealHighlightColor);
                m_dataContextBhv.SetStringValue("full_heal_cost", Localization.Instance.GetString("not_applicable_label"));
            }
		}

		public void OnFullHealHoverEnter()
		{
			// The hover animation starts only when the director is idle, so a click animation in
			// progress is not cut off; Hold keeps its last frame while hovered.
			if(!m_fullHealDirector.IsPlaying())
			{
				m_fullHealDirector.extrapolationMode = DirectorWrapMode.Hold;
                m_fullHealDirector.Play(m_fullHealHoverAsset);
            }
		}

		public void OnFullHealHoverExit()
		{
			// Reverse only plays when the hover asset is the one loaded, so leaving during a click
			// animation does not reverse the click.
			if (m_fullHealDirector.playableAsset == m_fullHealHoverAsset)
			{
                m_fullHealDirector.extrapolationMode = DirectorWrapMode.Hold;
				m_fullHealDirector.PlayReverse();
			}
		}

		public void OnMinorHealHoverEnter()
		{
			m_minorHealHovered = true;
			// Minor heal hover only animates while the button can be pressed.
			if (m_minorHealBtn.interactable && !m_minorHealDirector.IsPlaying())
			{
                m_minorHealDirector.extrapolationMode = DirectorWrapMode.Hold;
                m_minorHealDirector.Play(m_minorHealHoverAsset);
            }
        }

		/// <summary>
		/// Tracks whether the pointer is on the minor heal button, so the hover can be restarted
		/// after a click animation ends.
		/// </summary>
		private bool m_minorHealHovered = false;
		public void OnMinorHealHoverExit()
		{
			m_minorHealHovered = false;
			if (m_minorHealDirector.playableAsset == m_minorHealHoverAsset)
			{
                m_minorHealDirector.extrapolationMode = DirectorWrapMode.Hold;
                m_minorHealDirector.PlayReverse();
			}
		}

		public void OnCureDiseaseHoverEnter()
		{
			if (!m_cureDiseaseDirector.IsPlaying())
			{
                m_cureDiseaseDirector.extrapolationMode = DirectorWrapMode.Hold;
                m_cureDiseaseDirector.Play(m_cureDiseaseHoverAsset);
            }
		}

		public void OnCureDiseaseHoverExit()
		{
			if (m_cureDiseaseDirector.playableAsset == m_cureDiseaseHoverAsset)
			{
                m_cureDiseaseDirector.extrapolationMode = DirectorWrapMode.Hold;
                m_cureDiseaseDirector.PlayReverse();
			}
		}

		/// <summary>
		/// Unsubscribes itself on the first stop, so each click restores the hover at most once,
		/// and only if still hovered and another heal can be bought.
		/// </summary>
		private void OnMinorHealClickComplete(PlayableDirector director)
		{
			m_minorHealDirector.stopped -= OnMinorHealClickComplete;
			if(m_minorHealHovered && m_minorHealBtn.interactable)
			{
				OnMinorHealHoverEnter();
			}
		}

		public void HandleOnClickedMinorHealButton()
		{
			// Price is rechecked against gold here, since the click may come after the last
			// refresh.
			int cost = CalculateHealCost(m_minorHealPercent);
			int gold = RunBhv.Instance.PlayerInventory.GetGoldQty();
			if (cost <= gold)
			{
				// If the player can't afford another heal after this one, reset the hover animation to the beginning.
				if ((gold - cost) < cost)
				{
                    PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_minorHealDirector, m_minorHealHoverAsset);
                    m_minorHealDirector.Stop();
				}

                m_minorHealDirector.extrapolationMode = DirectorWrapMode.None;
				// The stopped handler is added on every click and removed by
				// OnMinorHealClickComplete.
				m_minorHealDirector.stopped += OnMinorHealClickComplete;

				m_minorHealDirector.Play(m_minorHealClickAsset);


				RunBhv.Instance.PlayerInventory.RemoveItem(RulesManager.GetRules<InventoryRules>().GOLD, cost);

				// Heal is the minor share of max health, rounded up, capped at missing health.
				// E.g. max 50, share 0.25 gives ceil(12.5) = 13; at 45 health only 5 is missing,
				// so 5 is healed.
				float max = m_selectedActor.GetClampedStatValue(ActorStatType.HEALTH_MAX);
				float count = Mathf.Ceil(m_minorHealPercent * max);
				float potentialHealAmount = max - m_selectedActor.HpRounded;
				float healAmount = Mathf.Min(count, potentialHealAmount);
				m_selectedActor.ApplyHealthHeal(healAmount, false, Source.SourceType.HOSPITAL, false);

				UpdateValues();
				bool isFullHeal = false;
                EventHospitalHealActor.Trigger(m_selectedActor.ActorGuid, isFullHeal);
				EventUpdatePlayerCurrency.Trigger();

				// When the heal restores all missing health, the heal buttons become inactive, so
				// selection moves to the health object.
				if(healAmount == potentialHealAmount)
				{
                    EventSystem.current.SetSelectedGameObject(m_actorHealthObject);
				}
			}
		}

		public void HandleOnClickedFullHealButton()
		{
			int cost = CalculateHealCost(1);
			int gold = RunBhv.Instance.PlayerInventory.GetGoldQty();
			if (cost <= gold)
			{
                // The hover animation is rewound before the click animation plays, since after a
                // full heal no heal can be bought.
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_fullHealDirector, m_fullHealHoverAsset);

                m_fullHealDirector.Stop();
                m_fullHealDirector.extrapolationMode = DirectorWrapMode.None;
                m_fullHealDirector.Play(m_fullHealClickAsset);

				RunBhv.Instance.PlayerInventory.RemoveItem(RulesManager.GetRules<InventoryRules>().GOLD, cost);

				// Share 1 makes count equal to max, so the heal amount is the missing health
				// measured from the raw hit points.
				float max = m_selectedActor.GetClampedStatValue(ActorStatType.HEALTH_MAX);
				float count = Mathf.Ceil(1f * max);
				float potentialHealAmount = max - m_selectedActor.HpRaw;
				float healAmount = Mathf.Min(count, potentialHealAmount);
				m_selectedActor.ApplyHealthHeal(healAmount, false, Source.SourceType.HOSPITAL, false);

				UpdateValues();
				bool isFullHeal = true;
                EventHospitalHealActor.Trigger(m_selectedActor.ActorGuid, isFullHeal);
				EventUpdatePlayerCurrency.Trigger();

                EventSystem.current.SetSelectedGameObject(m_actorHealthObject);
            }
		}

		/// <summary>
		/// Returns the whole points a minor heal would restore: ceil(m_minorHealPercent × max
		/// health), capped at missing health and cast to int; 0 with no actor or at full health.
		/// </summary>
		private int CalculateHealAmount(float pct)
		{
			int healAmount = 0;
			if (m_selectedActor != null)
			{
				float max = m_selectedActor.GetClampedStatValue(ActorStatType.HEALTH_MAX);
				float count = Mathf.Ceil(m_minorHealPercent * max);
				float potentialHealAmount = max - m_selectedActor.HpRounded;
				healAmount = (int)Mathf.Min(count, potentialHealAmount);
			}

			return healAmount;
		}

		/// <summary>
		/// Price is the rules' maximum heal cost times the smaller of the missing health share and
		/// the requested share, rounded up. E.g. max cost 100 at 80% health: minor share 0.25 gives
		/// min(0.2, 0.25) = 0.2, so 20 gold; full heal gives min(0.2, 1) = 0.2, also 20.
		/// </summary>
		private int CalculateHealCost(float pct)
		{
			int cost = 0;
			if (m_selectedActor != null)
			{
				float clampedHealPct = Mathf.Min(1f - m_selectedActor.HpPercent, pct);
				cost = Mathf.CeilToInt(RulesManager.GetRules<DrivingRules>().m_maxHealCost * clampedHealPct);
			}
			return cost;
		}
		#endregion

		/// <summary>
		/// Used to block actor cycling while the store panel is shown.
		/// </summary>
		public bool IsStoreScreenVisible => m_storeUI.gameObject.activeInHierarchy;

		/// <summary>
		/// The first time the store opens, its stock is rolled from m_storeItemLoot; later opens
		/// only refresh the existing slots, so the stock stays the same while the screen is open.
		/// </summary>
		public void OnStoreOpen()
		{
            m_dataContextBhv.SetStringValue("hospital_title", Localization.Instance.GetString("hospital_title") + " " + Localization.Instance.GetString("hospital_tab_pharmacy"));
			if (!m_storeUI.IsInitialized())
			{
				IReadOnlyList<ItemInstance> newInventory = LibraryLoot.CollectItems(m_storeItemLoot, RandomIdentifier.NODE_STORE, OnInvalidLootType);

				m_storeUI.Init(newInventory);
			}
			else
			{
				m_storeUI.RefreshSlots();
			}

			// The shared player inventory is refreshed so it shows current quantities next to the
			// store, then the layout is resized to fit the slots.
			CommonUiBhv.Instance.TryRefreshPlayerInventory();
			AudioMgr.Instance.Play(AudioPathsBhv.HospitalStoreTab);
			m_storeUI.GetComponentInChildren<ContentSizeFitter>().SetLayoutVertical();
		}

		/// <summary>
		/// The player inventory is refreshed again when leaving the store, since purchases may have
		/// changed it.
		/// </summary>
		public void OnStoreClose()
		{
			CommonUiBhv.Instance.TryRefreshPlayerInventory();
		}

		public StoreUiBhv GetStoreBhv() { return m_storeUI; }
	}
}
