/*
 * Library element that maps one ActorDataSkill id to another, with both ids filled from the CSV
 * text without a key callback. Init must run after the ActorDataSkill library is loaded, because
 * it resolves both ids into skill objects. Validate reads those resolved objects, so it has to run
 * after Init. Equals compares by library id alone.
 */
using System;
using Assets.Code.Actor;
using Assets.Code.Library;
using Assets.Code.Utils;
using UnityEngine;
#nullable enable

namespace Assets.Code.Skill
{
    public class SkillReplacementDefinition : SerializedLibraryElement<SkillReplacementDefinition>, IEquatable<SkillReplacementDefinition>
    {
        public readonly string m_FromActorDataSkillId;
        private ActorDataSkill? m_FromActorDataSkill;
        public readonly string m_ToActorDataSkillId;
        private ActorDataSkill? m_ToActorDataSkill;

        public ActorDataSkill? FromActorDataSkill { get { return m_FromActorDataSkill; } }
        public ActorDataSkill? ToActorDataSkill { get { return m_ToActorDataSkill; } }

        public SkillReplacementDefinition(string id, string csvText) : base(id)
        {
            CsvUtils.ParseText(csvText, id, this, true);
        }

        public void Init()
        {
            // Either result is null when the id is not in the library, and Validate reports that
            // case.
            m_FromActorDataSkill = Library<string, ActorDataSkill>.Instance.GetLibraryElement(m_FromActorDataSkillId);
            m_ToActorDataSkill = Library<string, ActorDataSkill>.Instance.GetLibraryElement(m_ToActorDataSkillId);
        }

        public override bool Validate()
        {
            bool isValid = true;

            // An empty or missing id is reported as missing. A non-empty id that did not resolve
            // in Init is reported as invalid.
            if (StringUtils.IsNullOrEmpty(m_FromActorDataSkillId))
                Debug.LogError("SkillReplacement: Missing m_FromActorDataSkillId");
            else if (m_FromActorDataSkill == null)
                Debug.LogError("SkillReplacement: Invalid m_FromActorDataSkillId " + m_FromActorDataSkillId);

			if (StringUtils.IsNullOrEmpty(m_ToActorDataSkillId))
			{
				Debug.LogError("SkillReplacement: Missing m_ToActorDataSkillId");
				return isValid;
			}
			else if (m_ToActorDataSkill == null)
				Debug.LogError("SkillReplacement: Invalid m_ToActorDataSkillId " + m_ToActorDataSkillId);

			return isValid;
        }

        /// <summary>
        /// Two definitions are equal when their library ids match, whatever their skill ids.
        /// </summary>
        public bool Equals(SkillReplacementDefinition skillReplacementDefinition)
        {
            return m_Id == skillReplacementDefinition.m_Id;
        }
    }
}
