/*
 * Describes one quirk read from CSV: its tags, rarity, generation conditions and linked data. Each
 * linked id falls back to the quirk id when unset. InitInternal attaches external buffs and
 * PostInit attaches act-out and effects data, all as children of one DataContainer, then marks
 * this quirk as their source. The lock, cure and remove helpers price a quirk by its first tag
 * found in the hero rules' cost tables.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.ActOut;
using Assets.Code.Buff;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Rules;
using Assets.Code.Skill;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Quirk {
    public class QuirkDefinition : ActorContainerDefinition<QuirkDefinition> {
        /// <summary>
        /// Each flag is true when Tags holds the matching tag; the checks are independent, so a
        /// quirk can be both positive and negative.
        /// </summary>
        private const string QUIRK_DISEASE_TAG = "disease";
        public bool IsDisease {
            get {
                return ListUtils.Contains(Tags, QUIRK_DISEASE_TAG);
            }
        }

        private const string QUIRK_POSITIVE_TAG = "positive";
        public bool IsPositive {
            get {
                return ListUtils.Contains(Tags, QUIRK_POSITIVE_TAG);
            }
        }

        private const string QUIRK_NEGATIVE_TAG = "negative";
        public bool IsNegative {
            get {
                return ListUtils.Contains(Tags, QUIRK_NEGATIVE_TAG);
            }
        }

        /// <summary>
        /// Compared with the rarity that QuirkContainer.GetQuirksBag requests.
        /// </summary>
        public readonly string m_Rarity;

        /// <summary>
        /// Collects the quirk's linked data; QuirkContainer adds it as a child of the actor's
        /// merged quirk data.
        /// </summary>
        private DataContainer m_DataContainer;
        public DataContainer DataContainer { 
            get {
                return m_DataContainer;
            } 
        }

        /// <summary>
        /// When null, the library is queried with m_Id, so a quirk links to same-named data by
        /// default.
        /// </summary>
        private readonly string m_ExternalBuffsId;
        private DataExternalBuffs m_DataExternalBuffs;
        public DataExternalBuffs DataExternalBuffs {
            get {
                return m_DataExternalBuffs;
            }
        }

        private readonly string m_ActorDataEffectsId;
        private ActorDataEffects m_ActorDataEffects;
        public ActorDataEffects ActorDataEffects {
            get {
                return m_ActorDataEffects;
            }
        }

        public readonly string m_ActOutId;
        private ActorDataActOut m_ActorDataActOut;
        public ActorDataActOut ActorDataActOut {
            get {
                return m_ActorDataActOut;
            }
        }

        // Descriptions
        public readonly bool m_ShowDescriptionFlavor;
        public readonly bool m_ShowDescriptionExplicit;

        // Generation Conditions
        private List<ConditionDefinition> m_GenerationAnyConditions;
        /// <summary>
        /// GetQuirksBag passes these to IsAnyConditionsMet, and GenerationAllConditions to
        /// IsAllConditionsMet.
        /// </summary>
        public IReadOnlyList<ConditionDefinition> GenerationAnyConditions {
            get {
                return m_GenerationAnyConditions;
            }
        }

        private List<ConditionDefinition> m_GenerationAllConditions;
        public IReadOnlyList<ConditionDefinition> GenerationAllConditions {
            get {
                return m_GenerationAllConditions;
            }
        }

        /// <summary>
        /// The condition lists must exist before parsing because the callback appends to them.
        /// </summary>
        public QuirkDefinition(string id, string csvText) : base(id) {
            m_GenerationAnyConditions = new List<ConditionDefinition>();
            m_GenerationAllConditions = new List<ConditionDefinition>();

            m_DataContainer = new DataContainer();
            CsvUtils.ParseText(csvText, id, this, true, (string key, string[] cells) => {
                bool returnIsValid = false;
                switch (key) {
                    case "generation_any_conditions": {
                        returnIsValid = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_GenerationAnyConditions);
                        break;
                    }
                    case "generation_all_conditions": {
                        returnIsValid = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_GenerationAllConditions);
                        break;
                    }
                }
                return returnIsValid;
            });
        }

        /// <summary>
        /// Custom keys are handled by the constructor's callback, so this hook accepts none.
        /// </summary>
        protected override bool CsvParseLineInternal(string key, string[] cells) {
            return false;
        }

        /// <summary>
        /// A missing entry is not fatal here; ValidateInternal reports it only when an explicit id
        /// was given.
        /// </summary>
        protected override void InitInternal() {
            m_DataExternalBuffs = LibraryDataExternalBuffs.LibraryDataExternalBuffsInstance.GetLibraryElement(m_ExternalBuffsId ?? m_Id);

            if (m_DataExternalBuffs != null) {
                m_DataContainer.AddChild(m_DataExternalBuffs);
            }
        }

        /// <summary>
        /// A failure is logged only when an explicit id resolves to nothing and
        /// DEBUG_SKIP_VALIDATION is off; a fallback to m_Id that finds nothing stays silent.
        /// </summary>
        public void PostInit() {
            m_ActorDataActOut = LibraryActorDataActOut.Instance.GetLibraryElement(m_ActOutId ?? m_Id);

            if (m_ActorDataActOut != null) {
                m_DataContainer.AddChild(m_ActorDataActOut);
            }

            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION)) {
                if (m_ActOutId != null && m_ActorDataActOut == null) {
                    ValidationCheckUtils.LogValidationFail($"{nameof(Quirk)}:{m_Id} has invalid {nameof(m_ActorDataActOut)} {m_ActOutId}");
                }
            }

            m_ActorDataEffects = LibraryActorDataEffects.Instance.GetLibraryElement(m_ActorDataEffectsId ?? m_Id);

            if (m_ActorDataEffects != null) {
                m_DataContainer.AddChild(m_ActorDataEffects);
            }

            if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION)) {
                if (m_ActorDataEffectsId != null && m_ActorDataEffects == null) {
                    ValidationCheckUtils.LogValidationFail($"{nameof(Quirk)}:{m_Id} has invalid m_ActorDataEffectId {m_ActorDataEffectsId}");
                }
            }

            // Runs last so the source covers the children attached above, plus external buffs if
            // InitInternal already ran.
            m_DataContainer.SetSourceOfChildren(Source.SourceType.QUIRK, m_Id);
        }

        protected override bool ValidateInternal() {
            bool returnIsValid = true;
            if (m_ExternalBuffsId != null && m_DataExternalBuffs == null) {
                Debug.LogErrorFormat($"{nameof(Quirk)}:{m_Id} has invalid {nameof(m_ExternalBuffsId)} {m_ExternalBuffsId}");
                returnIsValid = false;
            }

            return returnIsValid;
        }

        protected override string GetValidateType() {
            return nameof(Quirk);
        }

        protected override SkillAttributeType GetAddSkillAttributeType() {
            return SkillAttributeType.QUIRK_ADD;
        }

        /// <summary>
        /// Each Is/Get pair shares one lookup: IsX is true when some tag has a cost, and GetX
        /// returns the cost of the first such tag in Tags order. With tags negative and disease
        /// both priced, negative's cost wins.
        /// </summary>
        public bool IsLockable() {
            foreach (string tag in Tags) {
                if (RulesManager.GetRules<HeroRules>().m_LockQuirkByTagCosts.ContainsKey(tag)) {
                    return true;
                }
            }
            return false;
        }

        public int GetLockCost() {
            foreach (string tag in Tags) {
                if (RulesManager.GetRules<HeroRules>().m_LockQuirkByTagCosts.ContainsKey(tag)) {
                    return RulesManager.GetRules<HeroRules>().m_LockQuirkByTagCosts[tag];
                }
            }

            // Reached only when no tag is priced; calling IsLockable first avoids this log and the
            // 0 result.
            Debug.LogError("Could not find Lock cost for " + m_Id);
            return 0;
        }

        public bool IsCurable() {
            foreach (string tag in Tags) {
                if (RulesManager.GetRules<HeroRules>().m_CureQuirkByTagCosts.ContainsKey(tag)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same first-tag rule as GetLockCost, using the cure table.
        /// </summary>
        public int GetCureCost() {
            foreach (string tag in Tags) {
                if (RulesManager.GetRules<HeroRules>().m_CureQuirkByTagCosts.ContainsKey(tag)) {
                    return RulesManager.GetRules<HeroRules>().m_CureQuirkByTagCosts[tag];
                }
            }

            Debug.LogError("Could not find Cure cost for " + m_Id);
            return 0;
        }

        public bool IsRemovable() {
            foreach (string tag in Tags) {
                if (RulesManager.GetRules<HeroRules>().m_RemoveQuirkByTagCosts.ContainsKey(tag)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule for removal: it logs and returns 0 when no tag is priced.
        /// </summary>
        public int GetRemoveCost() {
            foreach (string tag in Tags) {
                if (RulesManager.GetRules<HeroRules>().m_RemoveQuirkByTagCosts.ContainsKey(tag)) {
                    return RulesManager.GetRules<HeroRules>().m_RemoveQuirkByTagCosts[tag];
                }
            }

            Debug.LogError("Could not find Remove cost for " + m_Id);
            return 0;
        }
    }
}
