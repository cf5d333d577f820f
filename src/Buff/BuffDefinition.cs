/*
 * Defines one buff from CSV text and links it by id to its stats, run stats, condition and
 * effects, which are looked up in shared libraries. Setup happens in three steps: the constructor
 * parses the CSV, InitInternal registers the unlock and resolves stats and condition, and
 * PostLibraryLoadInit resolves effects and checks that the buff is not empty. Each library lookup
 * falls back to the buff's own id when no separate id is set. BuffContainer reads the resolved
 * data, the unlock state and the condition's number type when it activates a buff. Tags decide
 * whether the buff may appear as combat UI or pop text.
 */
using System;

using Assets.Code.Condition;
using Assets.Code.Library;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.Actor;
using Assets.Code.Run;
using Assets.Code.Token;
using Assets.Code.UI;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Profile;
using UnityEngine;

namespace Assets.Code.Buff
{
    public class BuffDefinition : ActorContainerDefinition<BuffDefinition>, IUnlockable
    {
        public readonly string m_UnlockId;
        private UnlockDefinition m_UnlockDefinition;

        private ActorDataStats m_ActorDataStats;
        private RunDataStats m_RunDataStats;

        /// <summary>
        /// When null, the condition is looked up under the buff's own id instead.
        /// </summary>
        private readonly string m_ConditionId;
        private ConditionDefinition m_ConditionDefinition;
        /// <summary>
        /// Read by BuffContainer: a buff instance that fails its condition is marked for removal
        /// only when this is true.
        /// </summary>
        public readonly bool m_RemoveIfConditionNotMet;

        private readonly string m_ActorDataEffectId;
        private ActorDataEffects m_ActorDataEffects;
        public readonly bool m_IsVisible= true;
        public readonly bool m_showPopText= true;

        /// <summary>
        /// Parses the CSV text with this definition as the target, under the buff's id.
        /// </summary>
        public BuffDefinition(string id, string csvText) : base(id)
        {
            CsvUtils.ParseText(csvText, m_Id, this, true, CsvParseLine);
        }

        protected override bool CsvParseLineInternal(string key, string[] cells)
        {
            return false;
        }

        /// <summary>
        /// Resolves stats, run stats and condition. A missing library entry leaves the field null.
        /// </summary>
        protected override void InitInternal()
        {
            LibraryUnlock.LibraryUnlockInstance.TrySetUnlockable(this);

            m_ActorDataStats = SingletonMonoBehaviour<Library<string, ActorDataStats>>.Instance.GetLibraryElement(m_Id);
            m_RunDataStats = SingletonMonoBehaviour<Library<string, RunDataStats>>.Instance.GetLibraryElement(m_Id);

            m_ConditionDefinition = SingletonMonoBehaviour<Library<string, ConditionDefinition>>.Instance.GetLibraryElement((m_ConditionId != null) ? m_ConditionId : m_Id);
        }

        protected override string GetValidateType()
        {
            return "Buff";
        }

        /// <summary>
        /// A condition id that resolves to nothing makes the result false. A condition type not
        /// valid for buffs only logs an error; the returned result depends on the first check
        /// alone.
        /// </summary>
        protected override bool ValidateInternal()
        {
            bool isValid = true;

            if((m_ConditionId != null) && (m_ConditionDefinition == null))
            {
                Debug.LogErrorFormat("Buff:{0} has invalid m_ConditionId {1}", m_Id, m_ConditionId);
                isValid = false;
            }

            if ((m_ConditionDefinition != null) && (m_ConditionDefinition.ConditionType.m_IsValidForBuff==false))
            {
                Debug.LogErrorFormat("Buff:{0} has invalid Condition {1} with condition type {2} that is not valid for buffs", m_Id, m_ConditionDefinition.Id, m_ConditionDefinition.ConditionType.GetName());
            }

            return isValid;
        }

        protected override SkillAttributeType GetAddSkillAttributeType()
        {
            return SkillAttributeType.BUFF_ADD;
        }

