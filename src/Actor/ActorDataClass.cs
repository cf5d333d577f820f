/*
 * Holds the data for one actor class. The parameterless constructor starts every collection empty,
 * and the CSV constructor fills in the rest, parsing summon conditions and overstresses itself.
 * InitInternal then resolves linked definitions from the singleton libraries, using either an
 * explicit id or the class's own m_Id, and attaches stats, effects, affinity tick triggers and
 * external buffs as children. PostInit and ValidateInternal check afterwards that ids resolved and
 * log each failure, so they need InitInternal to have filled the resolved references first. The
 * remaining members answer read-only queries about tags, unlock state, death's door and derived
 * flags.
 */
using System;
using System.Collections.Generic;

using Assets.Code.Affinity;
using Assets.Code.Buff;
using Assets.Code.Campaign;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Quirk;
using Assets.Code.Rules;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Effect;
using Assets.Code.Stress;
using Assets.Code.Actor.ActorController;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using Assets.Code.UI;
using Assets.Code.Token;

using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Code.Actor
{
    /// <summary>
    /// Unlock state lives in m_UnlockDefinition, and a class without one counts as unlocked.
    /// </summary>
    public class ActorDataClass: DataContainer, IUnlockable
    {
        /// <summary>
        /// These are matched in the CSV constructor's switch, alongside the literal "overstresses"
        /// key.
        /// </summary>
        public const string CSV_KEY_SUMMON_ANY_CONDITIONS = "summon_any_conditions";
        public const string CSV_KEY_SUMMON_ALL_CONDITIONS = "summon_all_conditions";

        /// <summary>
        /// This is optional: when it is null, GetUnlockId falls back to m_Id, and when it is set
        /// but no definition was assigned, ValidateUnlock fails.
        /// </summary>
        public readonly string m_UnlockId;
        /// <summary>
        /// This is assigned only through SetUnlock, and null means the class is treated as
        /// unlocked.
        /// </summary>
        private UnlockDefinition m_UnlockDefinition;

        public readonly RosterStatusType m_StartingRosterStatusType;
        public readonly int m_RosterOrderPriority;

        private readonly IReadOnlyList<string> m_Tags;
        /// <summary>
        /// Tags that apply only at particular ranks, keyed by rank number; GetTags filters them by
        /// rank, while GetPotentialTags returns them all.
        /// </summary>
        private readonly IReadOnlyDictionary<int, string> m_RankTags;

        public readonly bool m_IsRelationshipValid;
        public readonly bool m_IsActoutValid;
        public readonly bool m_IsTickTriggerValid;
        public readonly bool m_IsStressTriggerValid;
        public readonly bool m_IsStarvingValid;
        public readonly bool m_IsBattleComplete;

        public readonly bool m_IsSummonReplacable;

        /// <summary>
        /// This starts at 1 unless data assigns another value.
        /// </summary>
        public readonly int m_Size = 1;

        public readonly bool m_IsTargetable = true;

        public readonly bool m_IsHealthless;
        public readonly bool m_IsHealthHidden;

        public readonly bool m_IsStartRoundSkillsCounted;
        public readonly bool m_IsStallCounted;

        public readonly bool m_IsStallInvalidating;
        public readonly bool m_IsActOutSkillAdditionalInvalidating;

        public readonly IReadOnlyList<string> m_SpawnLootIds;

        public readonly ActorChangeClassHealType m_ActorChangeClassHealType = ActorChangeClassHealType.COUNT;

        public readonly ActorControllerType m_ActorControllerType = ActorControllerType.COUNT;

        /// <summary>
        /// These two lists and m_DeathChainIds are each checked by PostInit against the
        /// ActorDataClass library.
        /// </summary>
        public readonly IReadOnlyList<string> m_DeathFrontActorClassIds;
        public readonly IReadOnlyList<string> m_DeathBackActorClassIds;
        /// <summary>
        /// ValidateInternal checks these against the loot table library, in the same way as
        /// m_SpawnLootIds.
        /// </summary>
        public readonly IReadOnlyList<string> m_DeathLootIds;


        public readonly IReadOnlyList<string> m_DeathChainIds;
        public readonly IReadOnlyList<string> m_DeathChainLootIds;
        public readonly bool m_IsDeathChainDeathClassValid;

        /// <summary>
        /// Only positive values count as a death round; see HasDeathRound.
        /// </summary>
        public readonly int m_DeathRound;
        public readonly bool m_DeathClassAddsTurn;
        public readonly bool m_DeathClassRemovesTurns = true;
        public readonly bool m_IsDeathPhase;
        public readonly int m_EquippedCombatSkillLimit;

        public readonly IReadOnlyList<string> m_ClearContainerTypes;
        public readonly IReadOnlyList<string> m_ClearContainerKeepTags;

        public readonly IReadOnlyList<SkillAttributeType> m_IgnoredSkillAttributeTypes;
        public readonly IReadOnlyList<SkillAttributeType> m_ApplyOnKillEffectSkillAttributeTypes;

        public readonly IReadOnlyDictionary<string, float> m_ResistMinOverrides;
        public readonly IReadOnlyDictionary<string, float> m_ResistMaxOverrides;
        public readonly IReadOnlyList<string> m_ResistAlwaysIds;

        /// <summary>
        /// This is resolved in InitInternal from the stats library under m_Id only, since it has no
        /// separate id field, so a class without stats under its own id logs a warning and keeps
        /// null.
        /// </summary>
        private ActorDataStats m_ActorDataStats;

        /// <summary>
        /// Each id field here names a linked definition. When it is null, InitInternal looks up the
        /// class's own m_Id instead, and ValidateInternal reports a failed lookup only when the id
        /// was explicitly set.
        /// </summary>
        private readonly string m_QuirkContainerId;
        private QuirkContainerDefinition m_QuirkContainerDefinition;
        /// <summary>
        /// This is used only in InitInternal: the triggers it resolves are added as a child but not
        /// kept in a field, and a failed lookup is never validated.
        /// </summary>
        private readonly string m_BattleDataAffinityTickTriggersId;
        private readonly string m_ActorDataEffectsId;
        private ActorDataEffects m_ActorDataEffects;
        private readonly string m_DataExternalBuffsId;
        private DataExternalBuffs m_DataExternalBuffs;
        private readonly string m_SkillBlockId;
        private SkillBlockDefinition m_SkillBlockDefinition;

        private readonly string m_DefaultActorDataPathId;
        private ActorDataPath m_DefaultActorDataPath;
        private readonly string m_ReserveActorDataPathId;
        private ActorDataPath m_ReserveActorDataPath;

        public readonly bool m_IsEffectsReasonValid = true;

        public readonly bool m_TokenViewValid = true;

        public readonly bool m_IsCombatHoverable = true;

        public readonly string m_LocalizationGender;

        /// <summary>
        /// These are filled by the CSV constructor's callback and exposed through properties as the
        /// same list instances, typed read-only.
        /// </summary>
        private List<ConditionDefinition> m_SummonAnyConditions;
        private List<ConditionDefinition> m_SummonAllConditions;

        /// <summary>
        /// When this is empty, CanOverstress is false.
        /// </summary>
        private List<OverstressDefinition> m_Overstresses;

        /// <summary>
        /// Every collection starts empty, so a class whose data omits a key still gives the
        /// validation loops, PostInit and the tag getters a non-null list to walk.
        /// </summary>
        public ActorDataClass()
            : base(SourceType.CLASS)
        {
            // Assign defaults
            m_Tags = new List<string>();
            m_RankTags = new Dictionary<int, string>();

            m_SpawnLootIds = new List<string>();

            m_DeathFrontActorClassIds = new List<string>();
            m_DeathBackActorClassIds = new List<string>();
            m_DeathLootIds = new List<string>();
            m_DeathChainIds = new List<string>();
            m_DeathChainLootIds = new List<string>();

            m_ClearContainerTypes = new List<string>();
            m_ClearContainerKeepTags = new List<string>();

            m_IgnoredSkillAttributeTypes = new List<SkillAttributeType>();
            m_ApplyOnKillEffectSkillAttributeTypes = new List<SkillAttributeType>();

            m_ResistMinOverrides = new Dictionary<string, float>();
            m_ResistMaxOverrides = new Dictionary<string, float>();
            m_ResistAlwaysIds = new List<string>();

            m_SummonAnyConditions = new List<ConditionDefinition>();
            m_SummonAllConditions = new List<ConditionDefinition>();

            m_Overstresses = new List<OverstressDefinition>();
        }

        /// <summary>
        /// Chaining to the default constructor makes the summon and overstress lists exist before
        /// the callback appends to them.
        /// </summary>
        public ActorDataClass(string parseId, string csvText)
            : this()
        {
            // The callback is consulted with each key and its cells. It handles the three keys
            // below and returns false for any other, so keyInRange is false for an unrecognised
            // key and otherwise carries whatever the parse helper reported.
            CsvUtils.ParseText(
                csvText,
                parseId,
                this,
                true,
                (key, cells) =>
                {
                    bool keyInRange = false;

                    switch (key)
                    {
                        case CSV_KEY_SUMMON_ANY_CONDITIONS:
                            keyInRange = ConditionParse.ParseCellsIntoConditions(
                                cells,
                                GetType(), m_Id,
                                m_SummonAnyConditions);
                            break;

                        case CSV_KEY_SUMMON_ALL_CONDITIONS:
                            keyInRange = ConditionParse.ParseCellsIntoConditions(
                                cells,
                                GetType(), m_Id,
                                m_SummonAllConditions);
                            break;

                        // This literal key has no constant and is parsed into m_Overstresses.
                        case "overstresses":
                            keyInRange = OverstressParse.ParseTextIntoOverstresses(
                               cells,
                               GetType(),
                               m_Id,
                               m_Overstresses);
                            break;
                    }

                    return keyInRange;
                });
        }

        /// <summary>
        /// Each lookup here uses its explicit id when set and otherwise m_Id, so a class with id X
        /// and no m_SkillBlockId gets the skill block keyed X, or null if none exists.
        /// </summary>
        protected override void InitInternal()
        {
            // This hands the class to the unlock library, while m_UnlockDefinition itself only
            // changes through SetUnlock.
            LibraryUnlock.LibraryUnlockInstance.TrySetUnlockable(this);

            // Stats have no id override and are keyed by m_Id. A miss only warns and leaves
            // m_ActorDataStats null, which the death's door and healthless checks allow for.
            ActorDataStats stats = SingletonMonoBehaviour<Library<string, ActorDataStats>>.Instance.GetLibraryElement(m_Id);
            if (stats != null)
            {
                m_ActorDataStats = stats;
                AddChild(stats);
            }
            else
            {
                Debug.LogWarningFormat("Actor: Class {0} has no class stats", m_Id);
            }

            m_ActorDataEffects = SingletonMonoBehaviour<Library<string, ActorDataEffects>>.Instance.GetLibraryElement(m_ActorDataEffectsId ?? m_Id);
            if(m_ActorDataEffects != null)
            {
                AddChild(m_ActorDataEffects);
            }

            DataAffinityTickTriggers affinityTickTriggers = SingletonMonoBehaviour<Library<string, DataAffinityTickTriggers>>.Instance.GetLibraryElement(m_BattleDataAffinityTickTriggersId ?? m_Id);
            if(affinityTickTriggers != null)
            {
                AddChild(affinityTickTriggers);
            }

            m_DataExternalBuffs = SingletonMonoBehaviour<Library<string, DataExternalBuffs>>.Instance.GetLibraryElement(m_DataExternalBuffsId ?? m_Id);
            if(m_DataExternalBuffs != null)
            {
                AddChild(m_DataExternalBuffs);
            }

            // This must follow the AddChild calls so that the stats, effects, tick triggers and
            // external buffs just attached are tagged with this class as their source. The
            // definitions resolved below are not children and are not tagged.
            SetSourceOfChildren(SourceType.CLASS, m_Id);

            m_QuirkContainerDefinition = SingletonMonoBehaviour<Library<string, QuirkContainerDefinition>>.Instance.GetLibraryElement(m_QuirkContainerId ?? m_Id);

            m_SkillBlockDefinition = SingletonMonoBehaviour<Library<string, SkillBlockDefinition>>.Instance.GetLibraryElement(m_SkillBlockId ?? m_Id);

            m_DefaultActorDataPath = SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetLibraryElement(m_DefaultActorDataPathId ?? m_Id);
            m_ReserveActorDataPath = SingletonMonoBehaviour<Library<string, ActorDataPath>>.Instance.GetLibraryElement(m_ReserveActorDataPathId ?? m_Id);
            
        }

        /// <summary>
        /// This checks ids against the ActorDataClass library, so it only gives reliable answers
        /// once that library holds every class. Failures are logged as errors but change no
        /// validation result.
        /// </summary>
        public void PostInit()
        {
            // This is a local helper, and an empty list logs nothing.
            void ValidateActorDataClassIds(IReadOnlyList<string> actorDataClassIds, string listId)
            {
                foreach (string actorDataClassId in actorDataClassIds)
                {
                    if (!SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetHasLibraryKey(actorDataClassId))
                    {
                        Debug.LogError("Class: [" + m_Id + "] has invalid class id [" + actorDataClassId + "] in " + listId);
                    }
                }
            }

            ValidateActorDataClassIds(m_DeathChainIds, nameof(m_DeathChainIds));
            ValidateActorDataClassIds(m_DeathFrontActorClassIds, nameof(m_DeathFrontActorClassIds));
            ValidateActorDataClassIds(m_DeathBackActorClassIds, nameof(m_DeathBackActorClassIds));
        }

        /// <summary>
        /// Every failure is collected instead of stopping at the first, so one run logs all bad
        /// ids. Only explicitly set ids are checked, because a fallback lookup by m_Id that misses
        /// is allowed to stay null.
        /// </summary>
        protected override bool ValidateInternal()
        {
            bool valid = true;

            if(m_QuirkContainerId != null && m_QuirkContainerDefinition == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Class: [{0}] has invalid m_QuirkContainerId [{1}]", m_Id, m_QuirkContainerId));
                valid = false;
            }

            // Each spawn and death loot id must name an entry in the loot table library, and a bad
            // id that appears twice is logged twice.
            foreach (string lootId in m_SpawnLootIds)
            {
                if (!SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.GetHasLibraryKey(lootId))
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Actor:{0} has invalid loot table {1}", m_Id, lootId));
                    valid = false;
                }
            }

            foreach (string lootId in m_DeathLootIds)
            {
                if (!SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.GetHasLibraryKey(lootId))
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("Actor:{0} has invalid loot table {1}", m_Id, lootId));
                    valid = false;
                }
            }

            if(m_DataExternalBuffsId != null && m_DataExternalBuffs == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Class: [{0}] has invalid m_DataExternalBuffsId [{1}]", m_Id, m_DataExternalBuffsId));
                valid = false;
            }

            if (m_ActorDataEffectsId != null && m_ActorDataEffects == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Class: [{0}] has invalid m_ActorDataEffectsId [{1}]", m_Id, m_ActorDataEffectsId));
                valid = false;
            }

            if (m_SkillBlockId != null && m_SkillBlockDefinition == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Class: [{0}] has invalid m_SkillBlockId [{1}]", m_Id, m_SkillBlockId));
                valid = false;
            }

            if (m_DefaultActorDataPathId != null && m_DefaultActorDataPath == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Class: [{0}] has invalid m_DefualtActorDataPathId [{1}]", m_Id, m_DefaultActorDataPathId));
                valid = false;
            }

            if (m_ReserveActorDataPathId != null && m_ReserveActorDataPath == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Class: [{0}] has invalid m_ReserveActorDataPathId [{1}]", m_Id, m_ReserveActorDataPathId));
                valid = false;
            }

            // A healthless class must not define HEALTH_MAX. This case logs through Debug rather
            // than the validation logger, but it still fails validation.
            if (m_ActorDataStats != null && m_IsHealthless)
            {
                if (m_ActorDataStats.StatContainer.GetHasStat(ActorStatType.HEALTH_MAX))
                {
                    Debug.LogWarningFormat("Actor:{0} has health max defined but is a healthless actor", m_Id);
                    valid = false;
                }
            }

            // Using &= keeps any earlier failure even when the unlock check passes.
            valid &= ValidateUnlock();

            return valid;
        }

        /// <summary>
        /// This falls back to m_Id, so a class with no explicit unlock id is identified by its own
        /// id.
        /// </summary>
        public string GetUnlockId()
        {
            return m_UnlockId == null ? m_Id : m_UnlockId;
        }

        public bool GetHasUnlock()
        {
            return m_UnlockDefinition != null;
        }

        /// <summary>
        /// The current profile is queried with the definition's own m_Id, not with GetUnlockId.
        /// </summary>
        public bool GetIsUnlocked()
        {
            // if we don't have unlock definition it should be assumed we are unlocked by default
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
            return ActorDescription.GetClassName(m_Id);
        }

        public bool ValidateUnlock()
        {
            bool valid = true;
            if (m_UnlockId != null && m_UnlockDefinition == null)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Class: [{0}] has invalid m_UnlockId [{1}]", m_Id, m_UnlockId));
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Every rank tag is included whatever the rank, a new list is built on each call, and
        /// duplicates between m_Tags and the rank tags are kept.
        /// </summary>
        public IReadOnlyList<string> GetPotentialTags()
        {
            List<string> tags = new List<string>();

            tags.AddRange(m_Tags);
            tags.AddRange(m_RankTags.Values);

            return tags;
        }

        /// <summary>
        /// Base tags always come first, and a rank tag is added only when the predicate accepts its
        /// rank. With rank tags {1: a, 3: b} and a predicate accepting ranks up to 2, the result is
        /// the base tags plus a; a null predicate returns only the base tags.
        /// </summary>
        public IReadOnlyList<string> GetTags(Predicate<int> containsRank)
        {
            List<string> tags = new List<string>();

            tags.AddRange(m_Tags);

            if (containsRank != null)
            {
                foreach (KeyValuePair<int, string> pair in m_RankTags)
                {
                    if (containsRank(pair.Key))
                    {
                        tags.Add(pair.Value);
                    }
                }
            }

            return tags;
        }

        /// <summary>
        /// This searches the potential tags, so a rank tag matches even when the actor is not at
        /// that rank; IsBiomeBoss and IsEndBoss use it.
        /// </summary>
        public bool ContainsTag(string tag)
        {
            return ListUtils.Contains(GetPotentialTags(), tag);
        }

        /// <summary>
        /// The result is true when the stats give a positive DEATHS_DOOR_CHANCE total. Otherwise,
        /// including when stats exist with a total of zero or less, the class effects are scanned
        /// for any potentially added token that lists DEATHS_DOOR_ARMOR among its consume types.
        /// </summary>
        public bool GetIsDeathsDoorPossible()
        {
            bool isDeathsDoorPossible = false;

            if(m_ActorDataStats != null && m_ActorDataStats.StatContainer.GetStatTotal(ActorStatType.DEATHS_DOOR_CHANCE) > 0)
            {
                isDeathsDoorPossible = true;
            }
            else if(m_ActorDataEffects != null)
            {
                foreach(EffectGroup<ActorDataEffectType> actorEffectGroup in m_ActorDataEffects.EffectGroups)
                {
                    foreach(SourceDefinition<EffectDefinition> effectDefinition in actorEffectGroup.SourceEffects)
                    {
                        IReadOnlyList<TokenDefinition> actorEffectTokenDefinitions = effectDefinition.Definition.GetPotentialAddedTokens();

                        // A null token list is skipped, so an effect that adds no tokens never
                        // matches.
                        if(actorEffectTokenDefinitions != null)
                        {
                            foreach(TokenDefinition tokenDefinition in actorEffectTokenDefinitions)
                            {
                                if(ListUtils.Contains(tokenDefinition.m_ConsumeTypes, TokenType.DEATHS_DOOR_ARMOR))
                                {
                                    isDeathsDoorPossible = true;
                                    break;
                                }
                            }
                        }

                        // Each loop level breaks out separately once a match is found, because
                        // break leaves only the innermost loop.
                        if(isDeathsDoorPossible)
                        {
                            break;
                        }
                    }

                    if (isDeathsDoorPossible)
                    {
                        break;
                    }
                }
            }

            return isDeathsDoorPossible;
        }


        public ActorDataStats ActorDataStats
        {
            get
            {
                return m_ActorDataStats;
            }
        }

        public DataExternalBuffs DataExternalBuffs
        {
            get
            {
                return m_DataExternalBuffs;
            }
        }

        public QuirkContainerDefinition QuirkContainerDefinition
        {
            get
            {
                return m_QuirkContainerDefinition;
            }
        }

        public SkillBlockDefinition SkillBlockDefinition
        {
            get
            {
                return m_SkillBlockDefinition;
            }
        }

        public ActorDataPath DefualtActorDataPath
        {
            get
            {
                return m_DefaultActorDataPath;
            }
        }

        public ActorDataPath ReserveActorDataPath
        {
            get
            {
                return m_ReserveActorDataPath;
            }
        }

        /// <summary>
        /// A death round of 0 or below means there is none.
        /// </summary>
        public bool HasDeathRound
        {
            get
            {
                return m_DeathRound > 0;
            }
        }

        /// <summary>
        /// This is true if either a positive death round or a death phase is set.
        /// </summary>
        public bool IsTeamDeathValid
        {
            get
            {
                return HasDeathRound || m_IsDeathPhase;
            }
        }

        public bool IsHireClass
        {
            get
            {
                return m_StartingRosterStatusType == RosterStatusType.HIRE;
            }
        }

        public bool IsInHeroSelect
        {
            get
            {
                return m_StartingRosterStatusType == RosterStatusType.IDLE;
            }
        }

        public bool IsPopulateInRoster
        {
            get
            {
                return m_StartingRosterStatusType != null;
            }
        }

        /// <summary>
        /// The tag name comes from the current DrivingRules and is checked against the potential
        /// tags, rank tags included.
        /// </summary>
        public bool IsBiomeBoss
        {
            get
            {
                return ContainsTag(RulesManager.GetRules<DrivingRules>().m_biomeBossTag);
            }
        }

        public bool IsEndBoss
        {
            get
            {
                return ContainsTag(RulesManager.GetRules<DrivingRules>().m_endBossTag);
            }
        }

        /// <summary>
        /// This returns the live list the parser filled, typed read-only.
        /// </summary>
        public IReadOnlyList<ConditionDefinition> SummonAnyConditions
        {
            get
            {
                return m_SummonAnyConditions;
            }
        }

        public IReadOnlyList<ConditionDefinition> SummonAllConditions
        {
            get
            {
                return m_SummonAllConditions;
            }
        }

        /// <summary>
        /// This is true once at least one overstress was parsed from data.
        /// </summary>
        public bool CanOverstress
        {
            get
            {
                return m_Overstresses.Count > 0;
            }
        }

        public IReadOnlyList<OverstressDefinition> Overstresses
        {
            get
            {
                return m_Overstresses;
            }
        }
    }
}
