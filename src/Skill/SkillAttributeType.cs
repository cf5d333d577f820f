/*
 * Closed set of skill attribute kinds as CustomEnum instances, each carrying five flags fixed at
 * declaration. The constructor is private, so the static fields below are the only instances.
 * Their name strings are the text that SkillBlockDefinition passes to CustomEnum.Cast when reading
 * CSV rows. The instances serve as keys of the per-type tag maps queried by
 * ISkillAttributeContainerExtensions.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Skill
{
    public class SkillAttributeType : CustomEnum<SkillAttributeType>
    {
        /// <summary>
        /// True for only two types, HEALTH_DAMAGE and MOVE.
        /// </summary>
        public readonly bool m_IsValidForSkill;
        /// <summary>
        /// True for only three types: TOKEN_ADD, DOT_ADD and BUFF_ADD.
        /// </summary>
        public readonly bool m_IsValidForLockTeamPosition;
        /// <summary>
        /// True for eight types: MOVE, KILL, TOKEN_REMOVE, TOKEN_STEAL, TOKEN_COPY, TOKEN_INVERT,
        /// DOT_STEAL and DOT_COPY.
        /// </summary>
        public readonly bool m_CanApplyOnKill;
        /// <summary>
        /// False for every declared type.
        /// </summary>
        public readonly bool m_CanAllFriendlyEffectsCrit;
        /// <summary>
        /// True for five types: MOVE, TOKEN_ADD, DOT_ADD, BUFF_ADD and QUIRK_ADD.
        /// </summary>
        public readonly bool m_CanAllNonFriendlyEffectsCrit;

        /// <summary>
        /// Delegates to the base class's instance count; 25 instances are declared in this class.
        /// </summary>
        public static int COUNT
        {
            get { return GetInstanceCount();}
        }

        //////////
        private SkillAttributeType(string name, bool isValidForSkill, bool isValidForLockTeamPosition, bool canApplyOnKill, bool canAllFriendlyEffectsCrit, bool canAllNonFriendlyEffectsCrit) : base(name)
        {
            m_IsValidForSkill = isValidForSkill;
            m_IsValidForLockTeamPosition = isValidForLockTeamPosition;
            m_CanApplyOnKill = canApplyOnKill;
            m_CanAllFriendlyEffectsCrit = canAllFriendlyEffectsCrit;
            m_CanAllNonFriendlyEffectsCrit = canAllNonFriendlyEffectsCrit;
        }

        [StaticInitializer]
        public static readonly SkillAttributeType HEALTH_DAMAGE     = new SkillAttributeType(name: "health_damage",         isValidForSkill: true,      isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        /// <summary>
        /// HEALTH_HEAL and both stress types set no flag at all, so they pass none of the five flag
        /// checks.
        /// </summary>
        public static readonly SkillAttributeType HEALTH_HEAL       = new SkillAttributeType(name: "health_heal",           isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType STRESS_DAMAGE     = new SkillAttributeType(name: "stress_damage",         isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType STRESS_HEAL       = new SkillAttributeType(name: "stress_heal",           isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        /// <summary>
        /// MOVE sets three flags, more than any other type: valid for skill, can apply on kill, and
        /// can make all non-friendly effects crit.
        /// </summary>
        public static readonly SkillAttributeType MOVE              = new SkillAttributeType(name: "move",                  isValidForSkill: true,      isValidForLockTeamPosition: false,  canApplyOnKill: true,   canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: true);

        /// <summary>
        /// TOKEN_ADD shares its flag set with DOT_ADD and BUFF_ADD: valid for lock team position
        /// and non-friendly crit, and nothing else.
        /// </summary>
        public static readonly SkillAttributeType TOKEN_ADD         = new SkillAttributeType(name: "token_add",             isValidForSkill: false,     isValidForLockTeamPosition: true,   canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: true);
        /// <summary>
        /// Removing, stealing, copying and inverting tokens can all apply on kill, while
        /// TOKEN_CONVERT sets no flag.
        /// </summary>
        public static readonly SkillAttributeType TOKEN_REMOVE      = new SkillAttributeType(name: "token_remove",          isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: true,   canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType TOKEN_CONVERT     = new SkillAttributeType(name: "token_convert",         isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType TOKEN_STEAL       = new SkillAttributeType(name: "token_steal",           isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: true,   canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType TOKEN_COPY        = new SkillAttributeType(name: "token_copy",            isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: true,   canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType TOKEN_INVERT      = new SkillAttributeType(name: "token_invert",          isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: true,   canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);

        /// <summary>
        /// Dot types mirror the token pattern. Add is lock-valid and non-friendly crit, steal and
        /// copy can apply on kill, and remove sets nothing.
        /// </summary>
        public static readonly SkillAttributeType DOT_ADD           = new SkillAttributeType(name: "dot_add",               isValidForSkill: false,     isValidForLockTeamPosition: true,   canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: true);
        public static readonly SkillAttributeType DOT_REMOVE        = new SkillAttributeType(name: "dot_remove",            isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType DOT_STEAL         = new SkillAttributeType(name: "dot_steal",             isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: true,   canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType DOT_COPY          = new SkillAttributeType(name: "dot_copy",              isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: true,   canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);

        /// <summary>
        /// BUFF_REMOVE sets no flag, unlike BUFF_ADD.
        /// </summary>
        public static readonly SkillAttributeType BUFF_ADD          = new SkillAttributeType(name: "buff_add",              isValidForSkill: false,     isValidForLockTeamPosition: true,   canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: true);
        public static readonly SkillAttributeType BUFF_REMOVE       = new SkillAttributeType(name: "buff_remove",           isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);

        /// <summary>
        /// QUIRK_ADD can make non-friendly effects crit, but unlike the other add types it is not
        /// valid for lock team position.
        /// </summary>
        public static readonly SkillAttributeType QUIRK_ADD         = new SkillAttributeType(name: "quirk_add",             isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: true);
        public static readonly SkillAttributeType QUIRK_REMOVE      = new SkillAttributeType(name: "quirk_remove",          isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);

        /// <summary>
        /// Both affinity types set no flag.
        /// </summary>
        public static readonly SkillAttributeType AFFINITY_POSITIVE = new SkillAttributeType(name: "affinity_positive",     isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType AFFINITY_NEGATIVE = new SkillAttributeType(name: "affinity_negative",     isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);

        /// <summary>
        /// BARK, CAPTURE and RELEASE set no flag. They are separate instances from the SourceType
        /// fields that share their names.
        /// </summary>
        public static readonly SkillAttributeType BARK              = new SkillAttributeType(name: "bark",                  isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType CAPTURE           = new SkillAttributeType(name: "capture",               isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        public static readonly SkillAttributeType RELEASE           = new SkillAttributeType(name: "release",               isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: false,  canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
        /// <summary>
        /// KILL's only flag is can apply on kill.
        /// </summary>
        public static readonly SkillAttributeType KILL              = new SkillAttributeType(name: "kill",                  isValidForSkill: false,     isValidForLockTeamPosition: false,  canApplyOnKill: true,   canAllFriendlyEffectsCrit: false,  canAllNonFriendlyEffectsCrit: false);
    }
}
