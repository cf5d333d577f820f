/*
 * Runs the inn screen where the player queues skill upgrades for party members and switches a
 * hero's path for a cost. A skill is queued by pressing and holding its button: Update times the
 * hold against the fill timeline's length and, when it completes, calls the held button's
 * UpgradeSkill. Queued skills live in m_skillsToUpgrade, keyed by actor, and lower the displayed
 * point count. Nothing is spent or unlocked until the confirmation dialog applies them or the
 * screen is popped, which commits whatever is still queued. Party-browse events rebuild the path
 * list, seal tooltip and controller selection for the browsed actor. Whether the path panel is
 * open is read from which timeline its director last played.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Utils;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Library;
using Assets.Code.Unlock;
using Assets.Code.Analytics;
using Assets.Code.Player;
using Assets.Code.Skill.Events;
using Assets.Code.Cost;
using Assets.Code.Source;
using Assets.Code.Events;
using Assets.Code.UI.Events;
using Assets.Code.Run.Events;
using Assets.Code.Actor;
using Assets.Code.UI.Tooltips;
using Assets.Code.Run;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Inn;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Assets.Code.Audio;

namespace Assets.Code.UI.Screens
{
    /// <summary>
    /// HasFocus ties input handling to the STORE_INVENTORY focus. The actor-switch inputs and the
    /// button prompts also stay live while the hire-class label is showing.
    /// </summary>
    public class InnUpgradeSkillsBhv : SubScreenElementBhv
    {
        /// <summary>
        /// Bound UI reads values from here by key, such as "path_cost", "hero_upgrade_points",
        /// "seal_image" and the confirmation title and description strings.
        /// </summary>
        [SerializeField] DataContextBhv m_dataContextBhv;
        /// <summary>
        /// Shown only while focus is STORE_INVENTORY or the hire-class label is active; see
        /// HandleEventInputFocusChanged.
        /// </summary>
        [SerializeField] List<GameObject> m_buttonPrompts = new List<GameObject>();
        /// <summary>
        /// One dialog serves both the apply and the close confirmations; its title and description
        /// are rewritten before each activation.
        /// </summary>
        [SerializeField] GameObject m_confirmationDialog;

        [SerializeField] SkillSelectionBhv m_skillSelectionBhv;

        /// <summary>
        /// Shown whenever the run holds any hero upgrade points, counted before queued selections
        /// are subtracted.
        /// </summary>
        [SerializeField] GameObject m_shinyArchObj;

        [SerializeField] Button m_confirmButton;
        [SerializeField] Button m_declineButton;

        /// <summary>
        /// Selected while the reset input is held down, as visual feedback; the reset itself fires
        /// on release.
        /// </summary>
        [SerializeField] GameObject m_ResetButton;

        /// <summary>
        /// Besides its display role, this label's active state serves as the flag that the browsed
        /// actor is a hire class. While it is active the path panel cannot open, and the
        /// actor-switch inputs and prompts ignore focus.
        /// </summary>
        [SerializeField] GameObject m_bountyHunterLabel;

        [SerializeField] TextTooltipBhv m_heroSealTooltip;

        // Stored skills we will unlock later
        Dictionary<ActorInstance, List<string>> m_skillsToUpgrade = new Dictionary<ActorInstance, List<string>>();

        /// <summary>
        /// Seconds a skill button must be held. It comes from the fill director's asset duration,
        /// so the fill image and the fill timeline finish together.
        /// </summary>
        float m_upgradeHoldTime;

        /// <summary>
        /// Its fillAmount is set each frame to elapsed hold time divided by m_upgradeHoldTime.
        /// </summary>
        [SerializeField] Image m_upgradeFill;
        [SerializeField] PlayableDirector m_upgradePointDirector;
        [SerializeField] PlayableDirector m_fillPlayableDirector;

        [SerializeField] PartyBrowserBhv m_partyBrowser;

        // Path Switching variables
        [SerializeField] PlayableDirector m_pathSelectPanelDirector;
        /// <summary>
        /// The director's current playableAsset doubles as the panel state: the open timeline means
        /// open, and the close timeline means closed.
        /// </summary>
        [SerializeField] PlayableAsset m_pathSelectPanelOpenTimeline;
        [SerializeField] PlayableAsset m_pathSelectPanelCloseTimeline;
        [SerializeField] GameObjectPoolBhv m_pathPoolBhv;

        /// <summary>
        /// Maps each spawned path object to its path id. PopulatePaths rebuilds it, and SelectPath
        /// and PurchasePathChange read it to know which path an object stands for.
        /// </summary>
        Dictionary<GameObject, string> m_pathsAdded = new Dictionary<GameObject, string>();

        [SerializeField] Button m_pathPurchaseButton;
        [SerializeField] GameObject m_pathPanelBlocker;
        [SerializeField] Button m_pathPanelButton;
        /// <summary>
        /// Shown or hidden together on each party browse, hidden for hire-class actors.
        /// </summary>
        [SerializeField] List<GameObject> m_pathPanelButtonObjects = new List<GameObject>();

        /// <summary>
        /// Path object currently highlighted in the panel. PopulatePaths sets it to the actor's
        /// current path and SelectPath changes it. It is the target for controller reselection once
        /// the panel opens and the path bought by PurchasePathChange.
        /// </summary>
        GameObject m_selectedPathObj;

        /// <summary>
        /// Action names passed to InputSystemBhv; they must match the input action names it knows.
        /// </summary>
        const string INPUT_NEXT_ACTOR = "NextTab";
        const string INPUT_PREV_ACTOR = "PrevTab";
        const string INPUT_RESET_SKILLS = "ResetSkills";
        const string INPUT_PATH_PANEL = "PathPanel";

        protected override bool HasFocus => SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus == InputSystemBhv.InputFocus.STORE_INVENTORY;

        protected override void Awake()
        {
            base.Awake();
            // The duration is read once, so a fill asset swapped at runtime would not change the
            // hold time.
            m_upgradeHoldTime = (float)m_fillPlayableDirector.playableAsset.duration;
        }

        /// <summary>
        /// Sums queued skills across all actors; for example, two actors with 2 and 1 queued give
        /// 3.
        /// </summary>
        public int NumSelectedSkills
        {
            get
            {
                int numSkills = 0;
                foreach (var keyActor in m_skillsToUpgrade)
                {
                    numSkills += keyActor.Value.Count;
                }
                return numSkills;
            }
        }

        /// <summary>
        /// True only if at least one point is left after queued picks; for example, 3 points with 3
        /// queued gives 0, so false.
        /// </summary>
        public bool CanAffordSkill
        {
            get
            {
                return (SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.HERO_UPGRADE_POINTS) - NumSelectedSkills) > 0;
            }
        }

        /// <summary>
        /// When set, a confirmation apply or cancel clears it and toggles the screen's visibility
        /// only after the dialog work is done.
        /// </summary>
        bool m_closePressed;
        /// <summary>
        /// Last hovered upgrade button, used to restore the controller selection after browsing to
        /// another actor.
        /// </summary>
        UpgradeSkillButton m_hoveredButton;
        /// <summary>
        /// Button currently being held; Update calls UpgradeSkill on it when the hold completes.
        /// </summary>
        UpgradeSkillButton m_selectedButton;
        bool m_skillPressed;
        /// <summary>
        /// Accumulates while a button is held and drops to zero as soon as it is released.
        /// </summary>
        float m_skillPressDuration;
        public uint ActiveActorGuid { get { return m_skillSelectionBhv.SelectedActorGuid; } }

        public override void OnScreenPushed(UiScreenPushParams pushParams = null)
        {
            base.OnScreenPushed(pushParams);

            // Rewinding to the close timeline makes IsPathPanelOpen false, so the panel always
            // starts closed when the screen is shown.
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_pathSelectPanelDirector, m_pathSelectPanelCloseTimeline);

            UpdateSkillPointLabel();
            m_partyBrowser.Initialize();
            RefreshPathCostButtonLabels();
            m_pathPanelBlocker.SetActive(false);
        }

        /// <summary>
        /// Formats the path-change cost for the store. When it can't be afforded, the string is
        /// wrapped in the insufficient-cost colour prefix and a closing colour tag. If the inn
        /// defines no cost, the previous labels are left unchanged.
        /// </summary>
        void RefreshPathCostButtonLabels()
        {
            CostDefinition pathCost = SingletonMonoBehaviour<InnBhv>.Instance.GetInnDefinition().ActorDataPathChangeCost;
            if (pathCost != null)
            {
                string pathCostStr = CostDescription.GetStoreBuyDescription(pathCost, 1f, true);
                pathCostStr = CostCalculation.CanAffordCost(pathCost, 1f) ? pathCostStr : CostDescription.INSUFFICIENT_COST_COLOUR_PREFIX + pathCostStr + "</color>";
                m_dataContextBhv.SetStringValue("path_cost", pathCostStr);
                // The localized label is a format string whose {0} receives the already-coloured
                // cost text.
                m_dataContextBhv.SetStringValue("purchase_button_label", string.Format(Singleton<Localization>.Instance.GetString("inn_path_change_purchase_button_label"), pathCostStr));
            }
        }

        protected override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            // Closing the panel here restores inventory interactivity and the more-info state
            // before the screen goes away.
            if (IsPathPanelOpen())
            {
                TogglePathSwitchingPanel();
            }
        }

        /// <summary>
        /// On pop, re-enables the inventory and collapses the more-info and blocker state. It then
        /// commits every queued upgrade the same way OnConfirmationApply does. A skill is unlocked
        /// only if its cost is spent; entries whose cost fails stay locked and are lost when the
        /// queue is cleared.
        /// </summary>
        public override void OnScreenPopped()
        {
            base.OnScreenPopped();

            var inventory = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance();
            if (inventory != null)
            {
                inventory.GetWidget<InventoryUiBhv>().SetInventoryInteractable(true);
            }

            m_skillSelectionBhv.ToggleMoreInfo(false);
            m_pathPanelBlocker.SetActive(false);

            // Unlock everything
            foreach (var keyVal in m_skillsToUpgrade)
            {
                ActorInstance actor = keyVal.Key;
                foreach (string skillId in keyVal.Value)
                {
                    UnlockDefinition unlockDef = SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(skillId);
                    // Costs are attempted one skill at a time in queue order, so whether a later
                    // entry succeeds depends on what earlier ones already spent.
                    if (CostCalculation.AttemptSpendCost(unlockDef.CostDefinition, SourceType.STORE))
                    {
                        actor.UnlockSkill(unlockDef, SourceType.INN);
                        EventSkillUpgradeCommitted.Trigger(skillId, actor.ActorGuid);
                        SingletonMonoBehaviour<AnalyticsBhv>.Instance.CacheSkillUpgrade(actor.ActorDataId, skillId);
                    }
                }
            }

            // Notification icons are rechecked because the commit changes the upgrade points left.
            if (m_subScreenCollectionBhv != null)
            {
                m_subScreenCollectionBhv.CheckButtonNotifications();
            }

            // Passing false ends any hold sound without playing the reset sound.
            StopHoldAudio(false);
            m_skillsToUpgrade.Clear();
        }

        protected override void AddListeners()
        {
            base.AddListeners();

            // By giving it a negative priority it will be evaluated first. Which allows us to safetly change which section of the inventory is currently visible.
            // This is especially important whenever we set which skills are visible within the section.
            EventManager.AddListener<EventPartyBrowsed>(HandleEventPartyBrowsed, false, -1000);
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, -100);
            EventManager.AddListener<EventInputFocusChanged>(HandleEventInputFocusChanged, false, -100);
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged, false, -100);

            InputSystemBhv.AddListener(INPUT_NEXT_ACTOR, HandleNextActor);
            InputSystemBhv.AddListener(INPUT_PREV_ACTOR, HandlePrevActor);
            InputSystemBhv.AddListener(INPUT_RESET_SKILLS, HandleResetSkills);
            InputSystemBhv.AddListener(INPUT_PATH_PANEL, HandlePathPanel);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();

            EventManager.RemoveListener<EventPartyBrowsed>(HandleEventPartyBrowsed);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
            EventManager.RemoveListener<EventInputFocusChanged>(HandleEventInputFocusChanged);
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);

            InputSystemBhv.RemoveListener(INPUT_NEXT_ACTOR, HandleNextActor);
            InputSystemBhv.RemoveListener(INPUT_PREV_ACTOR, HandlePrevActor);
            InputSystemBhv.RemoveListener(INPUT_RESET_SKILLS, HandleResetSkills);
            InputSystemBhv.RemoveListener(INPUT_PATH_PANEL, HandlePathPanel);
        }

        void HandleEventInputFocusChanged(EventInputFocusChanged obj)
        {
            // Prompts stay visible for the hire-class label even when another focus is active.
            bool active = obj.m_inputFocus == InputSystemBhv.InputFocus.STORE_INVENTORY || m_bountyHunterLabel.activeSelf;
            foreach (var prompt in m_buttonPrompts)
            {
                prompt.SetActive(active);
            }
        }

        void HandleEventRunValueChanged(EventRunValueChanged obj)
        {
            // Only changes to upgrade points affect the label; other run values are ignored.
            if (obj.m_RunValueType == RunValueType.HERO_UPGRADE_POINTS)
            {
                UpdateSkillPointLabel();
            }
        }

        void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
        }

        protected override void HandleEventLanguageFallbacksSet(Locale.Events.EventLanguageFallbacksSet obj)
        {
            //Input prompt fallback should have been updated at this point, so refresh so it's correct
            base.HandleEventLanguageFallbacksSet(obj);
            // Tooltips are refreshed after the base handler so they use the updated input-prompt
            // fallbacks.
            m_skillSelectionBhv.RefreshButtonTooltips();
        }

        /// <summary>
        /// On the start phase the reset button is selected for feedback. On the cancel (release)
        /// phase the selection is cleared and queued skills are reset. Other phases do nothing.
        /// </summary>
        void HandleResetSkills(string actionName, InputActionDelegateValues values)
        {
            if (values.m_started)
            {
                EventSystem.current.SetSelectedGameObject(m_ResetButton);
            }
            if (values.m_canceled)
            {
                EventSystem.current.SetSelectedGameObject(null);
                OnResetPressed();
            }
        }

        /// <summary>
        /// Acts only on the performed phase and only while focused or browsing a hire-class actor.
        /// </summary>
        void HandlePrevActor(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed && (HasFocus || m_bountyHunterLabel.activeSelf))
            {
                m_partyBrowser.Previous();
            }
        }

        void HandleNextActor(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed && (HasFocus || m_bountyHunterLabel.activeSelf))
            {
                m_partyBrowser.Next();
            }
        }

        /// <summary>
        /// Closes any open path panel first, because the path list is about to be rebuilt for
        /// another actor. Hire-class actors get the bounty label and disabled path controls; others
        /// get them re-enabled.
        /// </summary>
        void HandleEventPartyBrowsed(EventPartyBrowsed partyBrowsedEvent)
        {
            if (IsPathPanelOpen())
            {
                TogglePathSwitchingPanel();
            }

            // send the active actor to the skill selection object
            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(partyBrowsedEvent.m_ActorGuid);

            if (actor.ActorDataClass.IsHireClass)
            {
                m_bountyHunterLabel.SetActive(true);
                m_pathPanelButton.interactable = false;
                foreach (GameObject button in m_pathPanelButtonObjects)
                {
                    button.SetActive(false);
                }
            }
            else
            {
                m_bountyHunterLabel.SetActive(false);
                m_pathPanelButton.interactable = true;
                foreach (GameObject button in m_pathPanelButtonObjects)
                {
                    button.SetActive(true);
                }
            }

            string sealDescription = ActorPathDescription.GetDescriptionString(actor.ActorDataPath, actor, true);
            // The description is captured in a local so the deferred callback fills the tooltip
            // with this actor's text once the tooltip has started.
            m_heroSealTooltip.AddPostStartCallback(() => m_heroSealTooltip.Populate(sealDescription));
            m_dataContextBhv.SetSpriteValue("seal_image", Singleton<ResourceDatabaseActorPaths>.Instance.GetResource(actor.ActorDataPath.Id).m_SealIcon);

            PopulatePaths(actor);

            // With a controller, the previously hovered upgrade button is reselected after a
            // frame. Otherwise the first skill button becomes both the first-selected object and
            // the current selection.
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                SkillButtonBhv firstSkillButton = m_skillSelectionBhv.GetSkillButton(0);

                if (m_hoveredButton != null)
                {
                    StartCoroutine(WaitThenReselect(m_hoveredButton.gameObject));
                }
                else if (firstSkillButton != null)
                {
                    SetFirstSelectedObject(firstSkillButton.gameObject);
                    EventSystem.current.SetSelectedGameObject(firstSkillButton.gameObject);
                    // OnSelect is called directly so the button runs its selection handling right
                    // away.
                    firstSkillButton.OnSelect(null);
                }
            }
        }

        void HandlePathPanel(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                TogglePathSwitchingPanel();
            }
        }

        /// <summary>
        /// Clears the selection, waits one frame, then selects the target. Setting null first makes
        /// the event system see the reselection as a change, since selecting the already-selected
        /// object does nothing.
        /// </summary>
        static IEnumerator WaitThenReselect(GameObject select)
        {
            EventSystem.current.SetSelectedGameObject(null);
            yield return 0;
            EventSystem.current.SetSelectedGameObject(select);
        }

        /// <summary>
        /// Same test as CanAffordSkill: the icon shows only when at least one point remains after
        /// queued picks.
        /// </summary>
        public override bool GetShouldShowNotificationIcon()
        {
            // if we can afford at least one skill;
            return SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.HERO_UPGRADE_POINTS) - NumSelectedSkills > 0;
        }

        /// <summary>
        /// Shows the close-confirmation text only if some actor has queued entries; otherwise the
        /// dialog stays hidden.
        /// </summary>
        public void AttemptToOpenConfirmationDialog()
        {
            if (m_skillsToUpgrade.Count > 0)
            {
                m_dataContextBhv.SetStringValue("confirmation_title", Singleton<Localization>.Instance.GetString("inn_upgrade_skills_close_confirmation_title"));
                m_dataContextBhv.SetStringValue("confirmation_desc", Singleton<Localization>.Instance.GetString("inn_upgrade_skills_close_confirmation_desc"));
                m_confirmationDialog.SetActive(true);
            }
        }

        public void OnClosePressed()
        {
            ToggleVisibility();
        }

        /// <summary>
        /// The dictionary counts actors, so any actor key present makes both buttons interactable.
        /// </summary>
        public void UpdateApplyAndResetButtons()
        {
            bool isDirty = m_skillsToUpgrade.Count > 0;

            if (m_confirmButton != null)
            {
                m_confirmButton.interactable = isDirty;
            }
            if (m_declineButton != null)
            {
                m_declineButton.interactable = isDirty;
            }
        }

        /// <summary>
        /// Uses the apply-confirmation text; with nothing queued the dialog is not shown.
        /// </summary>
        public void OnApplyPressed()
        {
            if (m_skillsToUpgrade.Count > 0)
            {
                m_dataContextBhv.SetStringValue("confirmation_title", Singleton<Localization>.Instance.GetString("inn_upgrade_skills_confirmation_title"));
                m_dataContextBhv.SetStringValue("confirmation_desc", Singleton<Localization>.Instance.GetString("inn_upgrade_skills_confirmation_desc"));
                m_confirmationDialog.SetActive(true);
            }
        }

        /// <summary>
        /// Nothing has been spent yet, so clearing the queue only restores the displayed points and
        /// button states.
        /// </summary>
        public void OnResetPressed()
        {
            // Clear all selected skills
            m_skillsToUpgrade.Clear();
            m_skillSelectionBhv.RefreshButtons();
            UpdateApplyAndResetButtons();
            UpdateSkillPointLabel();

            // Play SFX
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                AudioPathsBhv.InnSkillUpgradeResetPoints,
                (int)AudioPrioComponent.Any,
                null);
        }

        /// <summary>
        /// Commits the queue with the same per-skill spend-then-unlock loop as OnScreenPopped. It
        /// then clears the queue, refreshes buttons and labels, and hides the dialog before any
        /// pending close.
        /// </summary>
        public void OnConfirmationApply()
        {
            // Unlock everything
            foreach (var keyVal in m_skillsToUpgrade)
            {
                ActorInstance actor = keyVal.Key;
                foreach (string skillId in keyVal.Value)
                {
                    UnlockDefinition unlockDef = SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(skillId);
                    if (CostCalculation.AttemptSpendCost(unlockDef.CostDefinition, SourceType.STORE))
                    {
                        actor.UnlockSkill(unlockDef, SourceType.INN);
                        EventSkillUpgradeCommitted.Trigger(skillId, actor.ActorGuid);
                        SingletonMonoBehaviour<AnalyticsBhv>.Instance.CacheSkillUpgrade(actor.ActorDataId, skillId);
                    }
                }
            }

            // Clear table
            m_skillsToUpgrade.Clear();
            m_skillSelectionBhv.RefreshButtons();

            m_confirmationDialog.SetActive(false);
            UpdateApplyAndResetButtons();
            UpdateSkillPointLabel();

            // Rechecked after the points label so notification icons reflect the points remaining
            // after spending.
            m_subScreenCollectionBhv.CheckButtonNotifications();

            // Needs to occur after apply calls so dialog box can coincide with screen close
            if (m_closePressed)
            {
                m_closePressed = false;
                ToggleVisibility();
            }
        }

        public void OnConfirmationCancel()
        {
            // Cancelling discards every queued selection through OnResetPressed, including its
            // reset sound.
            OnResetPressed();

            m_confirmationDialog.SetActive(false);

            // Needs to occur after apply calls so dialog box can coincide with screen close
            if (m_closePressed)
            {
                m_closePressed = false;
                ToggleVisibility();
            }
        }

        public bool IsConfirmationDialogActive()
        {
            return m_confirmationDialog.activeSelf;
        }

        /// <summary>
        /// Appends the skill under the actor, creating the list on first use. Duplicate ids are not
        /// filtered, so the same id added twice counts as two points. The fill director is reset so
        /// the next hold starts from zero.
        /// </summary>
        public void SelectSkillToUnlock(ActorInstance actorInst, string skillId)
        {
            if (m_skillsToUpgrade.ContainsKey(actorInst))
            {
                m_skillsToUpgrade[actorInst].Add(skillId);
            }
            else
            {
                m_skillsToUpgrade[actorInst] = new List<string>();
                m_skillsToUpgrade[actorInst].Add(skillId);
            }
            UpdateApplyAndResetButtons();
            UpdateSkillPointLabel();

            StopAndResetFillDirector();
        }

        /// <summary>
        /// Shows upgrade points minus queued picks; for example, 5 points with 2 queued shows 3.
        /// The arch uses the raw total, so it stays on while points exist even if all are queued.
        /// </summary>
        void UpdateSkillPointLabel()
        {
            int skillPoints = (int)SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.HERO_UPGRADE_POINTS);
            m_dataContextBhv.SetIntValue("hero_upgrade_points", skillPoints - NumSelectedSkills);
            m_shinyArchObj.SetActive(skillPoints > 0);
        }

        /// <summary>
        /// Returns false for a null actor or an actor with nothing queued; otherwise checks that
        /// actor's list.
        /// </summary>
        public bool IsSkillSelected(ActorInstance actorInst, string skillId)
        {
            if (actorInst == null)
            {
                return false;
            }

            if (m_skillsToUpgrade.ContainsKey(actorInst))
            {
                return m_skillsToUpgrade[actorInst].Contains(skillId);
            }
            return false;
        }

        /// <summary>
        /// Press starts timing, which Update advances, and starts the fill timeline and hold
        /// sounds. Release clears the fill and selection and rewinds the timeline. If the fill had
        /// started, the hold counts as aborted and the reset-hold sound plays.
        /// </summary>
        public void OnUpgradeSkillPressed(bool pressed, UpgradeSkillButton skillButton)
        {
            m_skillPressed = pressed;
            if(!m_skillPressed)
            {
                if (m_upgradeFill.fillAmount > 0)
                {
                    // We were aborted midway
                    StopHoldAudio(true);
                }
                m_upgradeFill.fillAmount = 0;
                m_selectedButton = null;
                StopAndResetFillDirector();
            }
            else
            {
                m_selectedButton = skillButton;
                StartHoldAudio();
                m_fillPlayableDirector.Play();
            }
        }

        /// <summary>
        /// Builds a parameter set with one "click_hold_cancel" value: 1 when stopping, 0 while
        /// holding.
        /// </summary>
        AudioMgr.ParamData MakeHoldAudioParams(bool stop) => new AudioMgr.ParamData
        (
            new KeyValuePair<string, float>[]
            {
                new KeyValuePair<string, float>(
                    "click_hold_cancel",
                    stop ? 1 : 0)
            }
        );

        /// <summary>
        /// Plays a confirm click, then the hold loop with its cancel parameter at 0.
        /// </summary>
        void StartHoldAudio()
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                AudioPathsBhv.ClickConfirm,
                (int)AudioPrioComponent.Any,
                null);
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                AudioPathsBhv.StoryChoiceHold,
                (int)AudioPrioComponent.Any,
                MakeHoldAudioParams(false));
        }

        /// <summary>
        /// Acts only while the hold event is playing, ending it by raising the cancel parameter to
        /// 1 rather than stopping it outright. The reset-hold sound plays only when isSkillReset is
        /// true.
        /// </summary>
        void StopHoldAudio(bool isSkillReset)
        {
            EventReference eventReference = AudioPathsBhv.StoryChoiceHold;
            if (AudioEventUtils.IsEventPlaying(eventReference))
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.TrySetParams(
                    eventReference,
                    MakeHoldAudioParams(true));
                if(isSkillReset)
                {
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                        AudioPathsBhv.InnSkillUpgradeResetHold,
                        (int)AudioPrioComponent.Any,
                        null);
                }
            }
        }

        /// <summary>
        /// Advances the hold timer each frame and mirrors it into the fill image. For example, with
        /// a 1.5 s hold, after 0.75 s the fill is 0.5. At or past 1.5 s the upgrade fires once and
        /// all press state is cleared, so the next frame shows an empty fill.
        /// </summary>
        protected override void Update()
        {
            if (m_skillPressed)
            {
                m_skillPressDuration += Time.deltaTime;
            }
            else
            {
                m_skillPressDuration = 0;
            }
            m_upgradeFill.fillAmount = m_skillPressDuration / m_upgradeHoldTime;
            if (m_skillPressDuration >= m_upgradeHoldTime)
            {
                // The upgrade-point timeline plays before UpgradeSkill so its feedback starts in
                // the frame the hold completes.
                m_upgradePointDirector.Play();
                m_selectedButton.UpgradeSkill();
                m_skillPressed = false;
                m_selectedButton = null; 
                m_skillPressDuration = 0;
                StopHoldAudio(false);
                m_fillPlayableDirector.Stop();
                StopAndResetFillDirector();
                // Notifications are rechecked because the upgrade changed the queue and points
                // shown.
                m_subScreenCollectionBhv.CheckButtonNotifications();
            }
        }

        /// <summary>
        /// Stops and rewinds the fill timeline so a new hold plays it from the start.
        /// </summary>
        public void StopAndResetFillDirector()
        {
            m_fillPlayableDirector.Stop();
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_fillPlayableDirector);
        }

        public void OnUpgradeSkillHovered(UpgradeSkillButton upgradeSkillButton)
        {
            m_hoveredButton = upgradeSkillButton;
        }

        bool IsPathPanelOpen()
        {
            return m_pathSelectPanelDirector.playableAsset == m_pathSelectPanelOpenTimeline;
        }

        /// <summary>
        /// Returns false to consume the back input when it only closes the open path panel; true
        /// lets the screen itself go back.
        /// </summary>
        public override bool GoBack()
        {
            if (IsPathPanelOpen()) // if path panel is open
            {
                TogglePathSwitchingPanel();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes its own subscription, so it runs once per opening. With a controller it then
        /// reselects the current path after a frame.
        /// </summary>
        void OnPathPanelOpen(PlayableDirector director)
        {
            m_pathSelectPanelDirector.stopped -= OnPathPanelOpen;
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                StartCoroutine(WaitThenReselect(m_selectedPathObj));
            }
        }

        /// <summary>
        /// Does nothing for hire-class actors. When the director holds the close timeline it opens
        /// the panel, otherwise it closes it. Opening blocks the inventory and subscribes
        /// OnPathPanelOpen to the director's stopped event, so controller selection moves only
        /// after the open animation ends.
        /// </summary>
        public void TogglePathSwitchingPanel()
        {
            if (m_bountyHunterLabel.activeSelf)
            {
                return;
            }

            // A default reference that each branch replaces with the open or close sound.
            EventReference audioPath = new EventReference();
            if (m_pathSelectPanelDirector.playableAsset == m_pathSelectPanelCloseTimeline) // open panel
            {
                UiScreenBhv inventoryInstance = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance();
                if (inventoryInstance != null)
                {
                    inventoryInstance.GetWidget<InventoryUiBhv>().SetInventoryInteractable(false);
                }
                m_skillSelectionBhv.ToggleMoreInfo(true);
                m_pathPanelBlocker.SetActive(true);
                m_pathSelectPanelDirector.stopped += OnPathPanelOpen;
                m_pathSelectPanelDirector.Play(m_pathSelectPanelOpenTimeline);
                audioPath = AudioPathsBhv.MenuOpen;
            }
            else // close panel
            {
                UiScreenBhv inventoryInstance = SingletonMonoBehaviour<CommonUiBhv>.Instance.GetActiveInventoryInstance();
                if (inventoryInstance != null)
                {
                    inventoryInstance.GetWidget<InventoryUiBhv>().SetInventoryInteractable(true);
                }
                m_skillSelectionBhv.ToggleMoreInfo(false);
                m_pathPanelBlocker.SetActive(false);
                m_pathSelectPanelDirector.Play(m_pathSelectPanelCloseTimeline);

                if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                {
                    // With a controller, closing returns selection to the first skill button after
                    // a frame.
                    StartCoroutine(WaitThenReselect(m_skillSelectionBhv.GetSkillButtonWithSkillButtonIndex(0).gameObject));
                }
                audioPath = AudioPathsBhv.MenuClose;
            }

            SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                audioPath,
                (int)AudioPrioComponent.Any,
                null);
        }

        /// <summary>
        /// Ignored for non-interactable buttons. A reverse playback is cancelled and resumed first,
        /// so the hover animation continues forward from its current point.
        /// </summary>
        public void OnPathHoverEnter(PlayableDirector director)
        {
            if (!director.GetComponent<Button>().interactable)
            {
                return;
            }

            if (PlayableDirectorUtil.IsPlayingReverse(director))
            {
                PlayableDirectorUtil.StopPlayReverse(director);
                director.Resume();
            }

            director.Play();
        }

        /// <summary>
        /// Plays the hover animation backwards, again only for interactable buttons.
        /// </summary>
        public void OnPathHoverExit(PlayableDirector director)
        {
            if (!director.GetComponent<Button>().interactable)
            {
                return;
            }

            PlayableDirectorUtil.PlayReverse(director);
        }

        /// <summary>
        /// Moves the highlight and plays a click only when a different object is chosen. The
        /// purchase button check still runs every time, so picking the current path again keeps it
        /// disabled.
        /// </summary>
        public void SelectPath(GameObject pathObj)
        {
            if (m_selectedPathObj != pathObj)
            {
                HighlightableIconButtonBhv selectedPath = m_selectedPathObj.GetComponent<HighlightableIconButtonBhv>();
                HighlightableIconButtonBhv newPath = pathObj.GetComponent<HighlightableIconButtonBhv>();
                selectedPath.Deselect();
                m_selectedPathObj = pathObj;
                newPath.Select();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClick, (int)AudioPrioComponent.Any, null);
            }

            string pathId = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(ActiveActorGuid).ActorDataPath.Id;
            // Purchase is allowed only when the chosen path differs from the actor's current path.
            bool canPurchasePathChange = pathId != m_pathsAdded[pathObj];
            m_pathPurchaseButton.interactable = canPurchasePathChange;
            m_pathPurchaseButton.GetComponent<HighlightableButtonBhv>().enabled = canPurchasePathChange;
        }

        /// <summary>
        /// Recycles every previously spawned path object, then spawns one for each unlocked path of
        /// the actor's class. The object for the actor's current path becomes the selected one.
        /// Purchase stays disabled until SelectPath picks a different path.
        /// </summary>
        void PopulatePaths(ActorInstance actor)
        {
            // recycle existing paths
            foreach (var keyValPair in m_pathsAdded)
            {
                m_pathPoolBhv.Recycle(keyValPair.Key);
            }
            m_pathsAdded.Clear();

            foreach (ActorDataPath pathDef in ActorPathCalculation.GetActorDataPaths(actor.ActorDataClass))
            {
                if (!pathDef.GetIsUnlocked())
                {
                    continue;
                }

                GameObject spawned = m_pathPoolBhv.Spawn(m_pathPoolBhv.transform);
                spawned.GetComponent<ActorPathSelectBhv>().Init(pathDef, actor);
                
                if (actor.ActorDataPath.Id == pathDef.Id)
                {
                    m_selectedPathObj = spawned;
                }
                m_pathsAdded[spawned] = pathDef.Id;
            }

            m_pathPurchaseButton.interactable = false;
            m_pathPurchaseButton.GetComponent<HighlightableButtonBhv>().enabled = false;
        }

        /// <summary>
        /// Spends the inn's path-change cost only if it can be afforded; on failure nothing
        /// changes. On success it empties this actor's queued list while keeping its key, then
        /// applies the chosen path. It refreshes stats and skill buttons, closes the panel and
        /// updates the seal and cost labels.
        /// </summary>
        public void PurchasePathChange()
        {
            CostDefinition pathCost = SingletonMonoBehaviour<InnBhv>.Instance.GetInnDefinition().ActorDataPathChangeCost;
            if (CostCalculation.CanAffordCost(pathCost) &&
                CostCalculation.AttemptSpendCost(pathCost, 1f, SourceType.INN))
            {
                ActorInstance actorInst = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(ActiveActorGuid);

                // Deselect skills
                if (m_skillsToUpgrade.ContainsKey(actorInst))
                {
                    // Queued picks are dropped because the skill buttons are rebuilt for the new
                    // path.
                    m_skillsToUpgrade[actorInst].Clear();
                }
                UpdateSkillPointLabel();

                // The new path is looked up by the id stored for the selected path object.
                actorInst.SetActorPath(SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetLibraryElement(m_pathsAdded[m_selectedPathObj]), true);
                actorInst.RefreshStats();
                m_skillSelectionBhv.RepopulateSkillButtons();

                TogglePathSwitchingPanel();

                string sealDescription = ActorPathDescription.GetDescriptionString(actorInst.ActorDataPath, actorInst, true);
                m_heroSealTooltip.AddPostStartCallback(() => m_heroSealTooltip.Populate(sealDescription));
                m_dataContextBhv.SetSpriteValue("seal_image", Singleton<ResourceDatabaseActorPaths>.Instance.GetResource(actorInst.ActorDataPath.Id).m_SealIcon);

                // Cost labels are refreshed because paying may have made the cost unaffordable,
                // which changes their colouring.
                RefreshPathCostButtonLabels();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                    AudioPathsBhv.ClickConfirm,
                    (int)AudioPrioComponent.Any,
                    null);
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(
                    AudioPathsBhv.HeroPathSelect,
                    (int)AudioPrioComponent.Any,
                    null);
            }
        }
    }
}
