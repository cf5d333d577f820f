/*
 * Describes one affinity relationship loaded from CSV text: its tags, a chance, skill modifiers
 * read from skill_modifiers rows, and ids of act-out, external buff and effect data held in other
 * libraries. The constructor parses the text. Init then resolves each referenced element, using
 * the relationship's own id whenever the referenced id is null, and stamps each element it finds
 * with a RELATIONSHIP source carrying that id. Validate checks what Init resolved, so Init has to
 * run first. The three data accessors stay null until it does.
 */
using Assets.Code.ActOut;
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Affinity
{
    public class AffinityRelationshipDefinition : SerializedLibraryElement<AffinityRelationshipDefinition>
    {
        public readonly IReadOnlyList<string> m_Tags = new List<string>();
        public readonly float m_Chance;

        private List<SkillModifierDefinition> m_SkillModifiers = new List<SkillModifierDefinition>();

        public readonly string m_ActOutId;
        private ActorDataActOut m_ActorDataActOut;

        public readonly string m_ExternalBuffsId;
        private DataExternalBuffs m_ActorDataExternalBuffs;

        private readonly string m_ActorDataEffectsId;
        private ActorDataEffects m_ActorDataEffects;

        public AffinityRelationshipDefinition(string id, string csvText) : base(id)
        {
            // Only skill_modifiers rows are handled in this callback; for any other key it returns
            // false.
            CsvUtils.ParseText(csvText, id, this, true, (key, cells) =>
            {
                bool found = false;
                switch (key)
                {
                    case "skill_modifiers":
                        // Modifiers from these rows go into m_SkillModifiers, which SkillModifiers
                        // exposes read-only.
                        found = SkillModifierParse.ParseCellsIntoSkillModifiers(cells, GetType(), m_Id, m_SkillModifiers);
                        break;
                }
                return found;
            });
        }

        public void Init()
        {
            // A null m_ActOutId falls back to m_Id, so act-out data stored under the
            // relationship's own id is picked up without being named; if the lookup yields null,
            // the field stays null and no source is set. The two blocks below follow the same
            // pattern.
            m_ActorDataActOut = SingletonMonoBehaviour<Library<string, ActorDataActOut>>.Instance.GetLibraryElement(m_ActOutId ?? m_Id);
            if (m_ActorDataActOut != null)
            {
                m_ActorDataActOut.SetSource(SourceType.RELATIONSHIP, m_Id);
            }

            m_ActorDataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance.GetLibraryElement(m_ExternalBuffsId ?? m_Id);
            if (m_ActorDataExternalBuffs != null)
            {
                m_ActorDataExternalBuffs.SetSource(SourceType.RELATIONSHIP, m_Id);
            }

            m_ActorDataEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(m_ActorDataEffectsId ?? m_Id);
            if (m_ActorDataEffects != null)
            {
                m_ActorDataEffects.SetSource(SourceType.RELATIONSHIP, m_Id);
            }
        }

        /// <summary>
        /// Only ids that were set explicitly are checked, so a null id whose fallback lookup by
        /// m_Id found nothing is not an error. Each failure is logged, and all three checks run
        /// before the combined result is returned.
        /// </summary>
        public override bool Validate()
        {
            bool isValid = true;
            if (m_ActOutId != null && m_ActorDataActOut == null)
            {
                Debug.LogErrorFormat("AffinityRelationship: {0} has invalid m_ACtOutId {1}]", m_Id, m_ActOutId);
                isValid = false;
            }
            if (m_ExternalBuffsId != null && m_ActorDataExternalBuffs == null)
            {
                Debug.LogErrorFormat("AffinityRelationship: {0} has invalid External Buffs {1}]", m_Id, m_ExternalBuffsId);
                isValid = false;
            }
            if (m_ActorDataEffectsId != null && m_ActorDataEffects == null)
            {
                Debug.LogErrorFormat("AffinityRelationship: {0} has invalid Effects {1}]", m_Id, m_ActorDataEffectsId);
                isValid = false;
            }
            return isValid;
        }

        public IReadOnlyList<SkillModifierDefinition> SkillModifiers => m_SkillModifiers;
        public ActorDataActOut ActorDataActOut => m_ActorDataActOut;
        public DataExternalBuffs ActorDataExternalBuffs => m_ActorDataExternalBuffs;
        public ActorDataEffects ActorDataEffects => m_ActorDataEffects;
    }
}
