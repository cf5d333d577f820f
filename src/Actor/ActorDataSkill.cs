/*
 * Holds one skill's definition read from CSV text and links it to entries in other libraries. The
 * parsing constructor fills the rank lists, buffs and token ignores, and converts ranks to 0-based
 * values. InitInternal then resolves stats, effects, affinity tick triggers, conditions and an
 * id-specific token ignore. PostInit reads those resolved references, so it has to run after
 * InitInternal; it derives the skill attribute tags and runs cross-checks. ValidateInternal checks
 * that the parsed settings fit together. At play time the query methods answer rank reachability,
 * damage and multi-hit questions, hiding, unlocking, and which ids to use for conditions, history
 * and cooldown.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.ActOut;
using Assets.Code.Buff;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Unlock;
using Assets.Code.UI;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Actor
{
    /// <summary>
    /// Also serves as an ISkillAttributeContainer, through GetSkillAttributeTagsPerType, and as an
    /// IUnlockable, through the unlock methods further down.
    /// </summary>
    public class ActorDataSkill : DataContainer, ISkillAttributeContainer, IUnlockable
    {
        /// <summary>
        /// These keys get custom handling in the parse callback because their values are shifted
        /// from the CSV numbering to 0-based indices after parsing.
        /// </summary>
        private const string CSV_KEY_LAUNCH_RANKS = "launch_ranks";
        private const string CSV_KEY_TARGET_RANKS = "target_ranks";
        private const string CSV_KEY_MULTI_HIT_GUARANTEED_RANKS = "multi_hit_guaranteed_ranks";

        /// <summary>
        /// Tag values that IsMoveSkill and IsPassSkill look for in m_Tags.
        /// </summary>
        public const string TAG_MOVE = "move";
        public const string TAG_PASS = "pass";

        public readonly SkillType m_Type = SkillType.TURN;
        public readonly string m_ConditionIdOverride;
        public readonly string m_SkillHistoryIdOverride;
        public readonly string m_SkillCooldownIdOverride;
        public readonly string m_ProfileUnlockId;
        private UnlockDefinition m_ProfileUnlockDefinition;
        public readonly bool m_IsFreeAction;
        /// <summary>
        /// Filled by SetSkillAttributes. Each key is an attribute the skill has, and its list
        /// starts as null for the attributes added here.
        /// </summary>
        private Dictionary<SkillAttributeType, List<string>> m_SkillAttributeTagsPerType;
        public readonly bool m_IsRiposteDamaging;
        public readonly bool m_IsRiposteNonDamaging;
        public readonly bool m_CanBeRiposted;
        public readonly bool m_IsActOut;
        public readonly List<ActOutType> m_ValidActOutTypes;
        /// <summary>
        /// The three rank lists below hold 0-based ranks once the constructor has applied its -1
        /// offset.
        /// </summary>
        private readonly List<int> m_LaunchRanks;
        private readonly List<int> m_TargetRanks;
        /// <summary>
        /// Offsets added to each rank the performer occupies. They are not absolute ranks (see
        /// GetTargetRelativeRanks).
        /// </summary>
        private readonly List<int> m_TargetRelativeRanks;
        public readonly bool m_AverageRankIgnored;
        public readonly bool m_IsFriendly;
        public readonly bool m_IsFriendlySelfTargetValid;
        /// <summary>
        /// Either read from data or forced on by the constructor when the skill has launch ranks
        /// but no target or relative ranks. Setting it also makes the skill friendly and allows it
        /// to target the performer.
        /// </summary>
        public readonly bool m_IsOnlySelfTargetValid;
        public readonly bool m_IsAutoSelectSelfTarget;
        public readonly bool m_IsAlwaysCooldownUpdating;
        public readonly bool m_IsAlwaysEquipped;
        public readonly bool m_IsAlwaysTargetable;
        public readonly bool m_IsAlwaysInput;
        public readonly bool m_IsForced;
        public readonly bool m_IsBlockPass;
        /// <summary>
        /// When true, GetIsHidden hides the skill for every invalid target validity. Otherwise only
        /// the types listed in m_HideInvalidSkillTargetValidityTypes hide it.
        /// </summary>
        private bool m_HideIfNotValid;
        private List<ActorController.SkillTargetValidityType> m_HideInvalidSkillTargetValidityTypes;
        public readonly bool m_IsMultiHit;
        /// <summary>
        /// ValidateInternal allows a positive value only on multi-hit skills, and there it must be
        /// below the number of target ranks.
        /// </summary>
        public readonly int m_MultiHitTargetLimit;
        /// <summary>
        /// 0-based like the other rank lists. Each entry must also appear in m_TargetRanks, and
        /// there must be fewer entries than m_MultiHitTargetLimit.
        /// </summary>
        private readonly List<int> m_MultiHitGuaranteedRanks;
        private readonly List<string> m_MultiHitAllTargetsConditionIds;
        private List<ConditionDefinition> m_MultiHitAllTargetsConditionDefinitions;
        public readonly bool m_IsMoveToTarget;
        public readonly IReadOnlyList<string> m_Tags;
        public readonly int m_Cooldown;
        public readonly int m_Limit;
        public readonly bool m_IsStallInvalidating;
        public readonly bool m_IsStressTriggerValid = true;
        public readonly bool m_IsAdditionalEffectsValid = true;
        public readonly DurationType m_CooldownDurationType = DurationType.SKILL_COOLDOWN;
        private readonly List<BuffDefinition> m_PerformerBuffs;
        private readonly List<BuffDefinition> m_TargetBuffs;
        private readonly List<TokenIgnoreDefinition> m_TokenIgnores;
        private readonly List<TokenIgnoreDefinition> m_MultiHitSharedTokenIgnores;
        private readonly List<string> m_DeathClassTagIgnores;
        public readonly RunValueType m_UseCostType;
        public readonly float m_UseCostValue;
        private readonly string m_ActorDataStatsId;
        private ActorDataStats m_ActorDataStats;
        private readonly string m_ActorDataEffectsId;
        private ActorDataEffects m_ActorDataEffects;
        private readonly List<string> m_AnyConditionIds;
        private List<ConditionDefinition> m_AnyConditionDefinitions;
        private readonly List<string> m_AllConditionIds;
        private List<ConditionDefinition> m_AllConditionDefinitions;
        private readonly string m_DataAffinityTickTriggersId;
        private DataAffinityTickTriggers m_DataAffinityTickTriggers;
        /// <summary>
        /// COUNT means unset. ValidateInternal requires the actor type and the value type to be
        /// either both set or both left at COUNT.
        /// </summary>
        public readonly AdditionalDamageActorType m_AdditionalDamageActorType = AdditionalDamageActorType.COUNT;
        public readonly AdditionalDamageValueType m_AdditionalDamageValueType = AdditionalDamageValueType.COUNT;
        public readonly string m_AdditionalDamageValueString;
        /// <summary>
        /// Any positive value makes GetIsDamaging return true, even when no additional damage types
        /// are set.
        /// </summary>
        public readonly float m_AdditionalDamageValueMultiplier;
        public readonly bool m_IgnoreUseHistory;
        public readonly bool m_IgnoreReceivedHistory;
        public readonly bool m_IgnoreDamageMultipliers;
        public readonly bool m_IsTokenViewVisible = true;
        private readonly List<string> m_MatchingSkillIds;
        private IReadOnlyDictionary<string, float> m_SkillModifierChanceModifiers;

        /// <summary>
        /// Static, so it is shared by every skill. It makes the "no logic for SkillAttributeType"
        /// error appear only once per run, not once for each skill.
        /// </summary>
        private static bool s_SkillAttributeIsErrorValid = true;

        /// <summary>
        /// Allocates the collections that parsing and InitInternal fill, so they start out empty
        /// instead of null.
        /// </summary>
        public ActorDataSkill() : base(SourceType.SKILL)
        {
            m_SkillAttributeTagsPerType = new Dictionary<SkillAttributeType, List<string>>();
            m_LaunchRanks = new List<int>();
            m_TargetRanks = new List<int>();
            m_TargetRelativeRanks = new List<int>();
            m_Tags = new List<string>();
            m_PerformerBuffs = new List<BuffDefinition>();
            m_TargetBuffs = new List<BuffDefinition>();
            m_TokenIgnores = new List<TokenIgnoreDefinition>();
            m_MultiHitSharedTokenIgnores = new List<TokenIgnoreDefinition>();
            m_DeathClassTagIgnores = new List<string>();
            m_AnyConditionIds = new List<string>();
            m_AnyConditionDefinitions = new List<ConditionDefinition>();
            m_AllConditionIds = new List<string>();
            m_AllConditionDefinitions = new List<ConditionDefinition>();

            m_MultiHitAllTargetsConditionIds = new List<string>();
            m_MultiHitGuaranteedRanks = new List<int>();
            m_MultiHitAllTargetsConditionDefinitions = new List<ConditionDefinition>();

            m_ValidActOutTypes = new List<ActOutType>();
            m_SkillModifierChanceModifiers = new Dictionary<string, float>();

            m_HideInvalidSkillTargetValidityTypes = new List<ActorController.SkillTargetValidityType>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the lists exist before CsvUtils.ParseText
        /// calls back into them.
        /// </summary>
        public ActorDataSkill(string parseId, string csvText) : this()
        {
            CsvUtils.ParseText(csvText, parseId, this,
                true,
                (string key, string[] cells) =>
                {
                    // The callback returns false for any key it does not handle, and also when a
                    // handled list fails to parse.
                    bool wasParseSuccess = false;

                    switch(key)
                    {
                        case CSV_KEY_LAUNCH_RANKS:
                            wasParseSuccess = CsvUtils.ParseTextIntoList<int>(cells,
                                                                              StringUtils.ToIntOrDefault,
                                                                              m_LaunchRanks);

                            // Shifts values from the CSV numbering to 0-based indices. For example
                            // "1,3" becomes 0 and 2. A CSV value of 0 becomes -1, which
                            // ValidateInternal reports.
                            OffsetRankList(m_LaunchRanks, -1);
                            break;
                        case CSV_KEY_TARGET_RANKS:
                            wasParseSuccess = CsvUtils.ParseTextIntoList<int>(cells,
                                                                              StringUtils.ToIntOrDefault,
                                                                              m_TargetRanks);

                            OffsetRankList(m_TargetRanks, -1);
                            break;
                        case CSV_KEY_MULTI_HIT_GUARANTEED_RANKS:
                            wasParseSuccess = CsvUtils.ParseTextIntoList<int>(cells,
                                                                              StringUtils.ToIntOrDefault,
                                                                              m_MultiHitGuaranteedRanks);

                            OffsetRankList(m_MultiHitGuaranteedRanks, -1);
                            break;
                        case "performer_buffs":
                            wasParseSuccess = BuffParse.ParseTextIntoBuffs(cells,
                                                                           GetType(),
                                                                           parseId,
                                                                           m_PerformerBuffs);
                            break;
                        case "target_buffs":
                            wasParseSuccess = BuffParse.ParseTextIntoBuffs(cells,
                                                                           GetType(),
                                                                           parseId,
                                                                           m_TargetBuffs);
                            break;
                        case "token_ignores":
                            wasParseSuccess = TokenParse.ParseTextIntoTokenIgnores(cells,
                                                                                   GetType(),
                                                                                   parseId,
                                                                                   m_TokenIgnores);
                            break;
                        case "multi_hit_shared_token_ignores":
                            wasParseSuccess = TokenParse.ParseTextIntoTokenIgnores(cells,
                                                                                   GetType(),
                                                                                   parseId,
                                                                                   m_MultiHitSharedTokenIgnores);
                            break;
                    }

                    return wasParseSuccess;
                });

            // Uses |= so a value already parsed as true stays true. For example, launch ranks
            // {0,1} with no target or relative ranks make this true.
            m_IsOnlySelfTargetValid |= (m_LaunchRanks.IsEmpty() == false) && m_TargetRanks.IsEmpty() && m_TargetRelativeRanks.IsEmpty();

            // A self-only skill targets its own side, so both friendly flags are set together.
            // This also keeps the "non friendly skill has m_IsFriendlySelfTargetValid" check in
            // ValidateInternal from failing.
            if(m_IsOnlySelfTargetValid)
            {
                m_IsFriendly = true;
                m_IsFriendlySelfTargetValid = true;
            }

            // When this editor preference is on, m_IsForced is cleared whatever the CSV said.
            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_SKILL_CONDITIONS))
            {
                m_IsForced = false;
            }
        }

        /// <summary>
        /// Call this once, after InitInternal has resolved m_ActorDataStats and m_ActorDataEffects.
        /// SetSkillAttributes uses Dictionary.Add, so a second call throws on keys that already
        /// exist. The bool returned by PostInitValidate is not used here.
        /// </summary>
        public void PostInit()
        {
            SetSkillAttributes();
            PostInitValidate();
        }

        /// <summary>
        /// Resolves each referenced id in its library. An explicit id takes priority, and the
        /// skill's own m_Id is used when the explicit id is null. Lookups that find nothing leave
        /// the field null or the list shorter, and ValidateInternal reports them afterwards.
        /// </summary>
        protected override void InitInternal()
        {
            // Adds only the ids that resolve. Missing ids are skipped, and ValidateConditions
            // later logs them.
            void AddPotentialConditions(IReadOnlyList<string> potentialConditionIds,
                                        List<ConditionDefinition> destinationConditionDefinitions)
            {
                foreach(string potentialConditionId in potentialConditionIds)
                {
                    ConditionDefinition conditionDefinition = SingletonMonoBehaviour<Library<string, ConditionDefinition>>.Instance.GetLibraryElement(potentialConditionId);

                    if(conditionDefinition != null)
                    {
                        destinationConditionDefinitions.Add(conditionDefinition);
                    }
                }
            }

            // Gives the unlock library a chance to call SetUnlock on this skill. That sets the
            // definition that GetHasUnlock and GetIsUnlocked read.
            LibraryUnlock.LibraryUnlockInstance.TrySetUnlockable(this);

            m_ActorDataStats = SingletonMonoBehaviour<Library<string, ActorDataStats>>.Instance.GetLibraryElement(m_ActorDataStatsId ?? m_Id);

            if(m_ActorDataStats != null)
            {
                AddChild(m_ActorDataStats);
            }

            m_ActorDataEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(m_ActorDataEffectsId ?? m_Id);

            if(m_ActorDataEffects != null)
            {
                AddChild(m_ActorDataEffects);
            }

            // Runs after both children are added, so the stats and effects found above are
            // attributed to this skill as their source.
            SetSourceOfChildren(SourceType.SKILL, m_Id);

            m_DataAffinityTickTriggers = SingletonMonoBehaviour<Library<string, DataAffinityTickTriggers>>.Instance.GetLibraryElement(m_DataAffinityTickTriggersId ?? m_Id);

            // Conditions
            List<string> allConditionIds = new List<string>(){m_Id};

            allConditionIds.AddRange(m_AllConditionIds);

            AddPotentialConditions(allConditionIds, m_AllConditionDefinitions);
            AddPotentialConditions(m_AnyConditionIds, m_AnyConditionDefinitions);
            AddPotentialConditions(m_MultiHitAllTargetsConditionIds, m_MultiHitAllTargetsConditionDefinitions);

            // Token Ignores
            TokenIgnoreDefinition idSpecificTokenIgnoreDefinition = SingletonMonoBehaviour<Library<string, TokenIgnoreDefinition>>.Instance.GetLibraryElement(m_Id);

            if(idSpecificTokenIgnoreDefinition != null)
            {
                m_TokenIgnores.Add(idSpecificTokenIgnoreDefinition);
            }
        }

        /// <summary>
        /// Runs every check instead of stopping at the first failure, so all problems are logged in
        /// one pass. A few checks only log and leave the returned value true.
        /// </summary>
        protected override bool ValidateInternal()
        {
            // Returns false at the first type whose flag for the given side is off. An empty list
            // counts as valid.
            bool ValidateIgnoreTokenTypeForMultiHitDamaging(IReadOnlyList<TokenType> tokenTypes,
                                                            bool isPerformer)
            {
                bool returnAreTypesValid = true;

                foreach(TokenType tokenType in tokenTypes)
                {
                    bool isValid = false;

                    if(isPerformer)
                    {
                        isValid = tokenType.m_IsValidForMultiHitDamagingSkillIgnorePerformer;
                    }
                    else
                    {
                        isValid = tokenType.m_IsValidForMultiHitDamagingSkillIgnoreTarget;
                    }

                    if(isValid == false)
                    {
                        returnAreTypesValid = false;
                        break;
                    }
                }

                return returnAreTypesValid;
            }

            // The local functions below capture this variable and clear it when they find a
            // problem.
            bool returnIsValid = true;

            // For each id, scans every resolved definition. The TARGET check runs against all
            // non-null definitions for each id, so a single non-TARGET definition is logged once
            // for every id in the list, and each message names the current id.
            void ValidateConditions(IReadOnlyList<string> conditionIds,
                                    IReadOnlyList<ConditionDefinition> conditionDefinitions,
                                    bool isOnlyTargetActorTypeValid)
            {
                foreach(string conditionId in conditionIds)
                {
                    bool isFound = false;

                    foreach(ConditionDefinition conditionDefinition in conditionDefinitions)
                    {
                        if(conditionDefinition != null)
                        {
                            if((isOnlyTargetActorTypeValid == true) &&
                               (conditionDefinition.ConditionActorType != ConditionActorType.TARGET))
                            {
                                ValidationCheckUtils.LogValidationFail(string.Format("Skill: [{0}] has invalid condition id [{1}] needs to have m_ConditionActorType set to TARGET",
                                                                                     m_Id,
                                                                                     conditionId));
                                returnIsValid = false;
                            }

                            if(conditionDefinition.m_Id == conditionId)
                            {
                                isFound = true;
                            }
                        }
                    }

                    if(isFound == false)
                    {
                        ValidationCheckUtils.LogValidationFail(string.Format("Skill: [{0}] has invalid condition id [{1}]",
                                                                             m_Id,
                                                                             conditionId));
                        returnIsValid = false;
                    }
                }
            }

            // Skill buffs must use SKILL_CALCULATE duration and must not carry the "buff" or
            // "debuff" tag. Null entries are skipped.
            void ValidateSkillBuffs(IReadOnlyList<BuffDefinition> skillBuffs)
            {
                foreach(BuffDefinition skillBuff in skillBuffs)
                {
                    if(skillBuff != null)
                    {
                        if(skillBuff.DurationType != DurationType.SKILL_CALCULATE)
                        {
                            Debug.LogErrorFormat("Skill: [{0}] has skill buff [{1}] that needs to have a duration type of SKILL_CALCULATE",
                                                 m_Id,
                                                 skillBuff.m_Id);
                            returnIsValid = false;
                        }

                        if(skillBuff.Tags.Contains("buff") ||
                           skillBuff.Tags.Contains("debuff"))
                        {
                            Debug.LogErrorFormat("Skill:{0} has buff {1} has buff or debuff tag and shouldnt because they are used for skill calculation",
                                                 m_Id,
                                                 skillBuff.m_Id);
                            returnIsValid = false;
                        }
                    }
                }
            }

            if((m_ActorDataStatsId != null) &&
               (m_ActorDataStats == null))
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Skill:{0} has invalid m_ActorDataStatsId {1}",
                                                                     m_Id,
                                                                     m_ActorDataStatsId));
                returnIsValid = false;
            }

            if((m_ActorDataEffectsId != null) &&
               (m_ActorDataEffects == null))
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Skill:{0} has invalid m_ActorDataEffectsId {1}",
                                                                     m_Id,
                                                                     m_ActorDataEffectsId));
                returnIsValid = false;
            }

            // This check only logs. It does not clear returnIsValid.
            if(m_IsAutoSelectSelfTarget == true &&
               m_IsOnlySelfTargetValid == false)
            {
                Debug.LogErrorFormat("Skill: [{0}] has m_IsAutoSelectSelfTarget but is not m_IsOnlySelfTargetValid",
                                     m_Id);
            }

            // Ranks were shifted by -1 during parsing, so a CSV value of 0 or less shows up here
            // as a negative rank.
            foreach(int rank in m_LaunchRanks)
            {
                if(rank < 0)
                {
                    Debug.LogErrorFormat("Skill: [{0}] has invalid launch_ranks or m_LaunchRanks",
                                         m_Id);
                    returnIsValid = false;
                }
            }

            foreach(int rank in m_TargetRanks)
            {
                if(rank < 0)
                {
                    Debug.LogErrorFormat("Skill: [{0}] has invalid target_ranks or m_TargetRanks",
                                         m_Id);
                    returnIsValid = false;
                }
            }

            // Only the multi-hit all-targets conditions must be of TARGET actor type.
            ValidateConditions(m_AnyConditionIds, m_AnyConditionDefinitions, false);
            ValidateConditions(m_AllConditionIds, m_AllConditionDefinitions, false);
            ValidateConditions(m_MultiHitAllTargetsConditionIds, m_MultiHitAllTargetsConditionDefinitions, true);

            if((m_DataAffinityTickTriggersId != null) &&
               (m_DataAffinityTickTriggers == null))
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Skill: [{0}] has invalid m_DataAffinityTickTriggersId [{1}]",
                                                                     m_Id,
                                                                     m_DataAffinityTickTriggersId));
                returnIsValid = false;
            }

            if(m_IsFriendly == false &&
               m_IsFriendlySelfTargetValid == true)
            {
                Debug.LogErrorFormat("Skill: [{0}] non friendly skill has m_IsFriendlySelfTargetValid set to true",
                                     m_Id);
                returnIsValid = false;
            }

            ValidateSkillBuffs(m_PerformerBuffs);
            ValidateSkillBuffs(m_TargetBuffs);

            foreach(TokenIgnoreDefinition tokenIgnore in m_TokenIgnores)
            {
                bool isTokenIgnoreValidForAoe = true;

                // For multi-hit damaging skills, a token ignore may only cover token types that
                // allow it, and only conditions that target the target are checked. A failing
                // condition stops checking the rest of that ignore's conditions through a break.
                if(GetIsMultiHitDamaging() == true)
                {
                    // Checks the ignore's token types against the performer flag. Then, for each
                    // ignored token id that resolves in the token library, it checks the same
                    // types against the target flag. Conditions of any other actor type are
                    // skipped.
                    void ValidateTokenIgnoreCondition(ConditionDefinition tokenIgnoreConditionDefinition)
                    {
                        if(tokenIgnoreConditionDefinition.ConditionActorType == ConditionActorType.TARGET)
                        {
                            isTokenIgnoreValidForAoe &= ValidateIgnoreTokenTypeForMultiHitDamaging(tokenIgnore.m_IgnoredTokenTypes, true);

                            foreach(string ignoredTokenId in tokenIgnore.m_IgnoredTokenIds)
                            {
                                TokenDefinition ignoredTokenDefinition = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(ignoredTokenId);

                                if(ignoredTokenDefinition != null)
                                {
                                    isTokenIgnoreValidForAoe &= ValidateIgnoreTokenTypeForMultiHitDamaging(tokenIgnore.m_IgnoredTokenTypes, false);
                                }
                            }
                        }
                    }

                    // The check over AnyConditions below runs only if every AllConditions entry
                    // passed.
                    if(isTokenIgnoreValidForAoe == true)
                    {
                        foreach(ConditionDefinition conditionDefinition in tokenIgnore.AllConditions)
                        {
                            ValidateTokenIgnoreCondition(conditionDefinition);

                            if(isTokenIgnoreValidForAoe == false)
                            {
                                break;
                            }
                        }
                    }

                    if(isTokenIgnoreValidForAoe == true)
                    {
                        foreach(ConditionDefinition conditionDefinition in tokenIgnore.AnyConditions)
                        {
                            ValidateTokenIgnoreCondition(conditionDefinition);

                            if(isTokenIgnoreValidForAoe == false)
                            {
                                break;
                            }
                        }
                    }

                    if(isTokenIgnoreValidForAoe == false)
                    {
                        Debug.LogErrorFormat("Skill: [{0}] has invalid token ignore [{1}] for AOE",
                                             m_Id,
                                             tokenIgnore.m_Id);
                        returnIsValid = false;
                    }
                }
            }

            // A shared ignore with no conditions is rejected. Every shared ignore must carry at
            // least one All or Any condition.
            foreach(TokenIgnoreDefinition tokenIgnore in m_MultiHitSharedTokenIgnores)
            {
                if(tokenIgnore.AllConditions.IsEmpty() && tokenIgnore.AnyConditions.IsEmpty())
                {
                    Debug.LogErrorFormat("Skill: [{0}] has invalid multi hit shared token ignore [{1}] because it does not have any conditions, use token_ignores instead",
                                         m_Id,
                                         tokenIgnore.m_Id);
                    returnIsValid = false;
                }
            }

            if(m_IsMultiHit == true)
            {
                // Fails when neither list offers more than one rank. For example, target ranks {2}
                // with no relative ranks.
                if((m_TargetRanks.Count <= 1) && (m_TargetRelativeRanks.Count <= 1))
                {
                    Debug.LogErrorFormat("Skill: [{0}] is multi hit but has only one possible target",
                                         m_Id);
                    returnIsValid = false;
                }

                // With a limit of 2, target ranks {0,1} fail because 2 <= 2, while {0,1,2} pass.
                // With a limit of 0, any non-empty target rank list passes.
                if((m_TargetRanks.Count <= m_MultiHitTargetLimit) && (m_TargetRelativeRanks.Count <= m_MultiHitTargetLimit))
                {
                    Debug.LogErrorFormat("Skill: [{0}] is multi hit but has target ranks less than or equal to m_MultiHitTargetLimit",
                                         m_Id);
                    returnIsValid = false;
                }

                // The checks on guaranteed ranks only log and leave returnIsValid unchanged.
                // Membership is checked against absolute target ranks only, not relative ones.
                if(m_MultiHitGuaranteedRanks.Count > 0)
                {
                    if(m_MultiHitTargetLimit <= 0)
                    {
                        Debug.LogErrorFormat("Skill: [{0}] has multi_hit_target_ranks but no m_MultiHitTargetLimit",
                                             m_Id);
                    }
                    else if(m_MultiHitGuaranteedRanks.Count >= m_MultiHitTargetLimit)
                    {
                        Debug.LogErrorFormat("Skill: [{0}] has multi_hit_target_ranks but no m_MultiHitTargetLimit",
                                             m_Id);
                    }

                    foreach(int multiHitGuaranteedRank in m_MultiHitGuaranteedRanks)
                    {
                        if(m_TargetRanks.Contains(multiHitGuaranteedRank) == false)
                        {
                            ValidationCheckUtils.LogValidationFail(string.Format("Skill: [{0}] has multi_hit_target_rank:[{1}] that does not exist in target ranks",
                                                                                 m_Id,
                                                                                 multiHitGuaranteedRank));
                        }
                    }
                }
            }
            else
            {
                // The three checks below reject multi-hit-only settings on a skill that hits a
                // single target.
                if(m_MultiHitTargetLimit > 0)
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Skill: [{0}] is not multi hit but has multi hit target limit [{1}]",
                                                                         m_Id,
                                                                         m_MultiHitTargetLimit));
                    returnIsValid = false;
                }

                if(m_MultiHitSharedTokenIgnores.Count > 0)
                {
                    Debug.LogErrorFormat("Skill: [{0}] has multi_hit_shared_token_ignores but is not multihit",
                                         m_Id);
                    returnIsValid = false;
                }

                if(m_MultiHitAllTargetsConditionIds.Count > 0)
                {
                    Debug.LogErrorFormat("Skill: [{0}] has m_MultiHitAllTargetsConditionIds but is not multihit",
                                         m_Id);
                    returnIsValid = false;
                }
            }

            // XOR fails when exactly one of the two types has been moved off COUNT. Leaving both
            // at COUNT, or setting both, passes.
            if((m_AdditionalDamageActorType != AdditionalDamageActorType.COUNT) ^
               (m_AdditionalDamageValueType != AdditionalDamageValueType.COUNT))
            {
                Debug.LogErrorFormat("Skill: [{0}] has only one additional damage paramater defined and needs both m_AdditionalDamageActorType/m_AdditionalDamageValueType",
                                     m_Id);
                returnIsValid = false;
            }

            if((m_AdditionalDamageValueType != AdditionalDamageValueType.COUNT) &&
               (MathUtils.IsAboveZero(m_AdditionalDamageValueMultiplier) == false))
            {
                Debug.LogErrorFormat("Skill: [{0}] has non positive m_AdditionalDamageValueMultiplier",
                                     m_Id);
                returnIsValid = false;
            }

            // GetIsDamaging also counts a positive additional damage multiplier, so such a skill
            // may set m_IgnoreDamageMultipliers even when its stats do no health damage.
            if((GetIsDamaging() == false) && (m_IgnoreDamageMultipliers == true))
            {
                Debug.LogErrorFormat("Skill: [{0}] is non damaging but has m_IgnoreDamageMultipliers",
                                     m_Id);
                returnIsValid = false;
            }

            return returnIsValid;
        }

        /// <summary>
        /// Uses &amp;= so every delegated check runs even after one has failed. The checks are
        /// passed the friendly, damaging, type and multi-hit settings so stats and effects can be
        /// checked against this skill's settings.
        /// </summary>
        private bool PostInitValidate()
        {
            bool returnIsValid = true;

            if(m_ActorDataStats != null)
            {
                returnIsValid &= m_ActorDataStats.ValidateIsFriendlySkill(m_IsFriendly,
                                                                          GetIsDamaging());
            }

            if(m_ActorDataEffects != null)
            {
                returnIsValid &= m_ActorDataEffects.ValidateExtraTurn(m_Type);
                returnIsValid &= m_ActorDataEffects.ValidatePerformerConditions(m_IsFriendly,
                                                                                GetIsDamaging());
                returnIsValid &= m_ActorDataEffects.ValidateTargetConditions(m_IsMultiHit);
            }

            return returnIsValid;
        }

        /// <summary>
        /// Visits every SkillAttributeType index from 0 to COUNT and skips the types not marked
        /// valid for skills. Only HEALTH_DAMAGE and MOVE can be derived here; any other skill-valid
        /// type logs a single error per run and is left out. The effects data can then add its own
        /// attribute tags to the same dictionary.
        /// </summary>
        public void SetSkillAttributes()
        {
            for(int skillAttributeTypeIndex = 0; skillAttributeTypeIndex < SkillAttributeType.COUNT; ++skillAttributeTypeIndex)
            {
                bool isValid = false;
                SkillAttributeType skillAttributeType = CustomEnum<SkillAttributeType>.Cast(skillAttributeTypeIndex);

                if(skillAttributeType.m_IsValidForSkill == false)
                {
                    continue;
                }

                // Unlike GetIsDamaging, this ignores m_AdditionalDamageValueMultiplier. Only
                // positive HEALTH_DAMAGE or HEALTH_DAMAGE_RANGE stat totals count.
                if(skillAttributeType == SkillAttributeType.HEALTH_DAMAGE)
                {
                    if(m_ActorDataStats != null)
                    {
                        isValid |= m_ActorDataStats.StatContainer.GetStatTotal(ActorStatType.HEALTH_DAMAGE) > 0;
                        isValid |= m_ActorDataStats.StatContainer.GetStatTotal(ActorStatType.HEALTH_DAMAGE_RANGE) > 0;
                    }
                }
                else if(skillAttributeType == SkillAttributeType.MOVE)
                {
                    isValid |= m_IsMoveToTarget;
                }
                else
                {
                    if(s_SkillAttributeIsErrorValid)
                    {
                        Debug.LogErrorFormat("Skill: No logic for SkillAttributeType:{0}",
                                             skillAttributeType.ToString());
                        s_SkillAttributeIsErrorValid = false;
                    }
                }

                if(isValid == true)
                {
                    // Throws if the key is already present, which is why SetSkillAttributes must
                    // run only once per skill.
                    m_SkillAttributeTagsPerType.Add(skillAttributeType, null);
                }
            }

            if(m_ActorDataEffects != null)
            {
                m_ActorDataEffects.AddAllSkillAttributeTagsPerType(m_SkillAttributeTagsPerType);
            }
        }

        public IReadOnlyDictionary<SkillAttributeType, List<string>> GetSkillAttributeTagsPerType()
        {
            return m_SkillAttributeTagsPerType;
        }

        public string GetUnlockId()
        {
            // The explicit profile unlock id takes priority. Otherwise the skill's own id is used.
            return m_ProfileUnlockId ?? m_Id;
        }

        public bool GetHasUnlock()
        {
            return m_ProfileUnlockDefinition != null;
        }

        /// <summary>
        /// A skill with no unlock definition is always unlocked. Otherwise the current profile
        /// decides, by looking up the definition's id.
        /// </summary>
        public bool GetIsUnlocked()
        {
            bool returnIsUnlocked = true;

            if(m_ProfileUnlockDefinition != null)
            {
                returnIsUnlocked = ProfileBhv.Instance.GetCurrentProfile().GetIsUnlocked(m_ProfileUnlockDefinition.m_Id);
            }

            return returnIsUnlocked;
        }

        public void SetUnlock(UnlockDefinition unlockDefinition)
        {
            m_ProfileUnlockDefinition = unlockDefinition;
        }

        public string GetContentDescription()
        {
            return SkillDescription.GetNameText(m_Id);
        }

        public bool ValidateUnlock()
        {
            bool returnIsValid = true;

            // Fails only when an unlock id was given but SetUnlock never received a matching
            // definition.
            if((m_ProfileUnlockId != null) && (m_ProfileUnlockDefinition == null))
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Class: [{0}] has invalid m_UnlockId [{1}]",
                                                                     m_Id,
                                                                     m_ProfileUnlockId));
                returnIsValid = false;
            }

            return returnIsValid;
        }

        /// <summary>
        /// Changes the list in place. The constructor uses an offset of -1 to turn CSV ranks into
        /// 0-based ranks.
        /// </summary>
        private void OffsetRankList(List<int> ranks, int offset)
        {
            for(int rankIndex = 0; rankIndex < ranks.Count; ++rankIndex)
            {
                ranks[rankIndex] += offset;
            }
        }

        /// <summary>
        /// rank is the first rank the actor occupies, and size is the number of ranks it covers.
        /// One covered rank in m_LaunchRanks is enough. For example, launch ranks {2} with rank 1
        /// and size 2 cover ranks 1 and 2, so the result is true. An empty list allows launching
        /// from any rank.
        /// </summary>
        public bool GetHasLaunchRank(int rank, int size)
        {
            bool hasLaunchRank = false;

            if(m_LaunchRanks.IsEmpty())
            {
                hasLaunchRank = true;
            }
            else
            {
                for(int rankOffset = 0; rankOffset < size; ++rankOffset)
                {
                    if(m_LaunchRanks.Contains(rank + rankOffset))
                    {
                        hasLaunchRank = true;
                        break;
                    }
                }
            }

            return hasLaunchRank;
        }

        /// <summary>
        /// A target is reachable if any rank it covers is in m_TargetRanks or among the ranks
        /// produced from the relative offsets. For example, relative {1} with performer rank 0 and
        /// size 2 gives ranks 1 and 2, so a target at rank 2 with size 1 is reachable. A skill that
        /// has only launch ranks is not rankless, so this returns false for it.
        /// </summary>
        public bool GetHasTargetRank(int performerRank,
                                     int performerSize,
                                     int targetRank,
                                     int targetSize)
        {
            bool hasTargetRank = false;

            if(GetIsRankless())
            {
                hasTargetRank = true;
            }
            else
            {
                IReadOnlyList<int> rankedTargetRelativeRanks = GetTargetRelativeRanks(performerRank,
                                                                                      performerSize);

                for(int targetRankOffset = 0; targetRankOffset < targetSize; ++targetRankOffset)
                {
                    int rankedTargetRank = targetRank + targetRankOffset;

                    if(m_TargetRanks.Contains(rankedTargetRank))
                    {
                        hasTargetRank = true;
                        break;
                    }
                    else if((rankedTargetRelativeRanks != null) && rankedTargetRelativeRanks.Contains(rankedTargetRank))
                    {
                        hasTargetRank = true;
                        break;
                    }
                }
            }

            return hasTargetRank;
        }

        /// <summary>
        /// Builds a new list on each call, so callers may keep or change it. Absolute ranks come
        /// first. Relative ranks are appended only when an actor is given, and no duplicates are
        /// removed between the two parts.
        /// </summary>
        public IReadOnlyList<int> GetTargetRanks(ActorInstance relativeRanksActor = null)
        {
            List<int> targetRanks = new List<int>();

            if(m_TargetRanks.Count > 0)
            {
                targetRanks.AddRange(m_TargetRanks);
            }

            if(relativeRanksActor != null)
            {
                IReadOnlyList<int> targetRelativeRanks = GetTargetRelativeRanks(relativeRanksActor.GetFrontRank(),
                                                                                relativeRanksActor.Size);

                if(targetRelativeRanks != null)
                {
                    targetRanks.AddRange(targetRelativeRanks);
                }
            }

            return targetRanks;
        }

        /// <summary>
        /// Returns null, not an empty list, when the skill has no relative ranks, so callers must
        /// check for null. For each offset and each occupied rank, the result is rank plus offset,
        /// with duplicates skipped and no bounds applied. For example, offsets {1} with rank 2 and
        /// size 2 give ranks 3 and 4.
        /// </summary>
        public IReadOnlyList<int> GetTargetRelativeRanks(int performerRank, int performerSize)
        {
            List<int> relativeRanks = null;

            if(m_TargetRelativeRanks.Count > 0)
            {
                relativeRanks = new List<int>();

                foreach(int targetRelativeRank in m_TargetRelativeRanks)
                {
                    for(int performerRankOffset = 0; performerRankOffset < performerSize; ++performerRankOffset)
                    {
                        int rank = performerRank + performerRankOffset + targetRelativeRank;

                        if(relativeRanks.Contains(rank) == false)
                        {
                            relativeRanks.Add(rank);
                        }
                    }
                }
            }

            return relativeRanks;
        }

        /// <summary>
        /// True only when all three rank lists are empty, and then GetHasTargetRank accepts any
        /// target.
        /// </summary>
        public bool GetIsRankless()
        {
            return m_LaunchRanks.IsEmpty() &&
                   m_TargetRanks.IsEmpty() &&
                   m_TargetRelativeRanks.IsEmpty();
        }

        /// <summary>
        /// True if the linked stats have a positive HEALTH_DAMAGE or HEALTH_DAMAGE_RANGE total, or
        /// if the additional damage multiplier is positive.
        /// </summary>
        public bool GetIsDamaging()
        {
            bool returnIsDamaging = false;

            if(m_ActorDataStats != null)
            {
                returnIsDamaging |= m_ActorDataStats.StatContainer.GetStatTotal(ActorStatType.HEALTH_DAMAGE) > 0.0f;
                returnIsDamaging |= m_ActorDataStats.StatContainer.GetStatTotal(ActorStatType.HEALTH_DAMAGE_RANGE) > 0.0f;
            }

            returnIsDamaging |= m_AdditionalDamageValueMultiplier > 0.0f;

            return returnIsDamaging;
        }

        /// <summary>
        /// A multi-hit skill that is friendly is not counted as an attack, even if it does damage.
        /// </summary>
        public bool GetIsMultiHitAttack()
        {
            return m_IsMultiHit && (m_IsFriendly == false);
        }

        public bool GetIsMultiHitDamaging()
        {
            bool returnIsMultiHitDamaging = m_IsMultiHit && GetIsDamaging();

            return returnIsMultiHitDamaging;
        }

        public bool GetIsRiposte()
        {
            return m_IsRiposteDamaging || m_IsRiposteNonDamaging;
        }

        /// <summary>
        /// Checks only that the CRIT_CHANCE stat is present, not its value. A skill with no stats
        /// returns false.
        /// </summary>
        public bool GetIsCritStatValid()
        {
            bool hasCritStat = false;

            if(m_ActorDataStats != null)
            {
                hasCritStat = m_ActorDataStats.StatContainer.GetHasStat(ActorStatType.CRIT_CHANCE);
            }

            return hasCritStat;
        }

        /// <summary>
        /// Adds up this skill's value for each of the modifier's tags. For example, tags {a, b}
        /// with a=0.1 and b=0.05 give 0.15. A tag that appears twice is counted twice.
        /// </summary>
        public float GetSkillModifierChanceModifier(SkillModifierDefinition skillModifier)
        {
            float modifier = 0.0f;

            foreach(string tag in skillModifier.m_Tags)
            {
                float tagModifier = m_SkillModifierChanceModifiers.TryGetValue(tag);
                modifier += tagModifier;
            }

            return modifier;
        }

        /// <summary>
        /// A null or valid validity never hides the skill. An invalid one hides it if
        /// m_HideIfNotValid is set, or if that validity type is listed in
        /// m_HideInvalidSkillTargetValidityTypes.
        /// </summary>
        public bool GetIsHidden(ActorController.SkillTargetValidityType skillTargetValidityType)
        {
            bool returnIsHidden = false;

            if((skillTargetValidityType != null) && (skillTargetValidityType.m_IsValid == false))
            {
                if(m_HideIfNotValid == true)
                {
                    returnIsHidden = true;
                }
                else if(m_HideInvalidSkillTargetValidityTypes.Contains(skillTargetValidityType))
                {
                    returnIsHidden = true;
                }
            }

            return returnIsHidden;
        }

        /// <summary>
        /// Each override id below replaces m_Id only when it is set, so skills can share condition,
        /// history or cooldown entries.
        /// </summary>
        public string ConditionId => m_ConditionIdOverride ?? m_Id;
        public string SkillHistoryId => m_SkillHistoryIdOverride ?? m_Id;
        public string SkillCooldownId => m_SkillCooldownIdOverride ?? m_Id;
        public IReadOnlyList<ConditionDefinition> AnyConditionDefinitions => m_AnyConditionDefinitions;
        public IReadOnlyList<ConditionDefinition> AllConditionDefinitions => m_AllConditionDefinitions;
        public IReadOnlyList<int> MultiHitGuaranteedRanks => m_MultiHitGuaranteedRanks;
        public IReadOnlyList<ConditionDefinition> MultiHitAllTargetsConditionDefinitions => m_MultiHitAllTargetsConditionDefinitions;
        public ActorDataEffects ActorDataEffects => m_ActorDataEffects;
        public DataAffinityTickTriggers DataAffinityTickTriggers => m_DataAffinityTickTriggers;
        public IReadOnlyList<int> LaunchRanks => m_LaunchRanks;
        public IReadOnlyList<int> TargetRelativeRanks => m_TargetRelativeRanks;
        public IReadOnlyList<BuffDefinition> PerformerBuffs => m_PerformerBuffs;
        public IReadOnlyList<BuffDefinition> TargetBuffs => m_TargetBuffs;
        public IReadOnlyList<TokenIgnoreDefinition> TokenIgnores => m_TokenIgnores;
        public IReadOnlyList<TokenIgnoreDefinition> MultiHitSharedTokenIgnores => m_MultiHitSharedTokenIgnores;
        public IReadOnlyList<string> DeathClassTagIgnores => m_DeathClassTagIgnores;
        public IReadOnlyList<string> MatchingSkillIds => m_MatchingSkillIds;

        /// <summary>
        /// These two look up the current library lists on every read, so the result reflects what
        /// those libraries hold at that moment.
        /// </summary>
        public bool IsItemSkill => LibraryItem.LibraryItemInstance.AllItemSkillIds.Contains(m_Id);
        public bool IsTokenSkill => LibraryToken.LibraryTokenInstance.AllTokenSkillIds.Contains(m_Id);
        public bool IsMoveSkill => m_Tags.Contains(TAG_MOVE);
        public bool IsPassSkill => m_Tags.Contains(TAG_PASS);
        /// <summary>
        /// Act-out, riposte and multi-hit skills are all excluded from affinity tick triggers.
        /// </summary>
        public bool IsAffinityTickTriggerValid => (m_IsActOut == false) &&
                                                  (m_IsRiposteDamaging == false) &&
                                                  (m_IsRiposteNonDamaging == false) &&
                                                  (m_IsMultiHit == false);
    }
}
