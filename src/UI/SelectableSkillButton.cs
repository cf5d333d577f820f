/*
 * Drives one combat skill button: it decides whether the skill can be used now, greys it out and
 * hides extras when it can't, and shows a cooldown fill and a remaining-uses label. Validity is
 * cached in m_IsValidSkill and recomputed on enable, when the actor controller publishes or clears
 * valid skills, and when combat presentation returns to idle; handlers redraw through Refresh.
 * Clicking a usable skill that isn't already selected raises EventSkillSelectionChanged, and each
 * button's handler then shows the overlay only on the matching skill. Input state and device
 * events toggle interactability for actor selection on controller and Switch.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Audio;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Combat.Queries;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Loading;
using Assets.Code.Platform;
using Assets.Code.Utils;
using Assets.Code.UI.Elements;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Code.UI.Widgets;
using Assets.Code.UI.Events;

namespace Assets.Code.UI
{
    public class SelectableSkillButton : SkillButtonBhv
    {
        #region Serialized Properties
        [SerializeField]
        private Material m_GreyscaleMaterial;
        [SerializeField]
        private Image m_SkillImage;
        [SerializeField]
        private Image m_bgImage;
        [SerializeField]
        private PlayableDirector m_playableDirector;
        [SerializeField]
        private GameObject m_relationshipModifiersObj;
        [SerializeField]
        private Image m_cooldownImage;

        [SerializeField]
        private CanvasGroup m_canvasGroup;

        #endregion
        #region Variables
        /// <summary>
        /// Cached result of CalculateIsValid, also forced to false by the clear-valid-skills event;
        /// IsValid and RefreshInternal read it.
        /// </summary>
        bool m_IsValidSkill;

        #endregion

        #region Event listeners
        protected override void AddEventListenersInternal()
        {
            // Every listener added here is removed in RemoveEventListenersInternal, so keep the
            // two lists matched when adding events.
            EventManager.AddListener<EventSkillSelectionChanged>(this.HandleEventSkillSelectionChanged, false, -1000);
            EventManager.AddListener<EventActorControllerCalculatedValidSkills>(this.HandleEventActorControllerCalculatedValidSkills, false, -100);
            EventManager.AddListener<EventActorControllerClearValidSkills>(this.HandleEventActorControllerClearValidSkills, false, -100);
            EventManager.AddListener<EventCombatPresentationStateChanged>(this.HandleEventCombatPresentationStateChanged, false, -100);
            EventManager.AddListener<EventCombatInputStateChanged>(this.HandleInputStateChanged, false, -100);
            EventManager.AddListener<EventActiveInputDeviceChanged>(this.HandleEventActiveInputDeviceChanged, false, -100);
        }

        protected override void RemoveEventListenersInternal()
        {
            EventManager.RemoveListener<EventSkillSelectionChanged>(this.HandleEventSkillSelectionChanged);
            EventManager.RemoveListener<EventActorControllerCalculatedValidSkills>(this.HandleEventActorControllerCalculatedValidSkills);
            EventManager.RemoveListener<EventActorControllerClearValidSkills>(this.HandleEventActorControllerClearValidSkills);
            EventManager.RemoveListener<EventCombatPresentationStateChanged>(this.HandleEventCombatPresentationStateChanged);
            EventManager.RemoveListener<EventCombatInputStateChanged>(this.HandleInputStateChanged);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(this.HandleEventActiveInputDeviceChanged);
        }

        #endregion

        public override bool IsValid => m_IsValidSkill;

        // dark color applied to invalid skill icons
        private Color32 m_darkenedColor = new Color32(92, 92, 92, 255);


        #region Populate

        /// <summary>
        /// Recomputes validity and reports whether it flipped, so event handlers can skip a redraw
        /// when nothing changed. A skill is usable only outside an enemy AI turn and only when
        /// QueryIsValidSkill accepts it. For example, a valid skill turns invalid when an enemy AI
        /// turn starts, and the method returns true.
        /// </summary>
        private bool CalculateIsValid()
        {
            bool prevState = m_IsValidSkill;
            bool isAnEnemyTurn = CommonCombatQueriesUtil.IsAnEnemyAITurn();

            QueryIsValidSkill queryIsValidSkill = QueryIsValidSkill.Trigger(this.m_ActorGuid, this.m_SkillId);

            m_IsValidSkill = !isAnEnemyTurn && queryIsValidSkill.IsValid;

            return (m_IsValidSkill != prevState);
        }

        /// <summary>
        /// Runs the base population and refreshes validity, then fills the remaining-uses label and
        /// puts the button back into an enabled, navigable state.
        /// </summary>
        protected override void PopulateInternal()
        {
            base.PopulateInternal();
            CalculateIsValid();

            // set to the default value
            m_DataContextBhv.SetStringValue("skill_use_limit", "");

            // get the skill data to check the skill limit total
            ActorDataSkill actorSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(this.m_SkillId);

            if(actorSkill != null)
            {
                // get the actor instance of this actor to see how many uses left they have
                var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(this.m_ActorGuid);

                // The definition's limit is the fallback when the actor instance can't be found;
                // otherwise the actor's remaining uses replace it. For example, a skill with a
                // limit of 2 whose actor reports 1 left shows 1, while 0 or less leaves the label
                // empty.
                int skillUsesLimit = actorSkill.m_Limit;
                if (actor != null)
                {
                    skillUsesLimit = actor.GetRemainingSkillLimitUses(actorSkill);
                }

                // only populate the string value if we have some remaining skill uses
                if (skillUsesLimit > 0)
                {
                    m_DataContextBhv.SetStringValue("skill_use_limit", skillUsesLimit.ToString());
                }
            }

            // we populate with enabled values then refresh to redraw colors etc based on interactable status
            SetNavigationMode(Navigation.Mode.Automatic);
            // Interactability is reset to true here even for invalid skills, because
            // RefreshInternal's colours and OnClick's invalid sound show validity; the input-state
            // handler may disable the button again.
            m_ButtonBhv.interactable = true;

            if (m_canvasGroup != null)
            {
                m_canvasGroup.interactable = true;
            }
        }

        protected override void RefreshInternal()
        {
            // Begin and EndSample must stay paired; nothing between them returns early.
            ProfilerUtils.BeginSample("RefreshInternal");
            base.RefreshInternal();

            // Valid skills draw with the default material and a white tint and show relationship
            // modifiers. Invalid ones switch the icon and background to the greyscale material,
            // darken the icon to 92 grey and hide the modifiers.
            if (IsValid)
            {
                if (m_relationshipModifiersObj != null)
                {
                    m_relationshipModifiersObj.SetActive(true);
                }
                m_SkillImage.material = null;
                m_SkillImage.color = Color.white;
                if(m_bgImage != null)
                {
                    m_bgImage.material = null;
                    m_bgImage.color = Color.white;
                }
            }
            else
            {
                if (m_relationshipModifiersObj != null)
                {
                    m_relationshipModifiersObj.SetActive(false);
                }
                m_SkillImage.material = m_GreyscaleMaterial;
                m_SkillImage.color = m_darkenedColor;
                if (m_bgImage != null)
                {
                    m_bgImage.material = m_GreyscaleMaterial;
                    m_bgImage.color = Color.grey;
                }
            }
                       

            if (m_cooldownImage != null)
            {
                // The cooldown overlay is hidden first and shown again only when the skill has a
                // cooldown and the actor still has time left on it.
                m_cooldownImage.gameObject.SetActive(false);
                // Without the skill library the cooldown overlay simply stays hidden.
                if (SingletonMonoBehaviour<Library<string, ActorDataSkill>>.HasInstance(false))
                {
                    ActorDataSkill actorSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(this.m_SkillId);
                    if (actorSkill != null)
                    {
                        if(actorSkill.m_Cooldown > 0)
                        {
                            ActorInstance actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(this.m_ActorGuid);
                            if(actor != null)
                            {
                                float remainingCooldown = actor.GetRemainingSkillCooldown(actorSkill);
                                if(remainingCooldown > 0f)
                                {
                                    float totalCooldown = actorSkill.m_Cooldown;
                                    // Fill is the fraction of cooldown left; for example, 1
                                    // remaining of a total of 3 gives about 0.33.
                                    float fillAmount = remainingCooldown / totalCooldown;

                                    m_cooldownImage.gameObject.SetActive(true);

                                    m_cooldownImage.fillAmount = fillAmount;
                                    m_DataContextBhv.SetStringValue("remaining_cooldown_label", remainingCooldown.ToString());


                                    // apply icon colors
                                    if (m_bgImage != null)
                                    {
                                        // Tints are reset to white so a skill on cooldown isn't
                                        // darkened, while an invalid one keeps the greyscale
                                        // material set above.
                                        m_bgImage.color = Color.white;
                                    }
                                    m_SkillImage.color = Color.white;
                                }
                            }
                        }
                    }
                }
            }

            ProfilerUtils.EndSample();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Validity and both overlays are reset before the redraw, so a re-enabled button shows
            // the current state instead of what it held when it was disabled.
            CalculateIsValid();
            SetIsOverlayVisible(false);
            SetIsOverlayHoveredVisible(false);
            this.Refresh();
        }

        /// <summary>
        /// Invalid skills only play the invalid sound. Valid ones are ignored while combat is
        /// presenting or when this skill is already the actor's selected one. Otherwise the
        /// timeline is rewound, the tray dehighlight is cleared, the selection event is raised, and
        /// the parent SkillSelectionBhv, if there is one, takes this button's index and plays the
        /// confirm sound.
        /// </summary>
        public override void OnClick(bool autohighlightTarget = false)
        {
            if (IsValid)
            {
                if (QueryIsCombatPresenting.Trigger().m_IsCombatPresenting)
                {
                    return;
                }

                // don't allow reselecting the same skill, then have the skill button antyicpate targets AFTER the game does it, not helpful in gamepad space
                if (Actor.LibraryActors.LibraryActorsInstance.GetReadOnlyLibraryElement(this.m_ActorGuid).SelectedSkillId != this.m_SkillId)
                {
                    if(m_playableDirector != null)
                    {
                        // RebuildGraph is called only on an existing valid graph; the reset to the
                        // beginning happens either way, so the Play in
                        // HandleEventSkillSelectionChanged starts the timeline from its start.
                        if(m_playableDirector.playableGraph.IsValid())
                        {
                            m_playableDirector.RebuildGraph();
                        }
                        PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_playableDirector, null);
                    }

                    // Remove the active dehighlight state
                    EventDehighlightActorTrayToken.Trigger();
                    
                    EventSkillSelectionChanged.Trigger(true, this.m_ActorGuid, this.m_SkillId, true, autohighlightTarget);
                    SkillSelectionBhv skillSelection = this.GetComponentInParent<SkillSelectionBhv>();
                    if (skillSelection != null)
                    {
                        skillSelection.SetActiveSkillIndex(this.SkillButtonIndex);
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm, 8, null);
                    }
                }
            }
            else
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid, 8, null);
            }
        }

        private void HandleInputStateChanged(EventCombatInputStateChanged evt)
        {
            // On Switch any input device counts; on other platforms only an active controller
            // does. With that and the ACTOR_SELECT state, the button and its canvas group become
            // non-interactable; every other combination re-enables them.
            bool isActorSelect = false;
            // disable on gamepad and switch
            if (PlatformMgr.Instance.Type == PlatformMgr.PlatformType.SWITCH)
            {
                isActorSelect = true;
            }
            else
            {
                // Only disable on controlller for non switch builds
                InputSystemBhv.InputDevice currentInputType = SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice;
                if (currentInputType == InputSystemBhv.InputDevice.CONTROLLER)
                {
                    isActorSelect = true;
                }
            }

            if (isActorSelect && evt.InputState == SkillSelectionBhv.InputState.ACTOR_SELECT)
            {
                m_ButtonBhv.interactable = false;

                if (m_canvasGroup != null)
                {
                    m_canvasGroup.interactable = false;
                }
            }
            else
            {
                m_ButtonBhv.interactable = true;

                if (m_canvasGroup != null)
                {
                    m_canvasGroup.interactable = true;
                }
            }
        }
        /// <summary>
        /// Only the change to mouse and keyboard re-enables the button; changing to a controller
        /// leaves it as it is until the next input-state event.
        /// </summary>
        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            // allow panel to receive inputs
            InputSystemBhv.InputDevice currentInputType = SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice;
            if (currentInputType == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD)
            {
                m_ButtonBhv.interactable = true;

                if (m_canvasGroup != null)
                {
                    m_canvasGroup.interactable = true;
                }
            }
        }

        private void HandleEventSkillSelectionChanged(EventSkillSelectionChanged evt)
        {
            // Events for other actors are ignored. For this actor, selection shows the overlay
            // only on the matching skill, hides that skill's hover overlay and plays its timeline.
            // Deselection hides the overlay on every skill button of the actor.
            if (evt.m_IsSelected)
            {
                // Changed theck for the selected skill
                if (this.m_ActorGuid == evt.m_ActorGuid)
                {
                    SetIsOverlayVisible(evt.m_SkillId == m_SkillId);
                    if (evt.m_SkillId == m_SkillId)
                    {
                        SetIsOverlayHoveredVisible(false);

                        // Want to play the enter animation on an external event
                        if (this.m_playableDirector != null)
                        {
                            m_playableDirector.Play();
                        }
                    }
                }
            }
            else
            {
                // deselected this actor's skill
                if (this.m_ActorGuid == evt.m_ActorGuid)
                {
                    SetIsOverlayVisible(false);
                }
            }
        }

        private void HandleEventActorControllerCalculatedValidSkills(EventActorControllerCalculatedValidSkills evt)
        {
            // repopulate the is valid skill values when we get updated skill valids
            if (CalculateIsValid())
            {
                Refresh();
            }
        }

        private void HandleEventActorControllerClearValidSkills(EventActorControllerClearValidSkills evt)
        {
            // The skill buttons aren't managed when a actor doesnt need to select a skill
            // so they dont have the valid values cleared via the skill selection bhv
            bool prev = m_IsValidSkill;
            m_IsValidSkill = false;
            // Redraws only when the skill was valid before the clear.
            if(prev != m_IsValidSkill)
            {
                Refresh();
            }
        }

        private void HandleEventCombatPresentationStateChanged(EventCombatPresentationStateChanged obj)
        {
            // On the return to idle, validity is recomputed and the button always redraws, even
            // when validity is unchanged.
            if (obj.m_ToState == CombatPresentationState.IDLE)
            {
                CalculateIsValid();
                Refresh();
            }
        }
        #endregion

        public override void OnSelect(BaseEventData eventData)
        {
            // Focus from navigation also moves the parent's active skill index before the base
            // selection handling runs.
            SkillSelectionBhv skillSelection = this.GetComponentInParent<SkillSelectionBhv>();
            if (skillSelection != null)
            {
                skillSelection.SetActiveSkillIndex(this.SkillButtonIndex);
            }

            base.OnSelect(eventData);
        }
    }
}