        /// <summary>
        /// Resolves effects and stamps them with the BUFF source and this id. It then logs a
        /// validation failure if the buff has no effects, stats, run stats or token ignores, unless
        /// the debug flag skips validation.
        /// </summary>
        public void PostLibraryLoadInit()
        {
            m_ActorDataEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement((m_ActorDataEffectId != null) ? m_ActorDataEffectId : m_Id);
            if (m_ActorDataEffects != null)
            {
                m_ActorDataEffects.SetSource(SourceType.BUFF, m_Id);
            }

            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
            {
                if ((m_ActorDataEffects == null) && (ActorDataStats == null) && (RunDataStats == null) && (ListUtils.IsEmpty(TokenIgnores)))
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Buff:{0} is empty", m_Id));
                }
            }
        }

        /// <summary>
        /// Falls back to the buff id when no explicit unlock id is set.
        /// </summary>
        public string GetUnlockId()
        {
            string unlockId = m_UnlockId;
            if (unlockId == null) unlockId = m_Id;

            return unlockId;
        }

        public bool GetHasUnlock()
        {
            return m_UnlockDefinition != null;
        }

        /// <summary>
        /// A buff with no unlock definition always counts as unlocked; otherwise the current
        /// profile decides.
        /// </summary>
        public bool GetIsUnlocked()
        {
            bool isUnlocked = true;

            if (m_UnlockDefinition != null)
            {
                isUnlocked = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetIsUnlocked(m_UnlockDefinition.m_Id);
            }

            return isUnlocked;
        }

        public void SetUnlock(UnlockDefinition unlockDefinition)
        {
            m_UnlockDefinition = unlockDefinition;
        }

        public string GetContentDescription()
        {
            return BuffDescription.GetDescription(this, true);
        }

        /// <summary>
        /// Fails only when an explicit unlock id was given but no unlock definition was ever set.
        /// </summary>
        public bool ValidateUnlock()
        {
            bool isValid = true;

            if ((m_UnlockId != null) && (m_UnlockDefinition == null))
            {
                Debug.LogErrorFormat("Skill: [{0}] has invalid m_UnlockId [{1}]", m_Id, m_UnlockId);
                isValid = false;
            }

            return isValid;
        }

        public ActorDataStats ActorDataStats
        {
            get { return m_ActorDataStats; }
        }
        public RunDataStats RunDataStats
        {
            get { return m_RunDataStats; }
        }
        public ConditionDefinition ConditionDefinition
        {
            get { return m_ConditionDefinition; }
        }
        public ActorDataEffects ActorDataEffects
        {
            get { return m_ActorDataEffects; }
        }
        /// <summary>
        /// True when the tags contain "buff" or "debuff".
        /// </summary>
        public bool IsEligibleToShowAsCombatUi
        {
            get { return IsEligibleToShowAsBuffCombatUi || IsEligibleToShowAsDebuffCombatUi; }
        }
        public bool IsEligibleToShowAsBuffCombatUi
        {
            get { return ListUtils.Contains(m_Tags, "buff"); }
        }
        public bool IsEligibleToShowAsDebuffCombatUi
        {
            get { return ListUtils.Contains(m_Tags, "debuff"); }
        }
        public bool IsEligibleToShowAsPopText
        {
            get { return IsEligibleToShowAsBuffPopText || IsEligibleToShowAsDebuffPopText; }
        }
        /// <summary>
        /// Pop text also accepts the dedicated "buff_pop_text" tag, so a buff can pop text without
        /// showing as combat UI.
        /// </summary>
        public bool IsEligibleToShowAsBuffPopText
        {
            get { return ListUtils.Contains(m_Tags, "buff") || ListUtils.Contains(m_Tags, "buff_pop_text"); }
        }
        public bool IsEligibleToShowAsDebuffPopText
        {
            get { return ListUtils.Contains(m_Tags, "debuff") || ListUtils.Contains(m_Tags, "debuff_pop_text"); }
        }
        /// <summary>
        /// False when there is no condition. ActivateBuff uses this value to cap the stat additions
        /// at one.
        /// </summary>
        public bool ConditionApplyMultiple
        {
            get
            {
                bool conditionApplyMultiple = false;
                if (m_ConditionDefinition != null)
                {
                    conditionApplyMultiple = (m_ConditionDefinition.ConditionNumberType == ConditionNumberType.MULTIPLE);
                }
                return conditionApplyMultiple;
            }
        }
    }
}
