/*
 * Records one skill's targeting result: its id, whether it is forced, the actor GUIDs it can
 * target, the stealthed ones, and a validity reason that can be replaced after construction.
 * IsValid combines that reason's flag with a non-empty target list. SkillTargetValidityType is a
 * fixed set of named reasons, each marked valid or invalid.
 */
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Actor.ActorController
{
    public class SkillTargetEntry
    {
        public readonly string m_SkillId;
        public readonly bool m_IsForcedSkill;
        /// <summary>
        /// The lists are stored as passed in; IsValid reads Count on the valid list, so it must not
        /// be null.
        /// </summary>
        public readonly IReadOnlyList<uint> m_ValidTargetActorGuids;
        public readonly IReadOnlyList<uint> m_StealthedTargetActorGuids;

        /// <summary>
        /// The only field that changes after construction, through SetValidityType.
        /// </summary>
        SkillTargetValidityType m_ValidityType;

        public SkillTargetEntry(string skillId, bool isForcedSkill, SkillTargetValidityType validityType, IReadOnlyList<uint> validTargetActorGuids, IReadOnlyList<uint> stealthedTargetActorguids)
        {
            m_SkillId = skillId;
            m_IsForcedSkill = isForcedSkill;
            m_ValidityType = validityType;
            m_ValidTargetActorGuids = validTargetActorGuids;
            m_StealthedTargetActorGuids = stealthedTargetActorguids;
        }

        public void SetValidityType(SkillTargetValidityType validityType)
        {
            m_ValidityType = validityType;
        }

        /// <summary>
        /// Needs both a valid reason and at least one target: VALID_TARGET with an empty list is
        /// still invalid.
        /// </summary>
        public bool IsValid { get { return m_ValidityType.m_IsValid && m_ValidTargetActorGuids.Count > 0; } }
        public SkillTargetValidityType ValidityType { get { return m_ValidityType; } }
    }

    public class SkillTargetValidityType : CustomEnum<SkillTargetValidityType>
    {
        public readonly bool m_IsValid;

        public static int COUNT { get { return CustomEnum<SkillTargetValidityType>.GetInstanceCount(); } }

        /// <summary>
        /// Private, so the static fields below are the only instances; the name is passed to the
        /// CustomEnum base.
        /// </summary>
        private SkillTargetValidityType(string name, bool isValid) : base(name)
        {
            m_IsValid = isValid;
        }

        /// <summary>
        /// The five VALID_ reasons set m_IsValid true and the nine INVALID_ reasons set it false.
        /// </summary>
        [Utils.Attributes.StaticInitializer]
        public static readonly SkillTargetValidityType VALID = new SkillTargetValidityType("valid", true);
        public static readonly SkillTargetValidityType VALID_FORCED = new SkillTargetValidityType("valid_forced", true);
        public static readonly SkillTargetValidityType VALID_EDITOR_PREFS = new SkillTargetValidityType("valid_editor_prefs", true);
        public static readonly SkillTargetValidityType VALID_TOKEN = new SkillTargetValidityType("valid_token", true);
        public static readonly SkillTargetValidityType VALID_TARGET = new SkillTargetValidityType("valid_target", true);

        /// <summary>
        /// Any of these makes IsValid false whatever the target list holds.
        /// </summary>
        public static readonly SkillTargetValidityType INVALID_TARGET = new SkillTargetValidityType("invalid_target", false);
        public static readonly SkillTargetValidityType INVALID_LAUNCH = new SkillTargetValidityType("invalid_launch", false);
        public static readonly SkillTargetValidityType INVALID_SKILL_BLOCK = new SkillTargetValidityType("invalid_skill_block", false);
        public static readonly SkillTargetValidityType INVALID_COOLDOWN = new SkillTargetValidityType("invalid_cooldown", false);
        public static readonly SkillTargetValidityType INVALID_LIMIT = new SkillTargetValidityType("invalid_limit", false);
        public static readonly SkillTargetValidityType INVALID_COST = new SkillTargetValidityType("invalid_cost", false);
        public static readonly SkillTargetValidityType INVALID_FORCED = new SkillTargetValidityType("invalid_forced", false);
        public static readonly SkillTargetValidityType INVALID_PASS = new SkillTargetValidityType("invalid_pass", false);
        public static readonly SkillTargetValidityType INVALID_CONDITION = new SkillTargetValidityType("invalid_condition", false);
    }
}
