/*
 * Skill button on the upgrade screen that buys a skill unlock through a press-and-release flow. A
 * left pointer press, or Submit while this button is selected, asks the screen to start its press
 * handling if the skill is neither unlocked nor already selected and is affordable; releasing
 * tells the screen the press ended. UpgradeSkill performs the selection, marks the data context
 * and tooltip as unlocked, fires the upgrade event and plays the timeline and sound. Populate and
 * refresh keep the tooltip, data context flags and equipped overlay in step with the actor's
 * unlock state, and selection changes report the hovered skill to the screen.
 */
using Assets.Code.Audio;
using Assets.Code.Cost;
using Assets.Code.Data.Utils;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Skill.Events;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

namespace Assets.Code.UI
{
    public class UpgradeSkillButton : SkillButtonBhv , IPointerDownHandler , IPointerUpHandler
    {
        [SerializeField]
        private InnUpgradeSkillsBhv m_upgradeScreen = null;
        
        protected override void Awake()
        {
            base.Awake();
            base.m_SkillTooltipBhv = this.GetComponentIfEnabled<UpgradeSkillTooltipBhv>();
        }

        protected override void AddEventListenersInternal() {
            // Submit lets keyboard or gamepad input use the same press and release path as the
            // mouse; HandleSelectAction only starts a press when this button is the current
            // selection.
            InputSystemBhv.AddListener("Submit", HandleSelectAction);
            EventManager.AddListener<Events.EventPartyBrowsed>(HandleEventPartyBrowsed, false, -100);
        }
        protected override void RemoveEventListenersInternal() {
            InputSystemBhv.RemoveListener("Submit", HandleSelectAction);
            EventManager.RemoveListener<Events.EventPartyBrowsed>(HandleEventPartyBrowsed);
        }

        private void HandleEventPartyBrowsed(Events.EventPartyBrowsed eventPartyBrowsed)
        {
            // Rewinds the PlayableDirector that UpgradeSkill plays, so its effect is not left
            // applied when the party is browsed.
            gameObject.GetComponent<PlayableDirector>().ResetPlayableDirectorToBeginning();
        }

        public override void OnSelect(BaseEventData eventData)
        {

            base.OnSelect(eventData);
            // Reports this button as the hovered skill; OnDeselect passes null to clear it.
            m_upgradeScreen.OnUpgradeSkillHovered(this);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            m_upgradeScreen.OnUpgradeSkillHovered(null);
        }
        
        public override bool IsValid
        {
            get
            {
                // False when no unlock definition exists for m_SkillId; otherwise both the cost
                // check and the screen's CanAffordSkill must pass.
                bool isValid = false;
                UnlockDefinition unlockDef 
                    = SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(m_SkillId);
                
                if (unlockDef != null)
                {
                    isValid = CostCalculation.CanAffordCost(unlockDef.CostDefinition) && m_upgradeScreen.CanAffordSkill;
                }

                return isValid;
            }
        }

        private bool IsSkillUnlocked()
        {
            if (ActorInstance != null)
            {
                // A skill counts as unlocked if the actor owns it or it is pending selection on
                // the upgrade screen; with no actor the result is false.
                return (ActorInstance.UnlockContainer.GetIsUnlocked(m_SkillId)||m_upgradeScreen.IsSkillSelected(ActorInstance, m_SkillId));
            }

            return false;
        }

        protected override void PopulateInternal()
        {
            base.PopulateInternal();
            RefreshSkill();
        }

        protected override void RefreshInternal()
        {
            base.RefreshInternal();
            RefreshSkill();
        }

        private void RefreshSkill()
        {
            if (!string.IsNullOrEmpty(m_SkillId))
            {
                UpgradeSkillTooltipBhv upgradeTooltip = GetComponent<UpgradeSkillTooltipBhv>();
                upgradeTooltip.enabled = true;
                upgradeTooltip.SetIsUnlocked(IsSkillUnlocked());
                // Populate is queued through AddPostStartCallback rather than called directly, and
                // uses the screen's active actor guid.
                upgradeTooltip.AddPostStartCallback(() => { upgradeTooltip.Populate(m_SkillId, m_upgradeScreen.ActiveActorGuid); });
                
                UnlockDataContextUtil.PopulateUnlockDataFromUnlockId(m_DataContextBhv, this.ActorInstance.UnlockContainer, m_SkillId);

                // When the actor has not unlocked this id, its last two characters are dropped
                // before the equipped check; for example, an id of length 10 is cut to its first 8
                // characters.
                string skillWithoutLevel = m_SkillId;
                if (!ActorInstance.UnlockContainer.GetIsUnlocked(m_SkillId))
                {
                    skillWithoutLevel = skillWithoutLevel.Remove(skillWithoutLevel.Length - 2);
                }
                bool isSkillEquipped = ListUtils.Contains(ActorInstance.GetEquippedCombatSkillIds(), skillWithoutLevel);
                // The overlay is visible only when that id appears among the actor's equipped
                // combat skill ids.
                SetIsOverlayVisible(isSkillEquipped);
            }
            // Runs even when m_SkillId is empty, so the unlock flag is rewritten on every populate
            // and refresh.
            m_DataContextBhv.SetBoolValue("unlock_is_unlocked", (m_upgradeScreen.IsSkillSelected(ActorInstance, m_SkillId )|| IsSkillUnlocked()));
        }

