using Assets.Code.Actor;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Condition;
using Assets.Code.Cost;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Source;
using Assets.Code.Unlock;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Story
{
    /// <summary>
    /// One story choice loaded from CSV rows. Plain fields are filled by the CSV reader; only
    /// condition rows are parsed by hand, and library lookups wait until Init and PostInit.
    /// </summary>
    public class StoryChoiceDefinition : SerializedLibraryElement<StoryChoiceDefinition>, IUnlockable
    {
        /// <summary>
        /// A preview entry shown on a choice: an id, a value, and whether the value is printed as a
        /// number.
        /// </summary>
        public class StoryChoicePreview
        {
            private string m_PreviewId;
            private int m_Value;
            private bool m_ShowNumber;

            public StoryChoicePreview(string previewId, int value, bool showNum)
            {
                m_PreviewId = previewId;
                m_Value = value;
                m_ShowNumber = showNum;
            }
            public string PreviewId { get { return m_PreviewId; } }
            public int Value { get { return m_Value; } }
            public bool ShowNumber { get { return m_ShowNumber; } }
        }
        /// <summary>
        /// The preview Ids, Values and ShowNumbers lists are index-aligned; entry i of each
        /// describes the same preview.
        /// </summary>
        public readonly IReadOnlyList<string> m_ExclusiveTags;
        public readonly float m_Chance = 1.0f;
        /// <summary>
        /// COUNT is the "no result type set" default, so Validate only checks combat when a row
        /// sets it or gives a battle configuration id.
        /// </summary>
        public readonly StoryResultType m_ResultType = StoryResultType.COUNT;
        public readonly string m_ResultBattleConfigurationId;
        public readonly string m_ResultBackgroundScene;
        public readonly IReadOnlyList<string> m_ResultLootIds;
        public readonly string m_ResultActorClassId;
        public readonly string m_ResultAnimatorState;
        public readonly IReadOnlyList<string> m_PlayerStoryChoicePreviewIds;
        public readonly IReadOnlyList<int> m_PlayerStoryChoicePreviewValues;
        public readonly IReadOnlyList<bool> m_PlayerStoryChoicePreviewShowNumbers;
        public readonly IReadOnlyList<string> m_EnemyStoryChoicePreviewIds;
        public readonly IReadOnlyList<int> m_EnemyStoryChoicePreviewValues;
        public readonly IReadOnlyList<bool> m_EnemyStoryChoicePreviewShowNumbers;
        public readonly IReadOnlyList<string> m_DrawTags;
        public readonly IReadOnlyList<string> m_AnyTags;
        public readonly IReadOnlyList<string> m_ActOutTags;
        private readonly List<ConditionDefinition> m_AnyConditions;
        private readonly List<ConditionDefinition> m_AllConditions;

        private readonly List<EffectDefinition> m_SelectionActorEffects;
        private readonly List<EffectDefinition> m_PartyActorEffects;
        private readonly List<EffectDefinition> m_PartyActorCombatEffects;
        private readonly List<EffectDefinition> m_EnemyActorEffects;

        private readonly string m_AlignmentId;
        private StoryAlignmentDefinition m_AlignmentDefinition;
        private StoryDataEffects m_StoryDataEffects;

        public readonly string m_CompleteUnlockId;
        private UnlockDefinition m_CompleteUnlockDefinition;
        public readonly string m_ProgressGroupId;

        private readonly string m_CostId;
        private CostDefinition m_CostDefinition;

        public readonly int m_ScoutDist = 0;
        public readonly float m_ScoutPercent = 0.0f;
        public readonly IReadOnlyList<NodeType> m_ScoutRevealedNodes;
        public readonly IReadOnlyList<RouteType> m_ScoutRevealedRoutes;

        private StoryChoiceDefinition m_PreviousStoryChoice = null;
        private StoryChoiceDefinition m_NextStoryChoice = null;

        /// <summary>
        /// Every list is created before parsing so that rows the CSV does not contain leave empty
        /// lists, not null ones.
        /// </summary>
        public StoryChoiceDefinition(string id, string csvText) 
            : base (id)
        {
            m_ExclusiveTags = new List<string>();
            m_DrawTags = new List<string>();
            m_AnyTags = new List<string>();
            m_ActOutTags = new List<string>();
            m_ResultLootIds = new List<string>();
            m_PlayerStoryChoicePreviewIds = new List<string>();
            m_PlayerStoryChoicePreviewValues = new List<int>();
            m_PlayerStoryChoicePreviewShowNumbers = new List<bool>();
            m_EnemyStoryChoicePreviewIds = new List<string>();
            m_EnemyStoryChoicePreviewValues = new List<int>();
            m_EnemyStoryChoicePreviewShowNumbers = new List<bool>();

            m_AnyConditions = new List<ConditionDefinition>();
            m_AllConditions = new List<ConditionDefinition>();

            m_SelectionActorEffects = new List<EffectDefinition>();
            m_PartyActorEffects = new List<EffectDefinition>();
            m_PartyActorCombatEffects = new List<EffectDefinition>();
            m_EnemyActorEffects = new List<EffectDefinition>();

            // The callback returns true only for keys it handled itself; any other key is left to
            // the generic field reader.
            CsvUtils.ParseText(csvText, m_Id, this, true, (key, cells) =>
            {
                bool isKeyParsed = false;
                switch (key)
                {
                    case "any_conditions":
                    {
                        isKeyParsed = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AnyConditions);
                        break;
                    }
                    case "all_conditions":
                    {
                        isKeyParsed = ConditionParse.ParseCellsIntoConditions(cells, GetType(), m_Id, m_AllConditions);
                        break;
                    }
                }
                return isKeyParsed;
            });
        }

        /// <summary>
        /// Resolves ids into library references, so every library it reads must already be loaded.
        /// A missing alignment or cost is reported later by Validate, not here.
        /// </summary>
        public void Init()
        {
            LibraryUnlock.LibraryUnlockInstance.TrySetUnlockable(this);

            if (m_AlignmentId != null)
            {
                m_AlignmentDefinition = SingletonMonoBehaviour<Library<string, StoryAlignmentDefinition>>.Instance.GetLibraryElement(m_AlignmentId);
            }
            // Story effects are looked up by this choice's own id, so a choice with no effects row
            // keeps a null reference.
            m_StoryDataEffects = SingletonMonoBehaviour<Library<string, StoryDataEffects>>.Instance.GetLibraryElement(m_Id);
            if (m_StoryDataEffects != null)
            {
                m_StoryDataEffects.SetSource(SourceType.STORY, m_Id);
            }

            // With no explicit cost id, the cost row that shares this choice's id is used, so a
            // cost can be attached without naming it.
            m_CostDefinition = SingletonMonoBehaviour<Library<string, CostDefinition>>.Instance.GetLibraryElement(m_CostId == null ? m_Id : m_CostId);
        }

        /// <summary>
        /// Runs after every choice has been through Init, so each id in a profile-unlock condition
        /// can be resolved to a sibling choice and chained as its predecessor.
        /// </summary>
        public void PostInit()
        {
            void LinkConditionsToOtherStoryChoices(IReadOnlyList<ConditionDefinition> conditions)
            {
                foreach (ConditionDefinition condition in conditions)
                {
                    // Only profile-unlock conditions whose string is a story choice id form a
                    // chain; any other unlock id finds no choice and is skipped.
                    if (condition.ConditionType == ConditionType.PROFILE_UNLOCK)
                    {
                        StoryChoiceDefinition requiredStoryChoice = SingletonMonoBehaviour<Library<string, StoryChoiceDefinition>>.Instance.GetLibraryElement(condition.ConditionString);
                        if (requiredStoryChoice != null)
                        {
                            LinkStoryChoice(requiredStoryChoice, this);
                        }
                    }
                }
            }
            LinkConditionsToOtherStoryChoices(m_AllConditions);
            LinkConditionsToOtherStoryChoices(m_AnyConditions);
        }

        /// <summary>
        /// Only a bad alignment or cost makes this return false. The other checks only log, so
        /// loading goes on with those faults.
        /// </summary>
        public override bool Validate()
        {
            bool isValidDefinition = true;

            if (m_ResultType == StoryResultType.COMBAT || m_ResultBattleConfigurationId != null)
            {
                if (StringUtils.IsNullOrEmpty(m_ResultBattleConfigurationId) == false)
                {
                    if (!SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance.GetHasLibraryKey(m_ResultBattleConfigurationId))
                    {
                        ValidationCheckUtils.LogValidationFail($@"StoryChoice: {m_Id} has invalid m_ResultBattleConfigurationId: {m_ResultBattleConfigurationId}");
                    }
                }

                // A combat result must take its loot from the battle configuration, so loot ids on
                // the choice itself are reported.
                if (m_ResultLootIds.Count > 0)
                {
                    ValidationCheckUtils.LogValidationFail($@"StoryChoice: {m_Id} has m_ResultBattleConfigurationId: {m_ResultBattleConfigurationId} and m_ResultLootIds, move those to battle configuration story loot ids");
                }
            }

            if (m_AlignmentId != null && m_AlignmentDefinition == null)
            {
                ValidationCheckUtils.LogValidationFail($@"StoryChoice: {m_Id} has invalid Alignment {m_AlignmentId}]");
                isValidDefinition = false;
            }

            if (m_CostId != null && m_CostDefinition == null)
            {
                ValidationCheckUtils.LogValidationFail($@"StoryChoice: {m_Id} has invalid Cost {m_CostId}]");
                isValidDefinition = false;
            }

            foreach(string lootTableId in m_ResultLootIds)
            {
                if (SingletonMonoBehaviour<Library<string, Table<LootOption, Reward<LootType>>>>.Instance.GetLibraryElement(lootTableId) == null)
                {
                    ValidationCheckUtils.LogValidationFail($@"StoryChoice:{m_Id} has invalid loot table {lootTableId}");
                }
            }

            if (StringUtils.IsNullOrEmpty(m_ResultActorClassId) == false)
            {
                if (!SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetHasLibraryKey(m_ResultActorClassId))
                {
                    ValidationCheckUtils.LogValidationFail($@"StoryChoice:{m_Id} has invalid result actor class id:{m_ResultActorClassId}");
                }
            }

            if (m_DrawTags.IsNullOrEmpty())
            {
                ValidationCheckUtils.LogValidationFail($@"StoryChoice:{m_Id} has no m_DrawTags");
            }

            if (m_AnyTags.IsNullOrEmpty())
            {
                ValidationCheckUtils.LogValidationFail($@"StoryChoice:{m_Id} has no m_AnyTags");
            }

            // A HERO choice needs at least one CLASS condition in the all-conditions list; one in
            // the any-conditions list does not count.
            if (m_AnyTags.Contains(StoryType.HERO.GetName()))
            {
                bool hasClassCondition = false;
                foreach (ConditionDefinition condition in m_AllConditions)
                {
                    if (condition.ConditionType == ConditionType.CLASS)
                    {
                        hasClassCondition = true;
                    }
                }
                if (!hasClassCondition)
                {
                    Debug.LogErrorFormat("StoryChoice:{0} is a HERO story type but has no class all condition", m_Id);
                }
            }


            return isValidDefinition;
        }

        /// <summary>
        /// Without an explicit complete-unlock id, the choice's own id is the key under which its
        /// completion is unlocked.
        /// </summary>
        public string GetUnlockId()
        {
            if (m_CompleteUnlockId == null)
            {
                return m_Id;
            }

            return m_CompleteUnlockId;
        }
        public bool GetHasUnlock()
        {
            return m_CompleteUnlockDefinition != null;
        }
        /// <summary>
        /// A choice with no unlock definition counts as always unlocked.
        /// </summary>
        public bool GetIsUnlocked()
        {
            bool isUnlocked = true;

            if (m_CompleteUnlockDefinition != null)
            {
                isUnlocked = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetIsUnlocked(m_CompleteUnlockDefinition.m_Id);
            }
            return isUnlocked;
        }
        public void SetUnlock(UnlockDefinition unlockDefinition)
        {
            m_CompleteUnlockDefinition = unlockDefinition;
        }
        public string GetContentDescription()
        {
            return null;
        }
        /// <summary>
        /// A choice with an unlock must also name a progress group.
        /// </summary>
        public bool ValidateUnlock()
        {
            bool isValidUnlock = true;

            if (m_CompleteUnlockId != null && m_CompleteUnlockDefinition == null)
            {
                ValidationCheckUtils.LogValidationFail($"StoryChoice: [{m_Id}] has invalid m_CompleteUnlockId [{m_CompleteUnlockId}]");
                isValidUnlock = false;
            }

            if (GetHasUnlock() && (m_ProgressGroupId == null))
            {
                ValidationCheckUtils.LogValidationFail("StoryChoice: " + m_Id + " is missing m_ProgressGroupId");
                isValidUnlock = false;
            }

            return isValidUnlock;
        }
        /// <summary>
        /// The position in a chain is the number of predecessors: in A -&gt; B -&gt; C, C returns
        /// 2. The recursion never ends if the links form a cycle.
        /// </summary>
        public int GetStorySequenceIndex()
        {
            int returnStoryChoiceIndex = 0;
            void CountPreviousStoryChoice(StoryChoiceDefinition storyChoice)
            {
                if (storyChoice.m_PreviousStoryChoice != null)
                {
                    returnStoryChoiceIndex += 1;
                    CountPreviousStoryChoice(storyChoice.m_PreviousStoryChoice);
                }
            }
            CountPreviousStoryChoice(this);
            return returnStoryChoiceIndex;
        }
        public IReadOnlyList<ConditionDefinition> AnyConditions { get { return m_AnyConditions; } }
        public IReadOnlyList<ConditionDefinition> AllConditions { get { return m_AllConditions; } }
        public StoryAlignmentDefinition Alignment { get { return m_AlignmentDefinition; } }
        public StoryDataEffects StoryDataEffects { get { return m_StoryDataEffects; } }
        public CostDefinition Cost { get { return m_CostDefinition; } }
        public bool IsActOutValid { get { return m_ActOutTags.Count > 0; } }
        public StoryChoiceDefinition PreviousStoryChoice { get {  return m_PreviousStoryChoice; } }
        public string ProgressGroupId { get { return m_ProgressGroupId; } }

        /// <summary>
        /// Each choice has at most one next and one previous link. A second link replaces the first
        /// with only an error log, leaving the old partner pointing one way.
        /// </summary>
        public static void LinkStoryChoice(StoryChoiceDefinition previousStoryChoice, StoryChoiceDefinition nextStoryChoice)
        {
            if (previousStoryChoice.m_NextStoryChoice != null)
            {
                Debug.LogErrorFormat("StoryChoice: overriding next story choice of {0}", previousStoryChoice.m_Id);
            }
            previousStoryChoice.m_NextStoryChoice = nextStoryChoice;

            if (nextStoryChoice.m_PreviousStoryChoice != null)
            {
                Debug.LogErrorFormat("StoryChoice: overriding previous story choice of {0}", nextStoryChoice.m_Id);
            }
            nextStoryChoice.m_PreviousStoryChoice = previousStoryChoice;
        }
    }
}