        /// <summary>
        /// Clicks do nothing here; purchases go through the press and release handlers and
        /// UpgradeSkill.
        /// </summary>
        public override void OnClick(bool autohighlightTarget = false)
        {

        }

        public void UpgradeSkill()
        {
            // An already unlocked or already selected skill only plays the invalid sound; a
            // missing definition plays nothing.
            if (!ActorInstance.UnlockContainer.GetIsUnlocked(m_SkillId) && !m_upgradeScreen.IsSkillSelected(ActorInstance, m_SkillId))
            {

                UnlockDefinition unlockDef
                    = SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(m_SkillId);
                if (unlockDef != null)
                {
                    // Same affordability rule as IsValid.
                    if (CostCalculation.CanAffordCost(unlockDef.CostDefinition) && m_upgradeScreen.CanAffordSkill)
                    {
                        // The selected flag is cleared before selecting and the unlocked flag set
                        // afterwards, so the data context ends as unlocked but not selected.
                        m_DataContextBhv.SetBoolValue("unlock_is_selected",false);
                        m_upgradeScreen.SelectSkillToUnlock(ActorInstance, m_SkillId);

                        EventSkillUpgradeExecuted.Trigger(m_SkillId, this.ActorInstance.ActorGuid);
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnSkillUpgrade);

                        GetComponent<PlayableDirector>().Play();
                        m_DataContextBhv.SetBoolValue("unlock_is_unlocked", true);


                        UpgradeSkillTooltipBhv upgradeTooltip = GetComponent<UpgradeSkillTooltipBhv>();
                        upgradeTooltip.SetIsUnlocked(true);
                        // The tooltip is repopulated so it reflects the new unlocked state.
                        upgradeTooltip.AddPostStartCallback(() => { upgradeTooltip.Populate(m_SkillId, m_upgradeScreen.ActiveActorGuid); });
                    }
                    else
                    {
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnSkillUpgradeInvalid);
                    }
                }
            }
            else
            {
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnSkillUpgradeInvalid);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only the left button starts a press; OnPointerUp applies the same filter to
            // releases.
            if(eventData.button == PointerEventData.InputButton.Left)
            {
                ApplySkillButtonDown();
            }
        }

        private void HandleSelectAction(string actionName, InputActionDelegateValues values)
        {
            // m_started begins a press only for the current EventSystem selection, while
            // m_canceled releases unconditionally, matching the pointer-up path.
            if(values.m_started)
            {
                if(EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    ApplySkillButtonDown();
                }
            }
            else if(values.m_canceled)
            {
                ApplySkillButtonReleased();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ApplySkillButtonReleased();
            }
        }

        private void ApplySkillButtonDown()
        {
            if (!ActorInstance.UnlockContainer.GetIsUnlocked(m_SkillId) && !m_upgradeScreen.IsSkillSelected(ActorInstance, m_SkillId))
            {
                UnlockDefinition unlockDef
                    = SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(m_SkillId);
                if (unlockDef != null && CostCalculation.CanAffordCost(unlockDef.CostDefinition) && m_upgradeScreen.CanAffordSkill)
                {
                    // Starts the screen's press handling and marks the button as held in the data
                    // context; ApplySkillButtonReleased undoes both.
                    m_upgradeScreen.OnUpgradeSkillPressed(true, this);
                    m_DataContextBhv.SetBoolValue("unlock_is_selected", true);
                    return;
                }
            }
            else
            {
                // Reached when the skill is already unlocked or selected; an unaffordable or
                // undefined skill instead falls through with no feedback.
                m_upgradeScreen.StopAndResetFillDirector();
                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnSkillUpgradeInvalid);
            }            
        }


        private void ApplySkillButtonReleased()
        {
            // Sent on every release, even after a rejected press, so the screen receives a false
            // whenever the button is let go.
            m_upgradeScreen.OnUpgradeSkillPressed(false, this);
            m_DataContextBhv.SetBoolValue("unlock_is_selected", false);
        }
    }
}
